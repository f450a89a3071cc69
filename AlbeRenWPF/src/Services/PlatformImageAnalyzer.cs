using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using AlbeRen.AlbeRenServices.Theming;

namespace AlbeRen.AlbeRenWPF.Services;

/// <summary>
/// Thin WPF wrapper around <see cref="PlatformImagePixels"/> (which does all the real work
/// WPF-independently, on raw pixels): converts a <see cref="BitmapSource"/> to packed RGBA
/// bytes, then delegates.
/// </summary>
public static class PlatformImageAnalyzer
{
    /// <summary>
    /// Cap for the longer side during analysis. For example, 960×480 scales by 0.1 to 96×48;
    /// smaller images are used as they are.
    /// </summary>
    private const int MaxDimension = 96;

    /// <summary>
    /// Returns the dominant color of an image, or null if its pixels can't be read — the image
    /// is down-scaled first, so a large source image doesn't cost more than a thumbnail.
    /// </summary>
    public static BackdropColor? DominantColor(BitmapSource image)
    {
        if (!TryGetPixels(image, out var rgba, out var width, out var height))
            return null;
        return PlatformImagePixels.DominantColor(rgba, width, height);
    }

    /// <summary>
    /// Decides whether a bitmap is a flat "boxed logo" (solid background, centered mark on
    /// top) or not. See <see cref="PlatformImagePixels.IsBoxedLogo"/>.
    /// </summary>
    public static bool IsBoxedLogo(BitmapSource image)
    {
        return TryGetPixels(image, out var rgba, out var width, out var height)
            && PlatformImagePixels.IsBoxedLogo(rgba, width, height);
    }

    /// <summary>
    /// Downsamples (to at most <see cref="MaxDimension"/> on the longer side, aspect
    /// preserved) and converts a WPF bitmap to packed R,G,B,A bytes — BGRA32's channel
    /// order is swapped here to match PlatformImagePixels' expected RGBA input. Returns
    /// false on any decode/convert failure (e.g. an unsupported pixel format).
    /// </summary>
    private static bool TryGetPixels(BitmapSource image, out byte[] rgba, out int width, out int height)
    {
        rgba = Array.Empty<byte>();
        width = height = 0;
        // Null or empty images fail early, leaving rgba empty and both sizes 0.
        if (image is null || image.PixelWidth <= 0 || image.PixelHeight <= 0)
            return false;

        try
        {
            var source = (BitmapSource)image;
            var maxDim = Math.Max(image.PixelWidth, image.PixelHeight);
            if (maxDim > MaxDimension)
            {
                double scale = (double)MaxDimension / maxDim;
                source = new TransformedBitmap(image, new ScaleTransform(scale, scale));
            }

            // Normalizes any source format to Bgra32, so the copy below always has 4 bytes per
            // pixel.
            var converted = new FormatConvertedBitmap(
                source,
                System.Windows.Media.PixelFormats.Bgra32,
                null,
                0);

            width = converted.PixelWidth;
            height = converted.PixelHeight;
            // The stride is width × 4 with no row padding, so 96×48 gives 18,432 bytes.
            var bgra = new byte[width * height * 4];
            converted.CopyPixels(bgra, width * 4, 0);

            // BGRA32 -> PlatformImagePixels' RGBA convention.
            rgba = new byte[bgra.Length];
            // For each pixel, bytes B,G,R,A become R,G,B,A; alpha stays in place.
            for (int i = 0; i + 3 < bgra.Length; i += 4)
            {
                rgba[i] = bgra[i + 2];
                rgba[i + 1] = bgra[i + 1];
                rgba[i + 2] = bgra[i];
                rgba[i + 3] = bgra[i + 3];
            }
            return true;
        }
        catch (Exception)
        {
            // Any conversion failure, such as an unsupported pixel format, reports false, and
            // callers then return null or false.
            return false;
        }
    }
}
