/*
 * Backs the main window: fixed choice lists for its controls, the queue and the current encode
 * settings. AddPathsAsync probes files into the queue and selecting an item proposes an output
 * name; Export encodes the selected item and StartQueue the items not yet done. Each encode copies
 * the settings into an EncodeSettings, runs ffmpeg through FFmpegProcess, and mirrors progress and
 * status onto both the item and the window. The status is kept as a Loc key plus detail so a
 * language switch can redraw it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SynapseMediaEncoder.App.Services;
using SynapseMediaEncoder.Core.FFmpeg;
using SynapseMediaEncoder.Core.Models;

namespace SynapseMediaEncoder.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    public Choice[] VideoCodecs { get; } =
        [new("H.264", "libx264"), new("H.265", "libx265"), new("VP9", "libvpx-vp9"), new("ProRes", "prores_ks")];
    public string[] Presets { get; } = ["ultrafast", "superfast", "veryfast", "faster", "fast", "medium", "slow", "slower", "veryslow"];
    public ResolutionPreset[] Resolutions { get; } =
    [
        new("Original"), new("2160p", 3840, 2160), new("1440p", 2560, 1440),
        new("1080p", 1920, 1080), new("720p", 1280, 720), new("480p", 854, 480)
    ];
    public string[] FrameRates { get; } = ["Original", "23.976", "24", "25", "29.97", "30", "50", "60"];
    public string[] AspectRatios { get; } = ["Original", "16:9", "4:3", "1:1", "21:9", "9:16"];
    public CropMode[] CropModes { get; } = [CropMode.Fit, CropMode.Fill, CropMode.Stretch];
    public Choice[] AudioCodecs { get; } =
        [new("AAC", "aac"), new("Opus", "libopus"), new("MP3", "libmp3lame"), new("Copy", "copy"), new("None", "none")];
    public string[] Bitrates { get; } = ["96k", "128k", "160k", "192k", "256k", "320k"];
    /// <summary>
    /// Channel values go to ffmpeg's -ac as a channel count; "Original" leaves it out.
    /// </summary>
    public Choice[] ChannelLayouts { get; } = [new("Original", "Original"), new("Mono", "1"), new("Stereo", "2"), new("5.1", "6")];
    public string[] SampleRates { get; } = ["Original", "44100", "48000"];
    /// <summary>
    /// Values are written as the first audio stream's language tag.
    /// </summary>
    public Choice[] Languages { get; } =
    [
        new("Original", "Original"), new("English", "eng"), new("Japanese", "jpn"),
        new("French", "fra"), new("German", "deu"), new("Spanish", "spa")
    ];
    /// <summary>
    /// The container is only used as the output file's extension, from which ffmpeg picks the
    /// format.
    /// </summary>
    public string[] Containers { get; } = ["mp4", "mkv", "mov", "webm"];

    public ObservableCollection<QueueItem> Queue { get; } = [];

    [ObservableProperty] private bool _isDragOver;
    [ObservableProperty] private string _outputDirectory = "";
    [ObservableProperty] private string _outputName = "";
    [ObservableProperty] private string _container = "mp4";
    [ObservableProperty] private string _statusText = "";
    [ObservableProperty] private double _progress;
    [ObservableProperty] private QueueItem? _selectedItem;

    [ObservableProperty] private Choice _videoCodec;
    [ObservableProperty] private string _preset = "medium";
    [ObservableProperty] private int _crf = 23;
    [ObservableProperty] private ResolutionPreset _resolution;
    [ObservableProperty] private string _frameRate = "Original";
    [ObservableProperty] private string _aspectRatio = "Original";
    [ObservableProperty] private CropMode _cropMode;
    [ObservableProperty] private bool _deinterlace;
    [ObservableProperty] private bool _showAudio;
    [ObservableProperty] private Choice _audioCodec;
    [ObservableProperty] private string _audioBitrate = "192k";
    [ObservableProperty] private Choice _channels;
    [ObservableProperty] private string _sampleRate = "Original";
    [ObservableProperty] private Choice _language;
    [ObservableProperty] private bool _showSubtitles;
    [ObservableProperty] private bool _keepSubtitles = true;

    private string _statusKey = "SelectVideo";
    private string? _statusDetail;
    /// <summary>
    /// Replaced at each encode, so Cancel reaches the latest one.
    /// </summary>
    private CancellationTokenSource? _cancellation;

    /// <summary>
    /// The choice fields start at each list's first entry, matching the EncodeSettings defaults.
    /// </summary>
    public MainWindowViewModel()
    {
        _videoCodec = VideoCodecs[0];
        _resolution = Resolutions[0];
        _audioCodec = AudioCodecs[0];
        _channels = ChannelLayouts[0];
        _language = Languages[0];
        SetStatus("SelectVideo");
    }

    /// <summary>
    /// Probes each path; files with a video stream join the queue and the first of them is selected.
    /// </summary>
    public async Task AddPathsAsync(IEnumerable<string> paths)
    {
        // The first file accepted by this call, not the first in the queue.
        QueueItem? first = null;
        foreach (var path in paths)
        {
            var info = await FFmpegProcess.ProbeAsync(path);
            if (info is null)
            {
                // Status shows the latest message, so with a video then a text file it ends on the
                // refusal.
                SetStatus("NotVideo", Path.GetFileName(path));
                continue;
            }

            var item = new QueueItem(path, info);
            Queue.Add(item);
            first ??= item;
            // Only the first accepted file sets the output folder; later files leave it as it is.
            if (OutputDirectory.Length == 0)
                OutputDirectory = Path.GetDirectoryName(Path.GetFullPath(path)) ?? "";
            SetStatus("Added", item.Name);
        }

        if (first is not null)
            SelectedItem = first;
    }

    /// <summary>
    /// Hook generated for SelectedItem; null, as after Clear, keeps the current OutputName.
    /// </summary>
    partial void OnSelectedItemChanged(QueueItem? value)
    {
        if (value is not null)
            OutputName = EncodedName(value);
    }

    /// <summary>
    /// e.g. /videos/clip.mp4 gives clip_encoded; EncodeAsync adds the container extension.
    /// </summary>
    private static string EncodedName(QueueItem item) => Path.GetFileNameWithoutExtension(item.Path) + "_encoded";

    [RelayCommand]
    private void OptimizeForSpeed()
    {
        Preset = "veryfast";
        // Higher CRF means lower quality and smaller files; these values only matter for the
        // codecs BuildArguments gives them to.
        Crf = 28;
    }

    [RelayCommand]
    private void PrioritizeQuality()
    {
        Preset = "slow";
        Crf = 18;
    }

    [RelayCommand]
    private async Task ExportAsync()
    {
        // Export uses OutputName, which may have been edited, while the queue uses EncodedName.
        if (SelectedItem is null)
            SetStatus("SelectVideo");
        else
            await EncodeAsync(SelectedItem, OutputName);
    }

    /// <summary>
    /// Encodes every item not yet done, in order; a failed item does not stop the queue, Cancel does.
    /// </summary>
    [RelayCommand]
    private async Task StartQueueAsync()
    {
        // ToList takes a snapshot, so the queue can change while encodes are awaited; Pending,
        // Failed and Cancelled items are all encoded.
        foreach (var item in Queue.Where(i => i.Status != QueueStatus.Done).ToList())
        {
            if (!await EncodeAsync(item, EncodedName(item)))
                break;
        }
    }

    [RelayCommand]
    private void Cancel() => _cancellation?.Cancel();

    /// <summary>
    /// Returns false when the encode was cancelled.
    /// </summary>
    private async Task<bool> EncodeAsync(QueueItem item, string name)
    {
        // e.g. /videos, clip_encoded and mkv give /videos/clip_encoded.mkv.
        var output = Path.Combine(OutputDirectory, $"{name}.{Container}");
        // The settings are copied now, so changes made while ffmpeg runs do not affect this
        // encode.
        var settings = new EncodeSettings
        {
            VideoCodec = VideoCodec.Value, Preset = Preset, Crf = Crf,
            Width = Resolution.Width, Height = Resolution.Height, CropMode = CropMode,
            FrameRate = FrameRate, AspectRatio = AspectRatio, Deinterlace = Deinterlace,
            AudioCodec = AudioCodec.Value, AudioBitrate = AudioBitrate, Channels = Channels.Value,
            SampleRate = SampleRate, Language = Language.Value, KeepSubtitles = KeepSubtitles,
        };
        _cancellation = new CancellationTokenSource();
        item.Status = QueueStatus.Encoding;
        Progress = item.Progress = 0;
        SetStatus("Encoding", item.Name);
        try
        {
            await FFmpegProcess.RunAsync(FFmpegProcess.BuildArguments(settings, item.Path, output), item.Info.Duration,
                new Progress<double>(p => Progress = item.Progress = p), _cancellation.Token);
            item.Status = QueueStatus.Done;
            // Set outright, since the last report can fall short of 100.
            Progress = item.Progress = 100;
            SetStatus("Done", output);
        }
        catch (OperationCanceledException)
        {
            // Returning false stops StartQueue; this catch must precede the general one, which
            // would otherwise take cancellations.
            item.Status = QueueStatus.Cancelled;
            SetStatus("Cancelled", item.Name);
            return false;
        }
        catch (Exception ex)
        {
            item.Status = QueueStatus.Failed;
            // For ffmpeg failures the message is ffmpeg's last stderr line.
            SetStatus("Failed", ex.Message);
        }

        return true;
    }

    [RelayCommand]
    private void Clear()
    {
        Queue.Clear();
        SelectedItem = null;
    }

    [RelayCommand]
    private void SetLanguage(string language)
    {
        Loc.Instance.Language = language;
        SetStatus(_statusKey, _statusDetail);
    }

    private void SetStatus(string key, string? detail = null)
    {
        (_statusKey, _statusDetail) = (key, detail);
        // e.g. "Added" with "clip.mp4" shows "added: clip.mp4" in English.
        StatusText = detail is null ? Loc.Instance[key] : $"{Loc.Instance[key]}: {detail}";
    }
}
