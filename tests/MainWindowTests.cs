/*
 * Checks the window and the adding of files: one test clicks through a headless window to see the
 * language button switch the About window's text, the other feeds AddPathsAsync a video and a text
 * file.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using SynapseMediaEncoder.App.Services;
using SynapseMediaEncoder.App.ViewModels;
using SynapseMediaEncoder.App.Views;
using Xunit;

namespace SynapseMediaEncoder.Tests;

public class MainWindowTests
{
    [AvaloniaFact]
    public void LanguageButtonTurnsAboutWindowJapaneseAndBack()
    {
        var window = new MainWindow { DataContext = new MainWindowViewModel() };
        window.Show();
        var language = window.FindControl<Button>("LanguageButton")!;

        string AboutCloseText()
        {
            // Opens a fresh About window each time and reads the newest owned one, closing it
            // afterwards.
            window.FindControl<Button>("AboutButton")!.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            var about = window.OwnedWindows.OfType<AboutWindow>().Last();
            var text = (string)about.FindControl<Button>("CloseButton")!.Content!;
            Assert.StartsWith("SymeVex", about.FindControl<SelectableTextBlock>("TermsText")!.Text);
            about.Close();
            return text;
        }

        Assert.Equal("Close", AboutCloseText());
        // Each click toggles the language, first to Japanese, then back.
        language.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        Assert.Equal("閉じる", AboutCloseText());
        language.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        Assert.Equal("Close", AboutCloseText());
    }

    [Fact]
    public async Task AddPathsQueuesVideosAndRefusesOtherFiles()
    {
        var clip = await TestApp.MakeClipAsync("clip.mp4");
        var text = Path.Combine(Path.GetDirectoryName(clip)!, "notes.txt");
        await File.WriteAllTextAsync(text, "not a video");
        var vm = new MainWindowViewModel();

        await vm.AddPathsAsync([clip, text]);

        var item = Assert.Single(vm.Queue);
        Assert.Same(item, vm.SelectedItem);
        // 320x240 is the size MakeClipAsync gives its test pattern.
        Assert.Equal((320, 240), (item.Info.Width, item.Info.Height));
        // Duration is compared to one decimal place, as the clip lasts a second.
        Assert.Equal(1, item.Info.Duration, 1);
        Assert.Equal("clip_encoded", vm.OutputName);
        Assert.Equal(Path.GetDirectoryName(clip), vm.OutputDirectory);
        // The status ends on the last path's message, the text file's refusal.
        Assert.Equal($"{Loc.Instance["NotVideo"]}: notes.txt", vm.StatusText);
    }
}
