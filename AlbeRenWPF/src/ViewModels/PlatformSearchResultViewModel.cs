using IGDB.Models;

namespace AlbeRen.AlbeRenWPF.ViewModels
{
    /// <summary>
    /// Wraps an IGDB platform into a clean container for the search UI.
    /// </summary>
    public class PlatformSearchResultViewModel : ViewModelBase
    {
        // IGDB stores a placeholder version called "Initial Version" when a
        // platform search result has no real version; it duplicates the
        // platform name, so it's treated the same as having no version.
        private const string InitialVersionPlaceholder = "Initial Version";

        public Platform IgdbPlatform { get; }
        public PlatformVersion? IgdbVersion { get; }

        /// <summary>
        /// The version id takes priority over the platform id, so the same Id can refer to either
        /// an IGDB version or an IGDB platform; 0 means neither has one.
        /// </summary>
        public long Id => IgdbVersion?.Id ?? IgdbPlatform.Id ?? 0;

        /// <summary>
        /// The name shown in search results - the IGDB version name when
        /// there is one, falling back to the platform name. IGDB stores a
        /// placeholder version called "Initial Version" when a platform has
        /// no real version; that placeholder duplicates the platform name, so
        /// it's treated the same as having no version at all.
        /// </summary>
        public string Name
        {
            get
            {
                var version = IgdbVersion?.Name;
                if (!string.IsNullOrWhiteSpace(version) && !version.Equals(InitialVersionPlaceholder, StringComparison.OrdinalIgnoreCase))
                    return version;
                // The fallback text is "(Unknown)", in brackets, unlike the "Unknown" used
                // elsewhere.
                return IgdbPlatform.Name ?? "(Unknown)";
            }
        }

        // Platform-level metadata (the version level carries almost none).
        public string? Abbreviation => IgdbPlatform.Abbreviation;
        public string? AlternativeName => IgdbPlatform.AlternativeName;
        public int? Generation => IgdbPlatform.Generation;

        public string Summary
        {
            get
            {
                if (IgdbVersion != null && !string.IsNullOrWhiteSpace(IgdbVersion.Summary))
                    return IgdbVersion.Summary;
                if (!string.IsNullOrWhiteSpace(IgdbPlatform.Summary))
                    return IgdbPlatform.Summary;
                // As a last resort the first non-blank summary among the platform's versions is
                // used, in the order IGDB returned them; the result is "" when there is none.
                return IgdbPlatform.Versions?.Values
                    ?.Select(v => v.Summary)
                    .FirstOrDefault(s => !string.IsNullOrWhiteSpace(s))
                    ?? "";
            }
        }

        public string? IgdbUrl => IgdbPlatform.Url;
        public string GenerationDisplay => Generation.HasValue ? $"Gen {Generation}" : "";

        /// <summary>
        /// The version's own variant/edition logo when IGDB has one for this
        /// specific version (e.g. the release-specific Switch logo) - falling
        /// back to the platform-level base logo.
        /// </summary>
        public string? LogoUrl
        {
            get
            {
                // Each step is null-checked, so a version with no logo or an unexpanded reference
                // falls back to the platform logo.
                var imageId = IgdbVersion?.PlatformLogo?.Value?.ImageId
                              ?? IgdbPlatform.PlatformLogo?.Value?.ImageId;
                return string.IsNullOrEmpty(imageId)
                    ? null
                    : $"https://images.igdb.com/igdb/image/upload/t_logo_med/{imageId}.png";
            }
        }

        public PlatformSearchResultViewModel(Platform platform, PlatformVersion? version = null)
        {
            IgdbPlatform = platform ?? throw new ArgumentNullException(nameof(platform));
            IgdbVersion = version;
        }
    }
}
