/*
 * Runs the ffprobe and ffmpeg tools. ProbeAsync reads ffprobe's JSON into a MediaInfo from the
 * first video and audio streams; BuildArguments turns EncodeSettings into an ffmpeg argument list
 * ending in progress options and the output path; RunAsync runs such a list, turning progress
 * lines into percentages of the probed duration and failures into exceptions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using SynapseMediaEncoder.Core.Models;

namespace SynapseMediaEncoder.Core.FFmpeg;

/// <summary>
/// Runs Debian's ffprobe and ffmpeg, found on PATH, as processes.
/// </summary>
public static class FFmpegProcess
{
    /// <summary>
    /// Returns null when ffprobe cannot read the file or finds no video stream in it.
    /// </summary>
    public static async Task<MediaInfo?> ProbeAsync(string path)
    {
        var psi = new ProcessStartInfo("ffprobe", ["-v", "error", "-print_format", "json", "-show_format", "-show_streams", path])
        {
            RedirectStandardOutput = true, RedirectStandardError = true
        };
        using var process = Process.Start(psi)!;
        // Stderr is drained alongside stdout, since reading one pipe to its end while the other
        // fills can stall ffprobe.
        var errors = process.StandardError.ReadToEndAsync();
        var json = await process.StandardOutput.ReadToEndAsync();
        await errors;
        await process.WaitForExitAsync();
        if (process.ExitCode != 0)
            return null;

        using var doc = JsonDocument.Parse(json);
        JsonElement? video = null, audio = null;
        // Only the first stream of each type is kept.
        foreach (var stream in doc.RootElement.GetProperty("streams").EnumerateArray())
        {
            var type = stream.GetProperty("codec_type").GetString();
            if (type == "video" && video is null) video = stream;
            if (type == "audio" && audio is null) audio = stream;
        }

        if (video is not { } v)
            return null;

        // When no duration is given, 0 is used, which turns off progress reports in RunAsync.
        var duration = doc.RootElement.TryGetProperty("format", out var format) && format.TryGetProperty("duration", out var d)
            ? double.Parse(d.GetString()!, CultureInfo.InvariantCulture) : 0;
        // avg_frame_rate is a fraction: "30000/1001" gives 29.97, and "0/0" gives 0 instead of
        // dividing by zero.
        var rate = v.GetProperty("avg_frame_rate").GetString()!.Split('/');
        var den = double.Parse(rate[1], CultureInfo.InvariantCulture);
        return new MediaInfo(v.GetProperty("width").GetInt32(), v.GetProperty("height").GetInt32(),
            den == 0 ? 0 : double.Parse(rate[0], CultureInfo.InvariantCulture) / den, duration,
            v.GetProperty("codec_name").GetString()!, audio?.GetProperty("codec_name").GetString());
    }

    /// <summary>
    /// The whole ffmpeg argument list for encoding input to output with the settings.
    /// </summary>
    public static List<string> BuildArguments(EncodeSettings s, string input, string output)
    {
        List<string> args = ["-hide_banner", "-y", "-i", input, "-c:v", s.VideoCodec];
        // VP9 needs -b:v 0 for CRF to mean constant quality; codecs such as prores_ks get no rate
        // options.
        if (s.VideoCodec is "libx264" or "libx265")
            args.AddRange(["-preset", s.Preset, "-crf", $"{s.Crf}"]);
        else if (s.VideoCodec == "libvpx-vp9")
            args.AddRange(["-crf", $"{s.Crf}", "-b:v", "0"]);

        var filters = new List<string>();
        if (s.Deinterlace)
            filters.Add("yadif");
        if (s.Width > 0)
        {
            var size = $"{s.Width}:{s.Height}";
            // Fit shrinks into the box and pads the rest centred, e.g. 1920x800 into 1280:720
            // scales to about 1280x533 with about 93 rows above and below; Fill enlarges and crops
            // the overflow.
            filters.Add(s.CropMode switch
            {
                CropMode.Fit => $"scale={size}:force_original_aspect_ratio=decrease,pad={size}:(ow-iw)/2:(oh-ih)/2",
                CropMode.Fill => $"scale={size}:force_original_aspect_ratio=increase,crop={size}",
                _ => $"scale={size}",
            });
        }
        // A colon separates filter options in ffmpeg, so "16:9" is written setdar=16/9.
        if (s.AspectRatio != "Original")
            filters.Add("setdar=" + s.AspectRatio.Replace(':', '/'));
        if (filters.Count > 0)
            args.AddRange(["-vf", string.Join(',', filters)]);
        if (s.FrameRate != "Original")
            args.AddRange(["-r", s.FrameRate]);

        if (s.AudioCodec == "none")
            args.Add("-an");
        else
        {
            args.AddRange(["-c:a", s.AudioCodec]);
            // A copied stream is not re-encoded, so only the language tag can apply to it.
            if (s.AudioCodec != "copy")
            {
                args.AddRange(["-b:a", s.AudioBitrate]);
                if (s.Channels != "Original") args.AddRange(["-ac", s.Channels]);
                if (s.SampleRate != "Original") args.AddRange(["-ar", s.SampleRate]);
            }
            if (s.Language != "Original")
                args.AddRange(["-metadata:s:a:0", "language=" + s.Language]);
        }

        if (!s.KeepSubtitles)
            args.Add("-sn");
        // RunAsync parses the key=value lines -progress writes to stdout; -nostats keeps periodic
        // stats off stderr so its last line is a real message.
        args.AddRange(["-progress", "pipe:1", "-nostats", output]);
        return args;
    }

    /// <summary>
    /// Runs ffmpeg, reporting 0-100 from out_time_us against duration (seconds). Cancelling kills
    /// ffmpeg; a non-zero exit throws with ffmpeg's last error line.
    /// </summary>
    public static async Task RunAsync(IEnumerable<string> args, double duration, IProgress<double>? progress, CancellationToken token)
    {
        var psi = new ProcessStartInfo("ffmpeg", args) { RedirectStandardOutput = true, RedirectStandardError = true };
        using var process = Process.Start(psi)!;
        var lastError = "";
        process.ErrorDataReceived += (_, e) => { if (!string.IsNullOrWhiteSpace(e.Data)) lastError = e.Data; };
        process.OutputDataReceived += (_, e) =>
        {
            // out_time_us counts microseconds, so /1e4/duration is a percentage: 5000000 for a 10
            // s input gives 500 / 10 = 50.
            if (e.Data?.StartsWith("out_time_us=") == true && long.TryParse(e.Data[12..], out var us) && duration > 0)
                progress?.Report(Math.Clamp(us / 1e4 / duration, 0, 100));
        };
        process.BeginErrorReadLine();
        process.BeginOutputReadLine();
        try
        {
            await process.WaitForExitAsync(token);
        }
        catch (OperationCanceledException)
        {
            // Kill(true) ends the whole process tree before the cancellation is rethrown.
            process.Kill(true);
            throw;
        }

        // Waits for the redirected streams to be read to their end.
        process.WaitForExit();
        if (process.ExitCode != 0)
            throw new InvalidOperationException(lastError);
    }
}
