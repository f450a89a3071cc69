namespace AlbeRen.AlbeRenServices.Models;

/// <summary>
/// A full palette derived from a single platform's brand/logo pixels.
/// Shared across every Edition of that platform.
/// </summary>
public class PlatformThemePalette
{
    /// <summary>Name of the platform this palette belongs to.</summary>
    public string PlatformName { get; set; } = string.Empty;

    /// <summary>
    /// Colour strings empty by default; consumers must handle empty values in a palette not filled
    /// in yet.
    /// </summary>
    public string PrimaryColor   { get; set; } = string.Empty;
    public string SecondaryColor { get; set; } = string.Empty;
    public string AccentColor    { get; set; } = string.Empty;
    public string Abbreviation   { get; set; } = string.Empty;

    /// <summary>
    /// Shelf plank colours are derived along with the brand colours, so every edition's shelf looks
    /// the same.
    /// </summary>
    public string ShelfPlankTopColor       { get; set; } = string.Empty;
    public string ShelfPlankBottomColor    { get; set; } = string.Empty;
    public string ShelfPlankHighlightColor { get; set; } = string.Empty;
}
