namespace SynapseMediaEncoder.App.ViewModels;

/// <summary>
/// Resolution preset combining the visible name with target dimensions.
/// Width/Height of 0 means "Original" (preserve source resolution).
/// </summary>
public sealed class ResolutionPreset
{
    public string Name { get; }
    public int Width { get; }
    public int Height { get; }
    /// <summary>
    /// Only Width is checked, so any preset with Width 0 counts as Original, whatever its Height.
    /// </summary>
    public bool IsOriginal => Width == 0;

    public ResolutionPreset(string name, int width = 0, int height = 0)
    {
        Name = name;
        Width = width;
        Height = height;
    }

    /// <summary>
    /// Returning Name lets lists and combo boxes show the preset without an item template.
    /// </summary>
    public override string ToString() => Name;
}
