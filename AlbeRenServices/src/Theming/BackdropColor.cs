using System.Globalization;

namespace AlbeRen.AlbeRenServices.Theming;

/// <summary>
/// An immutable sRGB color in the 0–1 range per channel. The AlbeRenServices assembly is
/// deliberately UI-framework-free, so this hand-rolled color is
/// the WPF-free currency the platform-backdrop derivation and its tests work in —
/// the UI converts the chosen colors to a WPF <c>Color</c> at the binding edge.
/// </summary>
public readonly record struct BackdropColor(double R, double G, double B)
{
    /// <summary>
    /// Parses a hex string (<c>#RRGGBB</c> or <c>#AARRGGBB</c> as the theme catalog and the colour
    /// pickers write it, the leading # optional, case-insensitive); a leading alpha is accepted and
    /// discarded — backdrop colors are always opaque. Returns null for anything malformed rather
    /// than throwing: the strings arrive from the bundled theme catalog and cosmetic spine
    /// overrides, and a bad one degrades to the next fallback tier instead of surfacing an error.
    /// </summary>
    public static BackdropColor? FromHex(string? hex)
    {
        if (string.IsNullOrWhiteSpace(hex)) return null;

        // Every leading # is removed, so the length check counts only what remains. Six or eight
        // hex characters always fit in a uint.
        var digits = hex.TrimStart('#');
        if (digits.Length != 6 && digits.Length != 8) return null;
        if (!uint.TryParse(digits, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var value))
            return null;

        // For a six-digit string such as FF8000 this gives R 1, G 128/255 ≈ 0.502 and B 0.
        return new BackdropColor(
            R: ((value >> 16) & 0xFF) / 255d,
            G: ((value >> 8) & 0xFF) / 255d,
            B: (value & 0xFF) / 255d);
    }

    /// <summary>
    /// Relative luminance on the 0 (black) … 1 (white) scale, using the Rec. 709 coefficients the
    /// sRGB standard mandates — the same formula the WCAG contrast ratio is built on, so it
    /// directly answers "would dark text read on this?".
    /// </summary>
    public double Luminance => 0.2126 * R + 0.7152 * G + 0.0722 * B;

    /// <summary>
    /// HSV saturation (0 grey … 1 pure hue) — the step a lightbox sits a color on. Counting it in
    /// the derivation is what keeps a logo's washed-out paper-white packaging field pale while a
    /// vivid sub-brand box (PS2 blue) gets its real hue.
    /// </summary>
    public double Saturation
    {
        get
        {
            double max = Math.Max(R, Math.Max(G, B));
            // Black has max 0 and returns 0 instead of dividing by zero. Example: (1, 0.5, 0.5)
            // gives (1 − 0.5) / 1 = 0.5.
            return max <= 0 ? 0 : (max - Math.Min(R, Math.Min(G, B))) / max;
        }
    }

    /// <summary>Linear blend: 0 returns this color, 1 the other.</summary>
    public BackdropColor MixedWith(BackdropColor other, double amount) =>
        new(R + (other.R - R) * amount, G + (other.G - G) * amount, B + (other.B - B) * amount);

    /// <summary>Blend toward white — a lightbox's counter-weight to a deeply saturated accent.</summary>
    public BackdropColor Lightened(double amount) => MixedWith(new BackdropColor(1, 1, 1), amount);

    /// <summary>Blend toward black — the darkest stop of the field gradient.</summary>
    public BackdropColor Darkened(double amount) => MixedWith(new BackdropColor(0, 0, 0), amount);

    /// <summary>The channel as the 0–255 byte the UI builds its WPF Color from.</summary>
    public byte RByte => ToByte(R);

    /// <inheritdoc cref="RByte"/>
    public byte GByte => ToByte(G);

    /// <inheritdoc cref="RByte"/>
    public byte BByte => ToByte(B);

    /// <summary>
    /// Clamping keeps a blend made with an amount outside 0–1 within byte range before the cast.
    /// Math.Round rounds halves to even: 0.5 × 255 = 127.5 becomes 128.
    /// </summary>
    private static byte ToByte(double channel) =>
        (byte)Math.Round(Math.Clamp(channel, 0, 1) * 255);
}
