using System.Diagnostics;
using System.IO;
using System.Windows;
using AlbeRen.AlbeRenServices.Diagnostics;
using AlbeRen.AlbeRenServices.Updates;
using AlbeRen.AlbeRenWPF.Services;
using AlbeRen.AlbeRenWPF.ViewModels;

namespace AlbeRen.AlbeRenWPF.Views;

/// <summary>
/// About and update check. The dialog is the view model's host: it opens links, shows release
/// notes in UpdateAvailableDialog, copies text and opens the log folder.
/// </summary>
public partial class AboutDialog : Window, IAboutDialogHost
{
    public AboutDialog(Func<IAboutDialogHost, AboutViewModel> createViewModel)
    {
        InitializeComponent();
        DataContext = createViewModel(this);
    }

    public void OpenUrl(string url) => Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });

    public void ShowReleaseNotes(UpdateManifest manifest, string downloadPageUrl)
        => new UpdateAvailableDialog(manifest, downloadPageUrl) { Owner = this }.ShowDialog();

    public void CopyText(string text) => Clipboard.SetText(text);

    public void OpenLogFolder()
    {
        var folder = Path.GetDirectoryName(UnhandledExceptionHandler.Current?.Logger.LogFilePath) ?? ErrorLogger.DefaultLogDirectory;
        Directory.CreateDirectory(folder);
        Process.Start(new ProcessStartInfo(folder) { UseShellExecute = true });
    }

    private void CloseButton_Click(object sender, RoutedEventArgs e) => Close();
}
