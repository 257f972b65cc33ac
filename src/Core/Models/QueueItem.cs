/*
 * One input file with its probe result; the view model updates the generated observable Status and
 * Progress properties during an encode so bound views refresh.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace SynapseMediaEncoder.Core.Models;

public enum QueueStatus { Pending, Encoding, Done, Failed, Cancelled }

public sealed partial class QueueItem(string path, MediaInfo info) : ObservableObject
{
    public string Path { get; } = path;
    public MediaInfo Info { get; } = info;
    public string Name => System.IO.Path.GetFileName(Path);

    [ObservableProperty]
    private QueueStatus _status;

    [ObservableProperty]
    private double _progress;
}
