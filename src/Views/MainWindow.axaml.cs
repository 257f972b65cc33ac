/*
 * Code-behind for the main window that turns drag-and-drop and picker actions into view-model
 * calls. Drops and the file picker both reduce their items to local file system paths, discard
 * items without one, and pass only non-empty lists to AddPathsAsync. The folder picker sets
 * OutputDirectory the same way. Every handler reads the view model from DataContext at call time
 * and does nothing if it is not a MainWindowViewModel. The async handlers are async void, so each
 * one catches its exceptions and writes them to standard error instead of letting them escape.
 */
using System;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using SynapseMediaEncoder.App.ViewModels;

namespace SynapseMediaEncoder.App.Views;

public partial class MainWindow : Window
{
    private MainWindowViewModel? ViewModel => DataContext as MainWindowViewModel;

    public MainWindow()
    {
        InitializeComponent();

        // Registering for Direct plus Bubble lets the window handle drag events aimed at itself
        // and those bubbling up from child controls.
        AddHandler(DragDrop.DragOverEvent, OnDragOver, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        AddHandler(DragDrop.DragLeaveEvent, OnDragLeave, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        AddHandler(DragDrop.DropEvent, OnDrop, RoutingStrategies.Direct | RoutingStrategies.Bubble);

        BrowseButton.Click += OnBrowseFilesClick;
        BrowseOutputButton.Click += OnBrowseOutputClick;
        LanguageButton.Click += OnLanguageClick;
        AboutButton.Click += (_, _) => new AboutWindow().ShowDialog(this);
    }

    private void OnDragOver(object? sender, DragEventArgs e)
    {
        var hasFiles = e.DataTransfer.Contains(DataFormat.File);
        // The drop is offered as Copy only when the payload carries files, and IsDragOver mirrors
        // that decision so the view can show a drop highlight.
        e.DragEffects = hasFiles ? DragDropEffects.Copy : DragDropEffects.None;

        if (ViewModel is not null)
        {
            ViewModel.IsDragOver = hasFiles;
        }
    }

    private void OnDragLeave(object? sender, DragEventArgs e)
    {
        if (ViewModel is not null)
        {
            ViewModel.IsDragOver = false;
        }
    }

    private async void OnDrop(object? sender, DragEventArgs e)
    {
        try
        {
            if (ViewModel is null)
            {
                return;
            }

            // The highlight is cleared before the files are read, so it goes away even when no
            // usable path comes out.
            ViewModel.IsDragOver = false;

            var items = e.DataTransfer.TryGetFiles();
            // If TryGetFiles returns null, paths is null and the Count pattern below fails.
            // Cast<string> only narrows away nullability after the filter.
            var paths = items?
                .Select(item => item.TryGetLocalPath())
                .Where(localPath => localPath is not null)
                .Cast<string>()
                .ToList();

            if (paths is { Count: > 0 })
            {
                await ViewModel.AddPathsAsync(paths);
            }
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine($"drop failed: {ex}");
        }
    }

    private async void OnBrowseFilesClick(object? sender, RoutedEventArgs e)
    {
        try
        {
            if (ViewModel is null)
            {
                return;
            }

            var files = await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
            {
                AllowMultiple = true,
                FileTypeFilter =
                [
                    new FilePickerFileType("Video")
                    {
                        // FilePickerFileTypes.All is listed after this filter so users can still
                        // choose other files.
                        Patterns = ["*.mp4", "*.mov", "*.avi", "*.mkv", "*.webm", "*.m4v", "*.mpg", "*.mpeg", "*.wmv", "*.flv", "*.mxf", "*.ts", "*.m2ts", "*.ogv"]
                    },
                    FilePickerFileTypes.All
                ]
            });

            var paths = files.Select(f => f.TryGetLocalPath()).Where(p => p is not null).Cast<string>().ToList();
            if (paths.Count > 0)
            {
                await ViewModel.AddPathsAsync(paths);
            }
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine($"file picker failed: {ex}");
        }
    }

    private async void OnBrowseOutputClick(object? sender, RoutedEventArgs e)
    {
        try
        {
            if (ViewModel is null)
            {
                return;
            }

            // A cancelled picker gives an empty list, so FirstOrDefault yields null and
            // OutputDirectory stays unchanged.
            var folder = (await StorageProvider.OpenFolderPickerAsync(new FolderPickerOpenOptions
            {
                AllowMultiple = false
            })).FirstOrDefault();

            var path = folder?.TryGetLocalPath();
            if (path is not null)
            {
                ViewModel.OutputDirectory = path;
            }
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine($"folder picker failed: {ex}");
        }
    }

    private void OnLanguageClick(object? sender, RoutedEventArgs e)
    {
        // Toggle between en and ja
        var isJa = Services.Loc.Instance.Language == "ja";
        // Any current value other than "ja", including null, switches to "ja".
        ViewModel?.SetLanguageCommand.Execute(isJa ? "en" : "ja");
    }
}
