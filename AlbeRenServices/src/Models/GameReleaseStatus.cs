namespace AlbeRen.AlbeRenServices.Models
{
    /// <summary>
    /// Raw IGDB GameStatus value — pre-release and legacy release states.
    /// Default filter shows only released games (Null/Released). Used for unreleased collection detection.
    /// </summary>
    public enum GameReleaseStatus
    {
        /// <summary>
        /// There is no Released member, so a released game is shown by the absence of any of these
        /// values.
        /// </summary>
        Alpha,
        Beta,
        EarlyAccess,
        Offline,
        Cancelled,
        Rumored,
        Delisted,
        Other = 99
    }
}
