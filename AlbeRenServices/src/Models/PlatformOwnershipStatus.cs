namespace AlbeRen.AlbeRenServices.Models
{
    /// <summary>
    /// Ownership status of a platform/console.
    /// </summary>
    public enum PlatformOwnershipStatus
    {
        /// <summary>
        /// Unlike games, platforms have no Subscription state.
        /// </summary>
        Owned,
        Wishlist
    }
}
