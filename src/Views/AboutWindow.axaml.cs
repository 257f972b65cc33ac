/*
 * Fills the about window with the entry assembly's version, localized header and button texts, and
 * two bundled Markdown assets. LoadAsset reads an asset fully as text and returns an error message
 * instead of throwing, so the window still opens.
 */
using System;
using System.Reflection;
using Avalonia.Controls;

namespace SynapseMediaEncoder.App.Views;

public partial class AboutWindow : Window
{
    public AboutWindow()
    {
        InitializeComponent();
        // Text after '+' is dropped, so "1.2.0+abc" shows as "1.2.0"; a missing attribute gives
        // "dev".
        var version = Assembly.GetEntryAssembly()
            ?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()
            ?.InformationalVersion?.Split('+')[0] ?? "dev";
        VersionText.Text = "Version " + version;
        TermsHeader.Text = Services.Loc.Instance["Terms"];
        NoticeHeader.Text = Services.Loc.Instance["ThirdParty"];
        CloseButton.Content = Services.Loc.Instance["Close"];
        CloseButton.Click += (_, _) => Close();
        TermsText.Text = LoadAsset("TERMS.md");
        NoticeText.Text = LoadAsset("NOTICE.md");
    }

    private static string LoadAsset(string name)
    {
        try
        {
            using var s = Avalonia.Platform.AssetLoader.Open(new Uri($"avares://SynapseMediaEncoder.App/Assets/{name}"));
            using var sr = new System.IO.StreamReader(s);
            return sr.ReadToEnd();
        }
        catch (Exception ex)
        {
            // The exception's message is shown in place of the asset text.
            return $"(failed to load {name}: {ex.Message})";
        }
    }
}
