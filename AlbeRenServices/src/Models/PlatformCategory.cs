namespace AlbeRen.AlbeRenServices.Models
{
    /// <summary>
    /// Raw IGDB PlatformCategory value — used for secondary filtering of owned platform types.
    /// Default filter excludes <see cref="OperatingSystem"/>. Use for UI filter panel population.
    /// </summary>
    public enum PlatformCategory
    {
        /// <summary>
        /// Console is 0; Other is fixed at 99.
        /// </summary>
        Console,
        Arcade,
        Platform,
        OperatingSystem,
        PortableConsole,
        Computer,
        Other = 99
    }

}
