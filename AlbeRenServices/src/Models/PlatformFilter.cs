using System;

namespace AlbeRen.AlbeRenServices.Models;

/// <summary>
/// Query criteria for listing owned platforms. Null properties mean
/// "don't filter by this". All string matches are case-insensitive.
/// </summary>
public class PlatformFilter
{
    /// <summary>
    /// Substring match on the platform name; null or no value leaves names unfiltered.
    /// </summary>
    public string? NameContains { get; set; }

    public PlatformCondition? Condition { get; set; }

    public PlatformOwnershipStatus? OwnershipStatus { get; set; }

    public string? StorageLocation { get; set; }

    /// <summary>
    /// Min and max are independent; either can be set alone for an open-ended range.
    /// </summary>
    public decimal? MinPrice { get; set; }
    public decimal? MaxPrice { get; set; }

    /// <summary>
    /// Set only one bound for an open-ended date range.
    /// </summary>
    public DateTimeOffset? AcquisitionDateFrom { get; set; }
    public DateTimeOffset? AcquisitionDateTo { get; set; }

    /// <summary>
    /// Sort defaults to ascending by name even when every filter is null.
    /// </summary>
    public PlatformSortField SortBy { get; set; } = PlatformSortField.Name;
    public bool SortDescending { get; set; } = false;
}
