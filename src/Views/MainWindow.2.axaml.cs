using Avalonia.Controls;

namespace SynapseMediaEncoder.App.Views;

public partial class MainWindow : Window
{
    public MainWindow()
    {
        // Loads the controls declared in MainWindow.axaml; they exist only after this call.
        InitializeComponent();
    }
}
