using AlbeRen.AlbeRenServices;
using AlbeRen.AlbeRenServices.Models;

namespace AlbeRen.AlbeRenServices.Theming;

/// <summary>
/// The one place the platform-directory lightbox's colors are chosen — the fallback chain: a per-user spine
/// override wins outright, then a color culled from the platform's own logo artwork, then the
/// bundled theme palette entry, and finally the default theme's own stock pairing — which
/// always resolves, so <see cref="Resolve"/> has no failure path and the lightbox is never blank.
/// </summary>
public static class PlatformBackdropResolver
{
    /// <summary>
    /// The catalog <see cref="Resolve"/> reads the bundled tiers from — one shared instance,
    /// created once rather than per call.
    /// </summary>
    private static readonly PlatformThemeService Theme = new();

    /// <summary>
    /// Resolves the four-tier fallback chain. <paramref name="platformName"/> is the shelf/IGDB
    /// name looked up through <see cref="PlatformThemeService.GetPalette"/>.
    /// <para>
    /// <paramref name="spineOverride"/>'s <see cref="PlatformSpineStyle.BackgroundColorOverride"/>,
    /// when it parses as hex, beats everything — it's what the Platform Details dialog already
    /// calls "the background".
    /// </para>
    /// <para>
    /// <paramref name="sampledPhotoColor"/> is the platform's dominant logo color, already culled
    /// and picked by <see cref="PlatformImagePixels.DominantColor"/> — pass null when no logo art
    /// is resident yet (e.g. the Platform Details dialog's logo hasn't finished loading).
    /// </para>
    /// </summary>
    public static PlatformBackdrop Resolve(string platformName,
        PlatformSpineStyle? spineOverride,
        BackdropColor? sampledPhotoColor)
    {
        // Tier 1 — the user's own override. Parsed strictly (FromHex, not ResolveColorOrFallback):
        // an unparseable override must fall through to the next tier instead of silently
        // short-circuiting to a pale grey.
        if (BackdropColor.FromHex(spineOverride?.BackgroundColorOverride) is { } overrideColor)
            return Derive(overrideColor, overrideColor.Lightened(0.40), PlatformBackdropSource.SpineOverride);

        // Tier 2 — a color culled from the platform's own logo artwork.
        if (sampledPhotoColor is { } photoColor)
            return Derive(photoColor, photoColor.Lightened(0.50), PlatformBackdropSource.Photo);

        // A null name is looked up as the empty string, so the palette lookup never receives null.
        var palette = Theme.GetPalette(platformName ?? string.Empty);

        // Tier 3 — the bundled theme palette, used only when the entry has an abbreviation and
        // all three of its hex colors parse.
        if (!string.IsNullOrWhiteSpace(palette.Abbreviation))
        {
            // A near-white primary would vanish against the near-white stage, so the entry's
            // secondary color stands in for it.
            var primary = BackdropColor.FromHex(palette.PrimaryColor);
            var secondary = BackdropColor.FromHex(palette.SecondaryColor);
            var accent = BackdropColor.FromHex(palette.AccentColor);
            // One unparseable color drops the whole tier, not just that color.
            if (primary is { } base0 && secondary is { } secondaryColor && accent is { } accentColor)
            {
                // Example: a white primary has luminance 1.0, which is above 0.8, so the secondary
                // becomes the base.
                var derivedBase = base0.Luminance > 0.8 ? secondaryColor : base0;
                return Derive(derivedBase, accentColor, PlatformBackdropSource.Catalog);
            }
        }

        // Tier 4 — the default theme's own stock pairing, with fixed colors for any entry that
        // fails to parse.
        var stock = Theme.DefaultPalette;
        // The fixed base has luminance about 0.88 (0.2126×0.91 + 0.7152×0.88 + 0.0722×0.82), so a
        // backdrop built on it prefers dark text.
        var stockBase = BackdropColor.FromHex(stock.SecondaryColor) ?? new BackdropColor(0.91, 0.88, 0.82);
        var stockAccent = BackdropColor.FromHex(stock.AccentColor) ?? new BackdropColor(0.37, 0.67, 0.86);
        return Derive(stockBase, stockAccent, PlatformBackdropSource.DefaultTheme);
    }

    /// <summary>
    /// Turns a base and an accent color into the directory's three-stop backdrop: the spotlight is
    /// the base blended 30% toward the accent (lifted if that came out dark), the base stays as
    /// given, and the edge is the base darkened by half.
    /// </summary>
    private static PlatformBackdrop Derive(BackdropColor baseColor, BackdropColor accent, PlatformBackdropSource source)
    {
        // In tiers 1 and 2 the accent is the base lightened, so this equals lightening the base by
        // 0.30 × 0.40 = 0.12 (override) or 0.30 × 0.50 = 0.15 (photo). When the lift below
        // applies, luminance L becomes L + (1 − L)(0.40 − L), so 0.10 becomes 0.37.
        var muted = baseColor.MixedWith(accent, 0.30);

        // A dark blend can still land too dark to host the directory's cream card over it, so
        // anything below 0.28 luminance is lifted toward white; post-lift luminance is always
        // ≥ that threshold.
        if (muted.Luminance < 0.28)
            muted = muted.Lightened(0.28 - muted.Luminance + 0.12);

        // Luminance is linear in the channels, so the edge's luminance is exactly half the base's.
        return new PlatformBackdrop(
            Spotlight: muted,
            Base: baseColor,
            Edge: baseColor.Darkened(0.50),
            source);
    }
}
