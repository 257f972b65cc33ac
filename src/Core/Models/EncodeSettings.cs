/*
 * Plain options read by FFmpegProcess.BuildArguments, whose strings go straight into ffmpeg
 * arguments; the defaults give H.264 at preset medium and CRF 23, AAC at 192k, and kept subtitles.
 */
namespace SynapseMediaEncoder.Core.Models;

public enum CropMode { Fit, Fill, Stretch }

/// <summary>
/// The values ffmpeg takes; "Original" keeps the source's value, and Width 0 keeps its size.
/// </summary>
public sealed class EncodeSettings
{
    public string VideoCodec { get; init; } = "libx264";
    public string Preset { get; init; } = "medium";
    public int Crf { get; init; } = 23;
    public int Width { get; init; }
    /// <summary>
    /// Height is only read when Width is above 0.
    /// </summary>
    public int Height { get; init; }
    public CropMode CropMode { get; init; }
    public string FrameRate { get; init; } = "Original";
    public string AspectRatio { get; init; } = "Original";
    public bool Deinterlace { get; init; }
    public string AudioCodec { get; init; } = "aac";
    public string AudioBitrate { get; init; } = "192k";
    public string Channels { get; init; } = "Original";
    public string SampleRate { get; init; } = "Original";
    public string Language { get; init; } = "Original";
    public bool KeepSubtitles { get; init; } = true;
}
