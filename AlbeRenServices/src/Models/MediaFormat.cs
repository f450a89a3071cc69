namespace AlbeRen.AlbeRenServices.Models
{
    /// <summary>
    /// Identifies the physical media type of a game — defined once here
    /// so it flows consistently through domain model, DTO, export, and grid binding.
    /// </summary>
    public enum MediaFormat
    {
        /// <summary>
        /// Unknown is 0 and works as the default.
        /// </summary>
        Unknown,
        Cartridge,
        GameCard,
        CD,
        GdRom,
        DVD,
        GameCubeDisc,
        BluRay,
        UMD,
        SDCard,
        FloppyDisk,
        CassetteTape,
        Other
    }
}
