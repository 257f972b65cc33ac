using System.Diagnostics;
using System.Globalization;
using System.Text.Json;
using System.Threading.Tasks;
using SynapseMediaEncoder.Core.Models;

namespace SynapseMediaEncoder.Core.FFmpeg;

/// <summary>
/// Runs Debian's ffprobe and ffmpeg, found on PATH, as processes.
/// </summary>
public static class FFmpegProcess
{
    /// <summary>
    /// Returns null when ffprobe cannot read the file as media.
    /// </summary>
    public static async Task<MediaInfo?> ProbeAsync(string path)
    {
        var psi = new ProcessStartInfo("ffprobe") { RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (var arg in new[] { "-v", "error", "-print_format", "json", "-show_format", "-show_streams", path })
            psi.ArgumentList.Add(arg);
        using var process = Process.Start(psi)!;
        var errors = process.StandardError.ReadToEndAsync();
        var json = await process.StandardOutput.ReadToEndAsync();
        await errors;
        await process.WaitForExitAsync();
        if (process.ExitCode != 0)
            return null;

        using var doc = JsonDocument.Parse(json);
        JsonElement? video = null, audio = null;
        foreach (var stream in doc.RootElement.GetProperty("streams").EnumerateArray())
        {
            var type = stream.GetProperty("codec_type").GetString();
            if (type == "video" && video is null) video = stream;
            if (type == "audio" && audio is null) audio = stream;
        }

        var duration = doc.RootElement.TryGetProperty("format", out var format) && format.TryGetProperty("duration", out var d)
            ? double.Parse(d.GetString()!, CultureInfo.InvariantCulture) : 0;
        if (video is not { } v)
            return new MediaInfo(0, 0, 0, duration, null, audio?.GetProperty("codec_name").GetString());

        var rate = v.GetProperty("avg_frame_rate").GetString()!.Split('/');
        var den = double.Parse(rate[1], CultureInfo.InvariantCulture);
        return new MediaInfo(v.GetProperty("width").GetInt32(), v.GetProperty("height").GetInt32(),
            den == 0 ? 0 : double.Parse(rate[0], CultureInfo.InvariantCulture) / den, duration,
            v.GetProperty("codec_name").GetString(), audio?.GetProperty("codec_name").GetString());
    }
}
