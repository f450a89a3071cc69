namespace AlbeRen.AlbeRenServices.Models
{
    /// <summary>
    /// Physical condition of an owned platform/console.
    /// </summary>
    public enum PlatformCondition
    {
        /// <summary>
        /// Mirrors GameCondition but is a separate type for platforms.
        /// </summary>
        Unknown,
        Mint,
        Good,
        Fair,
        Poor
    }
}
