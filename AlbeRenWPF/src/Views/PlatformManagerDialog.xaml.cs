/*
 * Shows PlatformManagerViewModel as its data context and starts loading the platform list once the
 * window has loaded. It opens clicked hyperlinks through the shell.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;
using AlbeRen.AlbeRenWPF.ViewModels;

namespace AlbeRen.AlbeRenWPF.Views;

public partial class PlatformManagerDialog : Window
{
    private readonly PlatformManagerViewModel _viewModel;

    public PlatformManagerDialog(PlatformManagerViewModel viewModel)
    {
        InitializeComponent();
        _viewModel = viewModel;
        DataContext = _viewModel;

        Loaded += async (_, _) => await _viewModel.LoadPlatformsAsync();
    }

    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        Close();
    }

    private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
    {
        // UseShellExecute lets the shell hand the URL to its default handler.
        Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
        e.Handled = true;
    }
}
