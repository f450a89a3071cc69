namespace AlbeRen.AlbeRenServices.Models
{
    /// <summary>
    /// Describes the completeness of a media item — defined once here so it flows
    /// consistently through domain model, DTO, export, and grid binding.
    /// </summary>
    public enum GameCompleteness
    {
        /// <summary>
        /// Unknown is 0, which makes it the default value for this enum.
        /// </summary>
        Unknown,
        FactorySealed,
        CompleteInBox,
        GameOnly,
        GameAndBox,
        GameAndBooklet,
        Other
    }
}
