namespace AlbeRen.AlbeRenWPF;

/// <summary>The ways the library can be arranged on the toolbar view selector.</summary>
public enum MainViewMode
{
    /// <summary>The platform shelves (the default).</summary>
    Shelf,
    /// <summary>A single flat grid of every game.</summary>
    Grid,
    /// <summary>A text-heavy table of every game.</summary>
    List,
    /// <summary>One row per platform with their count of games.</summary>
    Platforms,
    /// <summary>Library statistics: counts and general analysis.</summary>
    Statistics,
}
