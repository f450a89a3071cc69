namespace AlbeRen.AlbeRenServices.Theming
{
    /// <summary>
    /// Describes which layer of the three-tier backdrop resolution produced the active image.
    /// </summary>
    public enum PlatformBackdropSource
    {
        /// <summary>Layer 1 — user-assigned per-platform backdrop style override stored in the spine style database.</summary>
        SpineOverride,
        /// <summary>Layer 2 — user-sourced photograph from the local photo collection corpus.</summary>
        Photo,
        /// <summary>Layer 3 — project-packaged catalog resource embedded in the application binary.</summary>
        Catalog,
        /// <summary>System default theme — no platform-specific source was available or enabled.</summary>
        DefaultTheme
    }
}
