/*
 * Shows IGDB screenshots one at a time from a list of image IDs. Prev, Next and the arrow keys
 * move through the list, and Escape closes the window. Each move updates the button visibility and
 * then starts an async download. The download checks whether the index has changed since it began,
 * so a late response never replaces the image the user has moved on to.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.IO;
using System.Net.Http;

namespace AlbeRen.AlbeRenWPF.Views;

public partial class ScreenshotViewerDialog : Window
{
    private readonly List<string> _imageIds;
    private int _currentIndex;
    /// <summary>
    /// A single client with a 15-second timeout is shared by every viewer instance.
    /// </summary>
    private static readonly HttpClient _http = new() { Timeout = TimeSpan.FromSeconds(15) };

    public ScreenshotViewerDialog(List<string> screenshotImageIds, int startIndex = 0)
    {
        InitializeComponent();
        _imageIds = screenshotImageIds ?? throw new ArgumentNullException(nameof(screenshotImageIds));
        // Out-of-range starts are pulled into the list. For example, startIndex 7 with three IDs
        // becomes 2; an empty list gives 0.
        _currentIndex = Math.Clamp(startIndex, 0, Math.Max(0, _imageIds.Count - 1));
        UpdateNavButtons();
        LoadCurrentImage();
    }

    private async void LoadCurrentImage()
    {
        if (_imageIds.Count == 0) return;

        // The index is captured before the await so the result can be checked against the current
        // index after it.
        int requestedIndex = _currentIndex;
        ScreenshotImage.Source = null;
        // Reset, as an earlier failure replaced the text.
        LoadingText.Text = "Loading...";
        LoadingText.Visibility = Visibility.Visible;
        CounterText.Text = $"{_currentIndex + 1} / {_imageIds.Count}";

        try
        {
            string url = $"https://images.igdb.com/igdb/image/upload/t_screenshot_big/{_imageIds[_currentIndex]}.jpg";
            byte[] bytes = await _http.GetByteArrayAsync(url);
            // The user navigated during the download, so this result is discarded.
            if (requestedIndex != _currentIndex) return;
            var bitmap = new BitmapImage();
            using (var ms = new MemoryStream(bytes))
            {
                bitmap.BeginInit();
                bitmap.StreamSource = ms;
                // OnLoad decodes the image during EndInit, which lets the memory stream be
                // disposed right after.
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.EndInit();
            }
            // Freezing makes the bitmap read-only.
            bitmap.Freeze();
            ScreenshotImage.Source = bitmap;
            LoadingText.Visibility = Visibility.Collapsed;
        }
        catch
        {
            // A failure of an image the user has already left is not shown.
            if (requestedIndex != _currentIndex) return;
            LoadingText.Text = "Failed to load image.";
        }
    }

    private void UpdateNavButtons()
    {
        // Hidden keeps the button's layout space, so the other controls do not shift between first
        // and last image.
        PrevButton.Visibility = _currentIndex > 0 ? Visibility.Visible : Visibility.Hidden;
        NextButton.Visibility = _currentIndex < _imageIds.Count - 1 ? Visibility.Visible : Visibility.Hidden;
    }

    private void PrevButton_Click(object sender, RoutedEventArgs e)
    {
        if (_currentIndex > 0) { _currentIndex--; UpdateNavButtons(); LoadCurrentImage(); }
    }

    private void NextButton_Click(object sender, RoutedEventArgs e)
    {
        if (_currentIndex < _imageIds.Count - 1) { _currentIndex++; UpdateNavButtons(); LoadCurrentImage(); }
    }

    private void Window_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape) Close();
        else if (e.Key == Key.Left) PrevButton_Click(sender, e);
        else if (e.Key == Key.Right) NextButton_Click(sender, e);
    }
}
