namespace AlbeRen.AlbeRenServices.Models
{
    /// <summary>
    /// Raw IGDB GameCategory value — used for secondary filtering of non-default game types.
    /// Default filter shows only <see cref="MainGame"/>. Use for UI filter panel population.
    /// </summary>
    public enum GameCategory
    {
        /// <summary>
        /// MainGame is 0 and the later values count up by one; Other is fixed at 99.
        /// </summary>
        MainGame,
        Dlc,
        PackAddon,
        Expansion,
        Bundle,
        StandaloneExpansion,
        Mod,
        Episode,
        Season,
        Remake,
        Remaster,
        ExpandedGame,
        Port,
        Fork,
        Update,
        /// <summary>
        /// Other sits apart at 99, away from the numbered values.
        /// </summary>
        Other = 99
    }
}
