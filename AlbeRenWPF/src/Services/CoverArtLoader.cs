/*
 * Loads cover art, platform logos and console photos into view models as frozen WPF bitmaps, and
 * keeps IGDB downloads on disk under the artwork cache directory. IGDB images go through a lookup
 * chain: a per-instance memory dictionary keyed by image ID (logos prefixed "logo_"), then the
 * disk cache file, then an HTTPS download that is written to disk before it is decoded. Search
 * results take a memory-only path, and CacheSearchCoverToDiskAsync writes the same cover to disk
 * separately so GetCachedArtworkPath can find it once a result is accepted. Custom artwork is
 * resolved from subfolders of the cache directory and is preferred when enabled. Results reach
 * view models through the application dispatcher, and failed fetches become null images.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using IGDB;
using AlbeRen.AlbeRenServices.Artwork;
using AlbeRen.AlbeRenWPF.ViewModels;

namespace AlbeRen.AlbeRenWPF.Services;

public class CoverArtLoader
{
    /// <summary>
    /// One client is shared by every instance; the 10-second timeout bounds each download, and a
    /// timeout surfaces as an exception that the fetch methods' catch blocks turn into null or
    /// nothing.
    /// </summary>
    private static readonly HttpClient _http = new() { Timeout = TimeSpan.FromSeconds(10) };
    private readonly string _artworkCacheDir;
    /// <summary>
    /// Decoded bitmaps keyed by IGDB image ID, or by "logo_" plus the logo ID, so covers and logos
    /// share one dictionary without clashing; entries are never removed and live as long as this
    /// loader.
    /// </summary>
    private readonly ConcurrentDictionary<string, BitmapImage> _cache = new();

    public CoverArtLoader(string artworkCacheDir)
    {
        _artworkCacheDir = artworkCacheDir ?? throw new ArgumentNullException(nameof(artworkCacheDir));
    }

    /// <summary>
    /// Returns the on-disk cache path for an IGDB cover image ID, cached or not.
    /// </summary>
    public string GetCachedArtworkPath(string imageId) => GetIgdbCachePath(imageId);

    /// <summary>
    /// Ensures an IGDB search result's cover image is on disk, for later capture via
    /// GetCachedArtworkPath when the user accepts this search candidate.
    /// </summary>
    public async Task CacheSearchCoverToDiskAsync(string? coverImageId)
    {
        if (string.IsNullOrWhiteSpace(coverImageId)) return;

        var diskCachePath = GetIgdbCachePath(coverImageId);
        // Nothing is done without an ID, and an existing file is kept as is, so repeated calls
        // download at most once per ID while the file stays.
        if (File.Exists(diskCachePath)) return;

        // Any download or write failure is swallowed and leaves no file, so a later
        // FetchOrGetCachedIgdbAsync for the same ID tries the download again.
        try
        {
            // The memory cache holds only decoded bitmaps, so the file is downloaded whether or
            // not the search cover was shown.
            var imageUrl = ImageHelper.GetImageUrl(coverImageId, ImageSize.CoverBig, false);
            var url = "https:" + imageUrl;
            var bytes = await _http.GetByteArrayAsync(url);
            var dir = Path.GetDirectoryName(diskCachePath);
            if (dir != null && !Directory.Exists(dir)) Directory.CreateDirectory(dir);
            await File.WriteAllBytesAsync(diskCachePath, bytes);
        }
        catch { }
    }

    public async Task LoadCoverAsync(ShelfGameViewModel vm)
    {
        // Set before any work so the view can show a loading state; each return path below resets
        // it, either directly or via SetImage.
        vm.IsCoverLoading = true;

        // Check and load local custom artwork
        if (vm.UseCustomArtwork && ResolveCustomCoverPath(vm.CustomArtworkPath) is { } localPath)
        {
            // Custom artwork wins when enabled and its stored path resolves to a real file that
            // decodes; otherwise the IGDB cover is used.
            try
            {
                var staticImage = LoadBitmapFromPath(localPath);
                SetImage(vm, staticImage);
                return;
            }
            catch { }
        }

        // With no usable custom image and no IGDB ID, the cover stays as it was and only the
        // loading flag is cleared.
        if (string.IsNullOrWhiteSpace(vm.CoverImageId))
        {
            vm.IsCoverLoading = false;
            return;
        }

        // A null result (download or decode failed) still goes through SetImage, which clears
        // CoverImage and ends loading.
        var image = await FetchOrGetCachedIgdbAsync(vm.CoverImageId);
        SetImage(vm, image);
    }

    public async Task LoadSearchCoverAsync(SearchResultViewModel vm)
    {
        if (string.IsNullOrWhiteSpace(vm.CoverImageId)) return;
        // Search covers use the memory cache only and write nothing to disk.
        var image = await FetchSearchCoverAsync(vm.CoverImageId);
        var capturedImage = image;
        // The bitmap is frozen, so it can be handed to the UI thread; a null from a failed fetch
        // is assigned as well.
        Application.Current?.Dispatcher.Invoke(() => vm.CoverImage = capturedImage);
    }

    private async Task<BitmapImage?> FetchSearchCoverAsync(string imageId)
    {
        // Shares _cache with shelf covers, so a cover already decoded for the shelf is reused
        // here, and the other way round.
        if (_cache.TryGetValue(imageId, out var cached)) return cached;
        try
        {
            var imageUrl = ImageHelper.GetImageUrl(imageId, ImageSize.CoverBig, false);
            var url = "https:" + imageUrl;
            var bytes = await _http.GetByteArrayAsync(url);
            var bitmap = DecodeBitmap(bytes);
            _cache[imageId] = bitmap;
            return bitmap;
        }
        catch { return null; }
    }

    /// <summary>
    /// Cache chain for shelf covers: memory, then the disk file, then a download; whichever step
    /// produces the bitmap also stores it in _cache.
    /// </summary>
    private async Task<BitmapImage?> FetchOrGetCachedIgdbAsync(string imageId)
    {
        if (_cache.TryGetValue(imageId, out var cached)) return cached;
        try
        {
            var diskCachePath = GetIgdbCachePath(imageId);

            if (File.Exists(diskCachePath))
            {
                var diskImage = LoadBitmapFromPath(diskCachePath);
                _cache[imageId] = diskImage;
                return diskImage;
            }

            var imageUrl = ImageHelper.GetImageUrl(imageId, ImageSize.CoverBig, false);
            var url = "https:" + imageUrl;
            var bytes = await _http.GetByteArrayAsync(url);

            var dir = Path.GetDirectoryName(diskCachePath);
            if (dir != null && !Directory.Exists(dir))
                Directory.CreateDirectory(dir);
            // The raw bytes are written before decoding, so a file lands on disk even if decoding
            // then throws; that exception still makes the method return null.
            await File.WriteAllBytesAsync(diskCachePath, bytes);

            var bitmap = DecodeBitmap(bytes);
            _cache[imageId] = bitmap;
            return bitmap;
        }
        catch { return null; }
    }

    private string GetIgdbCachePath(string imageId) =>
        ArtworkPathResolver.GetCoverCachePath(_artworkCacheDir, imageId);

    private BitmapImage LoadBitmapFromPath(string filePath)
    {
        var bitmap = new BitmapImage();
        bitmap.BeginInit();
        bitmap.UriSource = new Uri(filePath, UriKind.Absolute);
        // OnLoad decodes the whole image during EndInit, so the file isn't held open afterwards;
        // Freeze then makes the bitmap read-only and usable from threads other than the one that
        // created it.
        bitmap.CacheOption = BitmapCacheOption.OnLoad;
        bitmap.EndInit();
        bitmap.Freeze();
        return bitmap;
    }

    private BitmapImage DecodeBitmap(byte[] bytes)
    {
        var bitmap = new BitmapImage();
        using var stream = new MemoryStream(bytes);
        bitmap.BeginInit();
        bitmap.StreamSource = stream;
        // OnLoad reads the stream fully during EndInit, which is why the stream can be disposed
        // when the method returns.
        bitmap.CacheOption = BitmapCacheOption.OnLoad;
        bitmap.EndInit();
        bitmap.Freeze();
        return bitmap;
    }

    public async Task LoadPlatformLogoAsync(OwnedPlatformViewModel vm)
    {
        // A custom logo, when enabled and resolvable in the "platform_logos" folder, is shown
        // without touching the IGDB cache.
        if (vm.UseCustomLogo &&
            ArtworkPathResolver.ResolveStoredFile(_artworkCacheDir, vm.CustomLogoPath, "platform_logos")
                is { } customPath)
        {
            var customImage = LoadBitmapFromPathNoResize(customPath);
            Application.Current?.Dispatcher.Invoke(() => vm.LogoImage = customImage);
            return;
        }

        // Without a logo ID the current LogoImage is left as it is.
        if (string.IsNullOrWhiteSpace(vm.LogoImageId)) return;

        var image = await FetchOrGetCachedPlatformLogoAsync(vm.LogoImageId);
        var capturedImage = image;
        Application.Current?.Dispatcher.Invoke(() => vm.LogoImage = capturedImage);
    }

    // Resolves a stored custom cover path to a real file on disk.
    public string? ResolveCustomCoverPath(string? storedPath) =>
        ArtworkPathResolver.ResolveStoredFile(_artworkCacheDir, storedPath, "custom_covers");

    /// <summary>
    /// The folder names passed to Import match those the resolve calls use ("custom_covers",
    /// "platform_logos"), so a change to one side must be made to both.
    /// </summary>
    public string ImportCustomCover(string sourcePath) =>
        CustomArtworkStore.Import(_artworkCacheDir, "custom_covers", sourcePath);

    public string ImportCustomLogo(string sourcePath) =>
        CustomArtworkStore.Import(_artworkCacheDir, "platform_logos", sourcePath);

    public string ImportConsolePhoto(string sourcePath) =>
        CustomArtworkStore.Import(_artworkCacheDir, "platform_photos", sourcePath);

    /// <summary>
    /// Resolves OwnedPlatformViewModel.UseConsolePhoto/ConsolePhotoPath to the photo's real
    /// on-disk file and decodes it. No IGDB fallback: when there's no photo, or it can't be
    /// decoded, this leaves ConsolePhotoImage null.
    /// </summary>
    public Task LoadConsolePhotoAsync(OwnedPlatformViewModel vm)
    {
        // Starts null so a disabled, missing or undecodable photo clears any earlier
        // ConsolePhotoImage.
        BitmapImage? image = null;
        var photoPath = vm.UseConsolePhoto
            ? ArtworkPathResolver.ResolveConsolePhotoPath(_artworkCacheDir, vm.ConsolePhotoPath, true)
            : null;
        if (photoPath is not null)
        {
            try
            {
                image = LoadBitmapFromPathNoResize(photoPath);
            }
            catch (Exception)
            {
                image = null;
            }
        }

        Application.Current?.Dispatcher.Invoke(() => vm.ConsolePhotoImage = image);
        // All the work above is synchronous; the Task return only fits callers that await it.
        return Task.CompletedTask;
    }

    private async Task<BitmapImage?> FetchOrGetCachedPlatformLogoAsync(string logoImageId)
    {
        // The "logo_" prefix keeps logo entries apart from cover entries keyed by bare image IDs.
        if (_cache.TryGetValue("logo_" + logoImageId, out var cached)) return cached;
        try
        {
            var diskPath = GetPlatformLogoCachePath(logoImageId);

            if (File.Exists(diskPath))
            {
                var diskImage = LoadBitmapFromPathNoResize(diskPath);
                _cache["logo_" + logoImageId] = diskImage;
                return diskImage;
            }

            // Logos are fetched straight from the IGDB image host at the t_logo_med size as PNG,
            // while covers go through ImageHelper.
            var url = "https://images.igdb.com/igdb/image/upload/t_logo_med/" + logoImageId + ".png";
            var bytes = await _http.GetByteArrayAsync(url);

            var dir = Path.GetDirectoryName(diskPath);
            if (dir != null && !Directory.Exists(dir))
                Directory.CreateDirectory(dir);
            await File.WriteAllBytesAsync(diskPath, bytes);

            var bitmap = DecodeBitmapNoResize(bytes);
            _cache["logo_" + logoImageId] = bitmap;
            return bitmap;
        }
        catch { return null; }
    }

    private string GetPlatformLogoCachePath(string logoImageId) =>
        ArtworkPathResolver.GetPlatformLogoCachePath(_artworkCacheDir, logoImageId);

    public string GetCachedPlatformLogoPath(string logoImageId) => GetPlatformLogoCachePath(logoImageId);

    private void SetImage(ShelfGameViewModel vm, BitmapImage? image)
    {
        // Both properties are set in one dispatched call so bindings see the image and the end of
        // loading together; with no Application.Current neither is set.
        Application.Current?.Dispatcher.Invoke(() =>
        {
            vm.CoverImage = image;
            vm.IsCoverLoading = false;
        });
    }

    private BitmapImage LoadBitmapFromPathNoResize(string filePath)
    {
        var bitmap = new BitmapImage();
        bitmap.BeginInit();
        bitmap.UriSource = new Uri(filePath, UriKind.Absolute);
        bitmap.CacheOption = BitmapCacheOption.OnLoad;
        bitmap.EndInit();
        bitmap.Freeze();
        return bitmap;
    }

    private BitmapImage DecodeBitmapNoResize(byte[] bytes)
    {
        var bitmap = new BitmapImage();
        using var stream = new MemoryStream(bytes);
        bitmap.BeginInit();
        bitmap.StreamSource = stream;
        bitmap.CacheOption = BitmapCacheOption.OnLoad;
        bitmap.EndInit();
        bitmap.Freeze();
        return bitmap;
    }
}
