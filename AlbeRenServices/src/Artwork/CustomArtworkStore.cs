using System;
using System.IO;

namespace AlbeRen.AlbeRenServices.Artwork;

/// <summary>
/// Stores a user-chosen artwork file in the app-managed artwork folder under a
/// stable name. Keeping a copy means the original can be moved or deleted
/// without breaking the link, and it removes any name clash with the cached
/// IGDB images (which live under igdb/).
/// </summary>
public static class CustomArtworkStore
{
    /// <summary>
    /// Copies the source file into {artworkCacheDir}/{folder} and returns a
    /// RELATIVE path ("{folder}/{filename}") suitable for persisting, like the
    /// ConsolePhotoPath column - that relativeness is what makes the artwork
    /// survive an export/import to another machine. A file already sitting in
    /// that folder is kept as-is. A different file that keeps the same name is
    /// NOT overwritten; the new file gets a numbered suffix instead, so an old
    /// custom artwork id never silently starts pointing at different content.
    /// </summary>
    public static string Import(string artworkCacheDir, string folder, string sourcePath)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(artworkCacheDir);
        ArgumentException.ThrowIfNullOrWhiteSpace(folder);
        ArgumentException.ThrowIfNullOrWhiteSpace(sourcePath);

        var targetDir = Path.Combine(artworkCacheDir, folder);
        Directory.CreateDirectory(targetDir);

        // The source name is kept, so importing two different files named cover.jpg stores them as
        // cover.jpg and cover-1.jpg.
        var fileName = ArtworkPathResolver.FileNameOf(sourcePath);
        var targetPath = Path.Combine(targetDir, fileName);

        // Re-importing a file that already sits in the target folder copies nothing and returns
        // its relative path.
        if (!IsSameFile(sourcePath, targetPath))
        {
            var baseName = Path.GetFileNameWithoutExtension(fileName);
            var extension = Path.GetExtension(fileName);
            var duplicate = 1;
            // Stops at the first free name or at an existing file with identical bytes, which is
            // reused and not copied again. If cover.jpg differs and cover-1.jpg matches,
            // cover-1.jpg is returned.
            while (File.Exists(targetPath) && !SameContent(sourcePath, targetPath))
            {
                targetPath = Path.Combine(targetDir, $"{baseName}-{duplicate++}{extension}");
            }

            if (!File.Exists(targetPath))
            {
                File.Copy(sourcePath, targetPath);
            }
        }

        // Always uses a forward slash, whatever the platform;
        // ArtworkPathResolver.ResolveStoredFile maps either separator back.
        return folder + "/" + Path.GetFileName(targetPath);
    }

    private static bool IsSameFile(string a, string b)
        => File.Exists(b) && string.Equals(Path.GetFullPath(a), Path.GetFullPath(b), StringComparison.Ordinal);

    private static bool SameContent(string a, string b)
    {
        var infoA = new FileInfo(a);
        var infoB = new FileInfo(b);
        // Lengths are compared first, so files of different sizes are never read in full.
        if (infoA.Length != infoB.Length)
        {
            return false;
        }

        return File.ReadAllBytes(a).AsSpan().SequenceEqual(File.ReadAllBytes(b));
    }
}
