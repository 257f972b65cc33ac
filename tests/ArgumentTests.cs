/*
 * Checks BuildArguments without running ffmpeg: a helper asserts the fixed head and tail, and each
 * theory compares the joined middle options for filters, video rate control, or audio and
 * subtitles, plus what default settings give.
 */
using SynapseMediaEncoder.Core.FFmpeg;
using SynapseMediaEncoder.Core.Models;
using Xunit;

namespace SynapseMediaEncoder.Tests;

public class ArgumentTests
{
    private static string Options(EncodeSettings settings)
    {
        var args = FFmpegProcess.BuildArguments(settings, "in.mp4", "out.mkv");
        Assert.Equal(["-hide_banner", "-y", "-i", "in.mp4"], args[..4]);
        Assert.Equal(["-progress", "pipe:1", "-nostats", "out.mkv"], args[^4..]);
        // The middle is joined with spaces, e.g. "-c:v libx264 -preset medium -crf 23 -c:a aac
        // -b:a 192k" for defaults.
        return string.Join(' ', args[4..^4]);
    }

    [Theory]
    [InlineData(CropMode.Fit, "yadif,scale=1280:720:force_original_aspect_ratio=decrease,pad=1280:720:(ow-iw)/2:(oh-ih)/2,setdar=16/9")]
    [InlineData(CropMode.Fill, "yadif,scale=1280:720:force_original_aspect_ratio=increase,crop=1280:720,setdar=16/9")]
    [InlineData(CropMode.Stretch, "yadif,scale=1280:720,setdar=16/9")]
    public void VideoFiltersFollowCropModeInOrder(CropMode mode, string chain)
    {
        var settings = new EncodeSettings { Width = 1280, Height = 720, CropMode = mode, Deinterlace = true, AspectRatio = "16:9", FrameRate = "29.97" };
        // The trailing space makes -r follow the filter chain with more arguments after it.
        Assert.Contains($"-vf {chain} -r 29.97 ", Options(settings));
        // Defaults have Width 0, no deinterlace and aspect Original, so no filter chain is made.
        Assert.DoesNotContain("-vf", Options(new EncodeSettings()));
    }

    [Theory]
    [InlineData("libx264", "-c:v libx264 -preset slow -crf 18 -c:a")]
    [InlineData("libx265", "-c:v libx265 -preset slow -crf 18 -c:a")]
    [InlineData("libvpx-vp9", "-c:v libvpx-vp9 -crf 18 -b:v 0 -c:a")]
    [InlineData("prores_ks", "-c:v prores_ks -c:a")]
    public void PresetAndCrfFollowTheCodec(string codec, string expected)
    {
        // StartsWith pins the codec options right after the input, before the audio options.
        Assert.StartsWith(expected, Options(new EncodeSettings { VideoCodec = codec, Preset = "slow", Crf = 18 }));
    }

    [Theory]
    [InlineData("libopus", "-c:a libopus -b:a 128k -ac 2 -ar 48000 -metadata:s:a:0 language=jpn -sn")]
    [InlineData("copy", "-c:a copy -metadata:s:a:0 language=jpn -sn")]
    [InlineData("none", "-an -sn")]
    public void AudioOptionsFollowTheCodecAndSubtitlesCanBeDropped(string codec, string expected)
    {
        var settings = new EncodeSettings
        {
            AudioCodec = codec, AudioBitrate = "128k", Channels = "2", SampleRate = "48000", Language = "jpn", KeepSubtitles = false
        };
        Assert.EndsWith(expected, Options(settings));
        // Defaults end there because channels, rate and language are Original and subtitles are
        // kept.
        Assert.EndsWith("-c:a aac -b:a 192k", Options(new EncodeSettings()));
    }
}
