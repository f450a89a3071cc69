namespace AlbeRen.AlbeRenServices.Models
{
    /// <summary>
    /// Play-state tracking for a game on the shelf.
    /// </summary>
    public enum PlayStatus
    {
        NotStarted,
        InProgress,
        Completed,
        Abandoned
    }
}
