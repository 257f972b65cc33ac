/*
 * Starts the Avalonia application: loads its XAML, then on a classic desktop lifetime opens the
 * main window bound to a new view model.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using SynapseMediaEncoder.App.ViewModels;
using SynapseMediaEncoder.App.Views;

namespace SynapseMediaEncoder.App;

public class App : Application
{
    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
    }

    public override void OnFrameworkInitializationCompleted()
    {
        // Any other lifetime gets no window from this method.
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            desktop.MainWindow = new MainWindow
            {
                DataContext = new MainWindowViewModel()
            };
        }

        base.OnFrameworkInitializationCompleted();
    }
}
