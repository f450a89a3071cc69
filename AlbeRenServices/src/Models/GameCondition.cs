namespace AlbeRen.AlbeRenServices.Models
{
    /// <summary>
    /// Physical condition of a media item.
    /// </summary>
    public enum GameCondition
    {
        /// <summary>
        /// Unknown is 0 and works as the default.
        /// </summary>
        Unknown,
        Mint,
        Good,
        Fair,
        Poor
    }
}
