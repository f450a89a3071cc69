using AlbeRen.AlbeRenServices;

namespace AlbeRen.AlbeRenServices.Theming;

/// <summary>
/// Pure color-channel reduction over platform logo artwork — no decoder, no image library (the
/// UI does the decoding via WPF's already-referenced codecs and hands over raw RGBA bytes),
/// so this is unit-testable with plain byte buffers and lives where the rest of the AlbeRen
/// color logic does.
/// </summary>
public static class PlatformImagePixels
{
    /// <summary>
    /// The one color to lift a platform directory's lightbox from: quantizes every pixel
    /// to a 4-bits-per-channel bucket (so anti-aliasing and JPEG noise pool together rather than
    /// fragmenting), votes each bucket by how many pixels it holds weighted by its saturation, and
    /// returns the winning bucket's mean color — chroma, not population alone, decides. Real marks
    /// often cover only a few percent of their own square: glyphs, chrome, and a packaging photo's
    /// own printed border would otherwise all outvote a small vivid word-mark.
    /// <para>Pixels that are both near-white and near-grey are treated as antialiased internal
    /// gaps and skipped, and fully/near-fully transparent pixels are never counted either.</para>
    /// </summary>
    /// <param name="rgba">Tightly packed, non-premultiplied 8-bit-per-channel RGBA.</param>
    /// <param name="width">Pixel width of the image.</param>
    /// <param name="height">Pixel height of the image.</param>
    /// <returns>
    /// The dominant vivid color, lifted slightly when its luminance is below 0.12 so a near-black
    /// logo still reads as a color rather than as an absence of one; null only if
    /// <paramref name="rgba"/> contains no countable pixel at all.
    /// </returns>
    public static BackdropColor? DominantColor(byte[] rgba, int width, int height)
    {
        ArgumentNullException.ThrowIfNull(rgba);

        // This is a byte limit, capped by the buffer length, so a short buffer yields fewer
        // pixels. A zero size yields none, and the result is null.
        var pixelCount = Math.Min(rgba.Length, width * height * 4);
        var buckets = new Dictionary<int, (int Count, long SumR, long SumG, long SumB)>();

        // Requiring i + 3 inside the limit skips a trailing partial pixel.
        for (int i = 0; i + 3 < pixelCount; i += 4)
        {
            int r = rgba[i], g = rgba[i + 1], b = rgba[i + 2], a = rgba[i + 3];
            if (a < 250) continue; // fully or near-fully transparent — not the logo

            int max = Math.Max(r, Math.Max(g, b));
            int min = Math.Min(r, Math.Min(g, b));

            // Near-white AND near-grey = antialiasing against a transparent gap, not artwork.
            if (min > 225 && (max - min) < 18) continue;

            // The key is 12 bits, so there are at most 4096 buckets. Example: (255, 128, 0) maps
            // to 15×256 + 8×16 + 0 = 3968.
            int key = ((r >> 4) << 8) | ((g >> 4) << 4) | (b >> 4);
            var existing = buckets.TryGetValue(key, out var e) ? e : default;
            // The tuple is copied out, so the updated entry has to be stored back whole. The sums
            // are long to hold large images' totals.
            buckets[key] = (existing.Count + 1, existing.SumR + r, existing.SumG + g, existing.SumB + b);
        }

        // Chroma-weighted vote: a vivid color's vote counts (0.3 + 1.4 × its own saturation) times
        // its raw pixel count, so a fraction of a vivid logo's mass reliably beats a chrome-heavy
        // majority — an empirical live-shelf tuning.
        BackdropColor? best = null;
        double bestScore = -1;
        foreach (var (count, sumR, sumG, sumB) in buckets.Values)
        {
            var mean = new BackdropColor(sumR / (double)count / 255.0, sumG / (double)count / 255.0, sumB / (double)count / 255.0);
            // Example: 100 grey pixels score 100 × 0.3 = 30, while 25 fully saturated ones score
            // 25 × 1.7 = 42.5 and win.
            double score = count * (0.3 + mean.Saturation * 1.4);
            // Every score is positive, so the first bucket always beats the initial −1. On a tie,
            // the bucket enumerated first is kept.
            if (score > bestScore)
            {
                bestScore = score;
                best = mean;
            }
        }
        // A near-black winner is mixed 10% toward white: luminance L becomes L + 0.1 × (1 − L), so
        // pure black becomes 0.10.
        if (best is not { } winner) return null;

        // Brighten, not dim, a near-black dominant.
        return winner.Luminance < 0.12 ? winner.Lightened(0.10) : winner;
    }

    /// <summary>
    /// Whether the logo sits on its own opaque, dark box: true only when all four corners and the
    /// four edge midpoints are opaque and their average channel value is below 200. Images of one
    /// pixel in either direction, or buffers too short for the given size, are never boxed.
    /// </summary>
    /// <param name="rgba">Tightly packed, non-premultiplied 8-bit-per-channel RGBA.</param>
    /// <param name="width">Pixel width of the image.</param>
    /// <param name="height">Pixel height of the image.</param>
    public static bool IsBoxedLogo(byte[] rgba, int width, int height)
    {
        ArgumentNullException.ThrowIfNull(rgba);
        // This guard keeps every probe offset, plus its alpha byte, inside the buffer.
        if (width <= 1 || height <= 1 || rgba.Length < width * height * 4) return false;

        (int X, int Y)[] probes =
        [
            (0, 0), (width - 1, 0), (0, height - 1), (width - 1, height - 1),
            (width / 2, 0), (width / 2, height - 1), (0, height / 2), (width - 1, height / 2),
        ];

        foreach (var (x, y) in probes)
        {
            // The buffer is row-major: in a 10-wide image, (9, 0) starts at byte 36.
            int offset = (y * width + x) * 4;
            int brightness = (rgba[offset] + rgba[offset + 1] + rgba[offset + 2]) / 3;
            if (rgba[offset + 3] < 250 || brightness >= 200) return false;
        }
        return true;
    }
}
