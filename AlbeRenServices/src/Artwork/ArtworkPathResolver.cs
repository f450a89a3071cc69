using System;
using System.IO;

namespace AlbeRen.AlbeRenServices.Artwork;

/// <summary>
/// Pure helpers for resolving artwork file paths, kept free of any UI dependency.
/// </summary>
public static class ArtworkPathResolver
{
    /// <summary>
    /// When passed to CustomArtworkStore.Import, a folder name becomes the prefix of the stored
    /// relative path, e.g. "custom_covers/box.jpg".
    /// </summary>
    public const string PlatformLogoFolder = "platform_logos";
    public const string ConsolePhotoFolder = "platform_photos";
    public const string CustomCoverFolder = "custom_covers";

    /// <summary>Absolute path to a cached IGDB cover image, keyed by IGDB image id.</summary>
    public static string GetCoverCachePath(string artworkCacheDir, string imageId)
        => Path.Combine(artworkCacheDir, "igdb", $"{imageId}.jpg");

    /// <summary>Absolute path to a cached IGDB platform logo, keyed by IGDB image id.</summary>
    public static string GetPlatformLogoCachePath(string artworkCacheDir, string imageId)
        => Path.Combine(artworkCacheDir, PlatformLogoFolder, $"{imageId}.png");

    /// <summary>
    /// Picks the cover file to display: the user's custom artwork if enabled and
    /// present, else the cached IGDB cover, else null (so the caller falls back
    /// to its icon). Returns null when neither resolves to an existing file.
    /// </summary>
    public static string? ResolveCoverArtworkPath(
        string artworkCacheDir,
        string? customArtworkPath,
        bool useCustomArtwork,
        string? coverImageId)
    {
        // A custom path that no longer resolves falls through to the IGDB cover and does not blank
        // the image.
        if (useCustomArtwork)
        {
            var custom = ResolveStoredFile(artworkCacheDir, customArtworkPath, CustomCoverFolder);
            if (custom is not null)
            {
                return custom;
            }
        }

        // File.Exists runs on every call, so a cover that has not been downloaded yet gives null
        // and the caller shows its icon.
        if (!string.IsNullOrWhiteSpace(coverImageId))
        {
            var cached = GetCoverCachePath(artworkCacheDir, coverImageId);
            if (File.Exists(cached))
            {
                return cached;
            }
        }

        return null;
    }

    /// <summary>
    /// Picks the platform logo file to display: the user's custom logo if
    /// enabled and present, else the cached IGDB logo, else null.
    /// </summary>
    public static string? ResolvePlatformLogoPath(
        string artworkCacheDir,
        string? customLogoPath,
        bool useCustomLogo,
        string? logoImageId)
    {
        if (useCustomLogo)
        {
            // Cached IGDB logos are also written to PlatformLogoFolder, so custom logos stored
            // there share a folder with them.
            var custom = ResolveStoredFile(artworkCacheDir, customLogoPath, PlatformLogoFolder);
            if (custom is not null)
            {
                return custom;
            }
        }

        if (!string.IsNullOrWhiteSpace(logoImageId))
        {
            var cached = GetPlatformLogoCachePath(artworkCacheDir, logoImageId);
            if (File.Exists(cached))
            {
                return cached;
            }
        }

        return null;
    }

    /// <summary>
    /// Picks the console photo file: the user's override if enabled and
    /// present, else null (only the user supplies one, there is no API source).
    /// </summary>
    public static string? ResolveConsolePhotoPath(
        string artworkCacheDir,
        string? consolePhotoPath,
        bool useConsolePhoto)
    {
        if (!useConsolePhoto)
        {
            return null;
        }

        return ResolveStoredFile(artworkCacheDir, consolePhotoPath, ConsolePhotoFolder);
    }

    /// <summary>
    /// Resolves a stored artwork path. Backup-imported files arrive as a
    /// relative "{folder}/{filename}" path, so it is tried against the local
    /// artwork folder first, then the filename is looked up in the known
    /// folder as a defensive fallback. Returns null if nothing resolves.
    /// </summary>
    public static string? ResolveStoredFile(string artworkCacheDir, string? storedPath, string folder)
    {
        if (string.IsNullOrWhiteSpace(storedPath))
        {
            return null;
        }

        // An absolute path is returned only if the file exists. A missing absolute path still
        // reaches the file-name fallback below: a path ending in box.jpg is looked up as
        // {folder}/box.jpg.
        if (Path.IsPathRooted(storedPath) && File.Exists(storedPath))
        {
            return storedPath;
        }

        // Both separators are normalised, so "custom_covers\box.jpg" and "custom_covers/box.jpg"
        // resolve to the same file on the current platform.
        if (!Path.IsPathRooted(storedPath) && !string.IsNullOrWhiteSpace(artworkCacheDir))
        {
            var candidate = Path.Combine(artworkCacheDir,
                storedPath.Replace('/', Path.DirectorySeparatorChar).Replace('\\', Path.DirectorySeparatorChar));
            if (File.Exists(candidate))
            {
                return candidate;
            }
        }

        // With an empty cache dir both relative lookups are skipped, so only an existing absolute
        // path can resolve.
        if (!string.IsNullOrWhiteSpace(artworkCacheDir))
        {
            var fileName = FileNameOf(storedPath);
            if (fileName.Length > 0)
            {
                var candidate = Path.Combine(artworkCacheDir, folder, fileName);
                if (File.Exists(candidate))
                {
                    return candidate;
                }
            }
        }

        return null;
    }

    /// <summary>Last path segment, splitting on both slash directions.</summary>
    public static string FileNameOf(string path)
    {
        // Splits on both separators on every platform. "a\b/c.png" gives c.png, and a trailing
        // separator gives an empty string.
        var i = path.LastIndexOfAny(new[] { '/', '\\' });
        return i >= 0 ? path[(i + 1)..] : path;
    }
}
