namespace AlbeRen.AlbeRenServices.Models
{
    /// <summary>
    /// Stores an edition name to badge styling mapping so edition pills can reflect special-edition branding.
    /// </summary>
    public class EditionBadgeStyle
    {
        /// <summary>
        /// Gets or sets the primary identifier for the edition badge style.
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// Gets or sets the edition name that this badge configuration maps to.
        /// </summary>
        public string EditionName { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the background color override applied to badges rendered for the configured edition.
        /// </summary>
        public string? BackgroundColorOverride { get; set; }

        /// <summary>
        /// Gets or sets the foreground color override used when rendering badge text for the configured edition.
        /// </summary>
        public string? ForegroundColorOverride { get; set; }

        /// <summary>
        /// Gets or sets the label text override clearly representing an alternate display label for the edition colors.
        /// </summary>
        public string? LabelOverride { get; set; }
    }
}
