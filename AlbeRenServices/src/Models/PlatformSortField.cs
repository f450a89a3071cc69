namespace AlbeRen.AlbeRenServices.Models
{
    /// <summary>
    /// Identifies which platform field the collection grid should sort by.
    /// </summary>
    public enum PlatformSortField
    {
        /// <summary>
        /// The platform grid sorts by these fields.
        /// </summary>
        Name,
        AcquisitionDate,
        Condition,
        StorageLocation,
        DateAdded,
        OwnershipStatus,
        PurchasePrice
    }
}
