namespace AlbeRen.AlbeRenServices.Theming
{
    /// <summary>
    /// Describes which layer of the four-tier backdrop resolution produced the active colors.
    /// </summary>
    public enum PlatformBackdropSource
    {
        /// <summary>Layer 1 — user-assigned per-platform backdrop style override stored in the spine style database.</summary>
        SpineOverride,
        /// <summary>Layer 2 — a color sampled from the platform's own logo artwork.</summary>
        Photo,
        /// <summary>Layer 3 — the bundled theme palette entry for the platform.</summary>
        Catalog,
        /// <summary>System default theme — no platform-specific source was available or enabled.</summary>
        DefaultTheme
    }
}
