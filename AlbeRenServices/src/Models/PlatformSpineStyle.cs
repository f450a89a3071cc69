namespace AlbeRen.AlbeRenServices.Models;

/// <summary>
/// Per-platform spine override — independent of ownership.
/// Always keyed by platform name (not per-copy) so editing in a filtered view
/// can't accidentally change one copy's spine without affecting others.
/// Null color fields fall back to the computed palette that runs on raw colors.
/// </summary>
public class PlatformSpineStyle
{
    public long   Id                      { get; set; }
    /// <summary>
    /// The lookup key shared by all copies and editions of a platform; one row per name is
    /// expected.
    /// </summary>
    public string PlatformName            { get; set; } = string.Empty;

    /// <summary>
    /// Null falls back to the palette computed from logo colours, so clearing an override restores
    /// the default.
    /// </summary>
    public string? BackgroundColorOverride { get; set; }
    public string? ForegroundColorOverride { get; set; }
    public string? AbbreviationOverride    { get; set; }
}
