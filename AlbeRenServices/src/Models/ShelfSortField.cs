namespace AlbeRen.AlbeRenServices.Models
{
    /// <summary>
    /// Identifies which field the shelf grid should sort by.
    /// Each value maps to a <see cref="AlbeRen.AlbeRenServices.Models.ShelfGame"/> property
    /// for in-memory sorting.
    /// </summary>
    public enum ShelfSortField
    {
        /// <summary>
        /// Each value must match a ShelfGame property used for sorting in memory.
        /// </summary>
        Name,
        ReleaseDate,
        DateAdded,
        UserRating,
        Genre,
        Platform,
        LoanStatus,
        PlayStatus,
        MediaType,
        MediaFormat,
        Completeness,
        Condition,
        OwnershipStatus,
        DateAcquired,
        PurchasePrice,
        Edition
    }
}
