namespace AlbeRen.AlbeRenServices.Theming;

/// <summary>
/// The resolved backdrop for one platform's directory — the colors the UI fills its lightbox with.
/// Three colors sharing one hue family (the "muted, tonal version" the design calls for), so
/// the backdrop culled from a logo reads as shelving, not wallpaper: the lightbox recedes a step
/// from the amber keyline rim and below the cream card it frames.
/// </summary>
/// <param name="Spotlight">The lighter end of the lightbox — centered under the logo.</param>
/// <param name="Base">The mid-tone of the lightbox fill.</param>
/// <param name="Edge">The darkest end of the lightbox fill, in the corners.</param>
/// <param name="Source">Which tier of <see cref="PlatformBackdropResolver.Resolve"/>'s fallback chain produced this backdrop — surfaced so flows and tests can say *why* a platform looks the way it does.</param>
public sealed record PlatformBackdrop(
    BackdropColor Spotlight,
    BackdropColor Base,
    BackdropColor Edge,
    PlatformBackdropSource Source)
{
    /// <summary>
    /// Whether the lightbox's own text should be cream: true on dark fields (base luminance
    /// below 0.62), false on light ones.
    /// </summary>
    public bool PrefersLightText => Base.Luminance < 0.62;
}
