namespace AlbeRen.AlbeRenServices.Models
{
    /// <summary>
    /// Ownership status of a game — owned, wishlist, or subscription.
    /// </summary>
    public enum OwnershipStatus
    {
        /// <summary>
        /// Owned is 0 and works as the default.
        /// </summary>
        Owned,
        Wishlist,
        Subscription
    }
}
