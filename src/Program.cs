/*
 * Starts the Avalonia desktop app with platform detection, the Inter font and trace logging, and
 * maps view models to views by name. ViewLocator builds the view type name from the view model's
 * full type name, creates it by reflection, and shows a "Not Found" text block when no such type
 * resolves.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using SynapseMediaEncoder.App.ViewModels;

namespace SynapseMediaEncoder.App;

internal sealed class Program
{
    [STAThread]
    public static void Main(string[] args)
        => BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);

    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .WithInterFont()
            .LogToTrace();
}

[RequiresUnreferencedCode(
    "Default implementation of ViewLocator involves reflection which may be trimmed away.",
    Url = "https://docs.avaloniaui.net/docs/concepts/view-locator")]
public class ViewLocator : IDataTemplate
{
    public Control? Build(object? param)
    {
        if (param is null)
            return null;

        // Every ordinal "ViewModel" in the name is replaced, namespace included, so
        // "X.ViewModels.MainViewModel" becomes "X.Views.MainView".
        var name = param.GetType().FullName!.Replace("ViewModel", "View", StringComparison.Ordinal);
        var type = Type.GetType(name);

        if (type is not null)
            return (Control)Activator.CreateInstance(type)!;

        return new TextBlock { Text = "Not Found: " + name };
    }

    /// <summary>
    /// Only ViewModelBase instances are handled by this template.
    /// </summary>
    public bool Match(object? data) => data is ViewModelBase;
}
