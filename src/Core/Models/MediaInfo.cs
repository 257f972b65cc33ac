/*
 * Holds a probe result; Summary reads like "1920x1080, 29.97 fps, 00:01:05, h264/aac", or "h264/no
 * audio".
 */
using System;

namespace SynapseMediaEncoder.Core.Models;

public sealed record MediaInfo(int Width, int Height, double FrameRate, double Duration, string VideoCodec, string? AudioCodec)
{
    public string Summary =>
        $"{Width}x{Height}, {FrameRate:0.###} fps, {TimeSpan.FromSeconds(Duration):hh\\:mm\\:ss}, {VideoCodec}/{AudioCodec ?? "no audio"}";
}
