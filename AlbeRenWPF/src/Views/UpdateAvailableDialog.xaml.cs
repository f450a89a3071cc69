/*
 * Shows an update prompt built from an UpdateManifest. It displays a headline with the new
 * version, the running version with an optional release date, the release title, and bullet notes
 * extracted by ParseNotes. Download tries to open the page through the shell and, if that fails,
 * shows a message box with the URL. It closes the dialog with DialogResult true either way, while
 * Close returns false.
 */
using System.Diagnostics;
using System.Linq;
using System.Windows;
using AlbeRen.AlbeRenServices.Updates;
using AlbeRen.AlbeRenWPF.Services;

namespace AlbeRen.AlbeRenWPF.Views
{
    /// <summary>Prompts for a newer AlbeRen with its release notes and a Download action
    /// that opens the download page.</summary>
    public partial class UpdateAvailableDialog : Window
    {
        private readonly string _downloadPageUrl;

        public UpdateAvailableDialog(UpdateManifest manifest, string downloadPageUrl)
        {
            InitializeComponent();
            _downloadPageUrl = downloadPageUrl;
            HeadlineText.Text = "AlbeRen " + manifest.Version + " is available";
            // The release-date sentence is appended only when manifest.Date is non-blank.
            SubHeadlineText.Text = "You have v" + ViewModels.MainViewModel.GetCurrentVersion() + "."
                + (string.IsNullOrWhiteSpace(manifest.Date) ? "" : " Released " + manifest.Date + ".");
            ReleaseTitleText.Text = manifest.Title;
            NotesList.ItemsSource = ParseNotes(manifest.NotesMarkdown);
        }

        // The update manifest notes are a small markdown subset (not rich markdown):
        // "- " bullets become list items, any other line is ignored.
        private static System.Collections.Generic.List<string> ParseNotes(string notesMarkdown)
        {
            if (string.IsNullOrWhiteSpace(notesMarkdown))
                return new System.Collections.Generic.List<string>();
            // CRLF is normalized to LF before splitting, so no carriage returns are left behind.
            // For example, "Intro\r\n  - Fixed crash \r\nThanks" yields one bullet, "Fixed crash".
            string[] lines = notesMarkdown.Replace("\r\n", "\n").Split('\n');
            System.Collections.Generic.List<string> bullets = System.Linq.Enumerable
                .Where(System.Linq.Enumerable.Select(lines, l => l.Trim()), l => l.StartsWith("- ", System.StringComparison.Ordinal))
                .Select(l => l.Substring(2).Trim())
                .ToList();
            return bullets;
        }

        private void DownloadButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // UseShellExecute hands the URL to the shell, which opens it with the default
                // handler instead of treating it as an executable.
                Process.Start(new ProcessStartInfo(_downloadPageUrl) { UseShellExecute = true });
            }
            catch (System.Exception ex)
            {
                UnhandledExceptionHandler.Current.LogOnly(ex, null);
                MessageBox.Show("Couldn't open the download page:\n" + ex.Message + "\n\n" + _downloadPageUrl,
                    "Check for Updates", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            // Runs after success or failure alike, so the dialog reports true even when the page
            // could not be opened.
            DialogResult = true;
            Close();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
