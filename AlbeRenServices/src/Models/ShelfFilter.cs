using System;

namespace AlbeRen.AlbeRenServices.Models;

/// <summary>
/// Query criteria for listing games in the user's shelf. Null properties mean
/// “don't filter by this”. All string matches are case-insensitive.
/// </summary>
public class ShelfFilter
{
    /// <summary>
    /// Each property narrows the result only when non-null; combined criteria all have to match.
    /// </summary>
    public string? NameContains { get; set; }
    public string? Genre { get; set; }
    public string? PlatformName { get; set; }
    /// <summary>
    /// Year bounds are whole years and can be used alone for an open range.
    /// </summary>
    public int? ReleaseYearFrom { get; set; }
    public int? ReleaseYearTo { get; set; }

    // ── Basic ───────────────────────────────────────────────

    public OwnershipStatus? OwnershipStatus { get; set; }
    /// <summary>
    /// Null matches every loan state, including None.
    /// </summary>
    public LoanStatus? LoanStatus { get; set; }
    public PlayStatus? PlayStatus { get; set; }
    /// <summary>
    /// Compared against UserRating (1–5); unrated games have a null rating.
    /// </summary>
    public int? MinRating { get; set; }
    public int? MaxRating { get; set; }
    /// <summary>
    /// Case-insensitive substring search in the personal notes.
    /// </summary>
    public string? NotesContains { get; set; }

    // ── Physical ────────────────────────────────────────────

    /// <summary>Physical / Digital / Unknown.</summary>
    public MediaType? MediaType { get; set; }

    /// <summary>Cartridge / Disc / Card / etc. — only relevant for Physical copies.</summary>
    public MediaFormat? MediaFormat { get; set; }

    /// <summary>Sealed / Complete / Missing parts / etc.</summary>
    public GameCompleteness? Completeness { get; set; }

    /// <summary>New / Used / Refurbished.</summary>
    public GameCondition? Condition { get; set; }

    // ── Purchase ────────────────────────────────────────────

    /// <summary>Minimum purchase price (inclusive). Null = no lower bound.</summary>
    public decimal? MinPrice { get; set; }

    /// <summary>Maximum purchase price (inclusive). Null = no upper bound.</summary>
    public decimal? MaxPrice { get; set; }

    /// <summary>Earliest acquisition date (inclusive).</summary>
    public DateTimeOffset? DateAcquiredFrom { get; set; }

    /// <summary>Latest acquisition date (inclusive).</summary>
    public DateTimeOffset? DateAcquiredTo { get; set; }

    // ── Edition ─────────────────────────────────────────────

    /// <summary>Filter by edition name (case-insensitive). Null = any edition.</summary>
    public string? Edition { get; set; }

    // ── Sorting ────────────────────────────────────────────────

    public ShelfSortField SortBy { get; set; } = ShelfSortField.Name;
    /// <summary>
    /// Sort settings are not counted by HasFilters, so a descending sort alone still reports no
    /// filters.
    /// </summary>
    public bool SortDescending { get; set; } = false;

    /// <summary>True when any filter beyond the default SortBy=Name is set.</summary>
    public bool HasFilters =>
        NameContains != null || Genre != null || PlatformName != null ||
        ReleaseYearFrom != null || ReleaseYearTo != null ||
        OwnershipStatus != null || LoanStatus != null || PlayStatus != null ||
        MinRating != null || MaxRating != null || NotesContains != null ||
        MediaType != null || MediaFormat != null || Completeness != null ||
        Condition != null || MinPrice != null || MaxPrice != null ||
        DateAcquiredFrom != null || DateAcquiredTo != null || Edition != null;
}
