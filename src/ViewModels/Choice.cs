namespace SynapseMediaEncoder.App.ViewModels;

/// <summary>
/// A list entry: the visible name and the value ffmpeg takes.
/// </summary>
public sealed record Choice(string Name, string Value)
{
    public override string ToString() => Name;
}
