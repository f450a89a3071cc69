namespace AlbeRen.AlbeRenServices.Models
{
    /// <summary>
    /// Physical vs digital ownership — defined once here so it flows
    /// consistently through domain model, DTO, export, and grid binding.
    /// </summary>
    public enum MediaType
    {
        /// <summary>
        /// Unknown is 0 and works as the default.
        /// </summary>
        Unknown,
        Physical,
        Digital
    }
}
