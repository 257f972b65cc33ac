/*
 * Runs real ffmpeg through the view model on generated one-second clips, checking output files,
 * status text and item states for export, cancellation and the queue.
 */
using System.IO;
using System.Threading.Tasks;
using SynapseMediaEncoder.App.Services;
using SynapseMediaEncoder.App.ViewModels;
using SynapseMediaEncoder.Core.FFmpeg;
using SynapseMediaEncoder.Core.Models;
using Xunit;

namespace SynapseMediaEncoder.Tests;

public class EncodingTests
{
    /// <summary>
    /// Each clip has its own call and temporary folder, so output goes to the first clip's folder.
    /// </summary>
    private static async Task<MainWindowViewModel> WithClipsAsync(params string[] names)
    {
        var vm = new MainWindowViewModel();
        foreach (var name in names)
            await vm.AddPathsAsync([await TestApp.MakeClipAsync(name)]);
        return vm;
    }

    [Fact]
    public async Task ExportWritesTheSelectedVideoWithTheChosenSettings()
    {
        var vm = await WithClipsAsync("clip.mp4");
        // Entry 4 is 720p, so the 320x240 clip is fitted and padded to 1280x720.
        vm.Resolution = vm.Resolutions[4];
        vm.Container = "mkv";

        await vm.ExportCommand.ExecuteAsync(null);

        var output = Path.Combine(vm.OutputDirectory, "clip_encoded.mkv");
        var info = await FFmpegProcess.ProbeAsync(output);
        Assert.Equal((1280, 720), (info!.Width, info.Height));
        Assert.Equal($"{Loc.Instance["Done"]}: {output}", vm.StatusText);
        Assert.Equal(100, vm.Progress);
    }

    [Fact]
    public async Task ExportWithoutVideoAndCancelledExport()
    {
        var vm = new MainWindowViewModel();
        await vm.ExportCommand.ExecuteAsync(null);
        Assert.Equal(Loc.Instance["SelectVideo"], vm.StatusText);

        vm = await WithClipsAsync("clip.mp4");
        // Not awaited: the encode runs synchronously up to ffmpeg's start, so Cancel finds a token
        // source.
        var export = vm.ExportCommand.ExecuteAsync(null);
        vm.CancelCommand.Execute(null);
        // EncodeAsync catches the cancellation, so the export finishes without throwing.
        await export;
        Assert.Equal(QueueStatus.Cancelled, vm.SelectedItem!.Status);
    }

    [Fact]
    public async Task QueueGoesOnAfterFailuresAndEncodesEveryItemNotDone()
    {
        var vm = await WithClipsAsync("a.mp4", "b.mp4");
        // ProRes in webm makes ffmpeg fail for every item.
        vm.VideoCodec = vm.VideoCodecs[3];
        vm.Container = "webm";

        await vm.StartQueueCommand.ExecuteAsync(null);

        Assert.All(vm.Queue, item => Assert.Equal(QueueStatus.Failed, item.Status));
        Assert.StartsWith(Loc.Instance["Failed"] + ": ", vm.StatusText);
        // Longer than the bare prefix, so ffmpeg's error line is in the message.
        Assert.True(vm.StatusText.Length > 10);

        vm.VideoCodec = vm.VideoCodecs[0];
        vm.Container = "mkv";
        // Only Done items are skipped, so both failed items are encoded again.
        await vm.StartQueueCommand.ExecuteAsync(null);

        Assert.All(vm.Queue, item => Assert.Equal(QueueStatus.Done, item.Status));
        foreach (var item in vm.Queue)
            Assert.True(File.Exists(Path.Combine(vm.OutputDirectory, Path.GetFileNameWithoutExtension(item.Path) + "_encoded.mkv")));
    }
}
