using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Headless;
using Xunit;

[assembly: AvaloniaTestApplication(typeof(SynapseMediaEncoder.Tests.TestApp))]
// Loc's language is shared by every test.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SynapseMediaEncoder.Tests;

public static class TestApp
{
    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<App.App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());

    /// <summary>
    /// Makes a clip of ffmpeg's test pattern with a tone, in a new folder.
    /// </summary>
    public static async Task<string> MakeClipAsync(string name, double seconds = 1)
    {
        var path = Path.Combine(Directory.CreateTempSubdirectory().FullName, name);
        var ffmpeg = Process.Start("ffmpeg", ["-v", "error", "-f", "lavfi", "-i", $"testsrc=d={seconds}:s=320x240:r=25",
            "-f", "lavfi", "-i", $"sine=d={seconds}", "-c:v", "libx264", "-c:a", "aac", path]);
        await ffmpeg.WaitForExitAsync();
        return path;
    }
}
