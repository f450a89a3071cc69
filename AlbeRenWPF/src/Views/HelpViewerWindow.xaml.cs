/*
 * Hosts the help content in a WebView2 control, and keeps at most one help window open at a time.
 * The window waits for Loaded before it sets up WebView2. It then locks the browser down: scripts
 * are off, navigation outside the view model's cache folder is cancelled, and http or https
 * new-window links go to the default browser. Once the handlers are attached it calls the view
 * model's Initialize. The view model drives navigation through NavigationRequested. In the other
 * direction, changes to the page source and to the topic tree are passed back to it.
 */
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using AlbeRen.AlbeRenWPF.Services;
using AlbeRen.AlbeRenWPF.ViewModels;
using Microsoft.Web.WebView2.Core;

namespace AlbeRen.AlbeRenWPF.Views;

public partial class HelpViewerWindow : Window
{
    /// <summary>
    /// The open window, if there is one. It is cleared by the Closed handler so the next
    /// ShowOrActivate call builds a fresh window.
    /// </summary>
    private static HelpViewerWindow? _instance;

    /// <summary>
    /// A minimised window is restored and focused instead of opening a second one; the viewModel
    /// argument is ignored in that case.
    /// </summary>
    public static void ShowOrActivate(HelpViewModel viewModel)
    {
        if (_instance is not null)
        {
            if (_instance.WindowState == WindowState.Minimized)
                _instance.WindowState = WindowState.Normal;
            _instance.Activate();
            return;
        }

        _instance = new HelpViewerWindow(viewModel);
        _instance.Closed += (_, _) => _instance = null;
        _instance.Show();
    }

    private readonly HelpViewModel _viewModel;

    private HelpViewerWindow(HelpViewModel viewModel)
    {
        InitializeComponent();
        _viewModel = viewModel;
        DataContext = _viewModel;

        _viewModel.NavigationRequested += ViewModel_NavigationRequested;
        // WebView2 setup is deferred until the window has loaded.
        Loaded += async (_, _) => await InitializeWebViewAsync();
        Closed += (_, _) => ContentWebView.Dispose();
    }

    private async Task InitializeWebViewAsync()
    {
        // Any failure here — most commonly a missing WebView2 runtime — would leave
        // the statically constructed CoreWebView2 null, surfacing later as a
        // NullReferenceException.
        try
        {
            await InitializeWebViewCoreAsync();
        }
        catch (Exception ex)
        {
            // The failure is logged without being rethrown, then reported to the user, and the
            // window closes.
            UnhandledExceptionHandler.Current.LogOnly(ex);
            MessageBox.Show(
                $"The Help viewer couldn't start:\n\n{ex.Message}",
                "AlbeRen Help", MessageBoxButton.OK, MessageBoxImage.Error);
            Close();
        }
    }

    private async Task InitializeWebViewCoreAsync()
    {
        // Browser profile data goes under the roaming AppData folder, which is created if absent.
        var userDataFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "AlbeRen", "WebView2UserData");
        Directory.CreateDirectory(userDataFolder);

        var options = new CoreWebView2EnvironmentOptions { ScrollBarStyle = CoreWebView2ScrollbarStyle.Default };
        var environment = await CoreWebView2Environment.CreateAsync(userDataFolder: userDataFolder, options: options);
        await ContentWebView.EnsureCoreWebView2Async(environment);

        var core = ContentWebView.CoreWebView2;
        // The bundled help HTML is static — no script needs to run, so disable it entirely.
        core.Settings.IsScriptEnabled = false;

        // New-window requests open in the user's default browser; in-viewer navigation
        // outside the help content folder is cancelled.
        core.NewWindowRequested += (_, e) =>
        {
            e.Handled = true;
            // Only absolute http and https links are passed to the shell; other schemes are marked
            // handled and dropped.
            if (Uri.TryCreate(e.Uri, UriKind.Absolute, out var target) &&
                (target.Scheme == Uri.UriSchemeHttp || target.Scheme == Uri.UriSchemeHttps))
                Process.Start(new ProcessStartInfo(e.Uri) { UseShellExecute = true });
        };
        var cacheFolderUriPrefix = new Uri(_viewModel.CacheFolder + Path.DirectorySeparatorChar).AbsoluteUri;
        core.NavigationStarting += (_, e) =>
        {
            if (!e.Uri.StartsWith(cacheFolderUriPrefix, StringComparison.OrdinalIgnoreCase))
                e.Cancel = true;
        };

        // The Back and Forward buttons track the control's history after every history change.
        core.HistoryChanged += (_, _) =>
        {
            BackButton.IsEnabled = ContentWebView.CanGoBack;
            ForwardButton.IsEnabled = ContentWebView.CanGoForward;
        };
        // Keeps the topic tree selection in step with pages reached through links or Back and
        // Forward.
        core.SourceChanged += (_, _) => _viewModel.SyncSelectionToUrl(new Uri(core.Source));

        // CoreWebView2 is guaranteed non-null from here on.
        _viewModel.Initialize();
    }

    private void ViewModel_NavigationRequested(object? sender, Uri uri)
    {
        // Requests made before CoreWebView2 exists are ignored because of the null-conditional.
        ContentWebView.CoreWebView2?.Navigate(uri.ToString());
    }

    private void BackButton_Click(object sender, RoutedEventArgs e)
    {
        if (ContentWebView.CanGoBack) ContentWebView.GoBack();
    }

    private void ForwardButton_Click(object sender, RoutedEventArgs e)
    {
        if (ContentWebView.CanGoForward) ContentWebView.GoForward();
    }

    private void TopicTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
    {
        // Only topic nodes update the selection; other selected objects are ignored.
        if (e.NewValue is HelpTopicNodeViewModel node)
            _viewModel.SelectedTopic = node;
    }
}
