namespace AlbeRen.AlbeRenServices.Updates;

/// <summary>
/// Endpoints for the self-hosted auto-update publish. The manifest is fetched client-side
/// from public R2 — no Worker, no signing layer; download integrity is verified by comparing the
/// downloaded file's SHA-256 to the manifest's per-artifact digest after the fact.
/// </summary>
public static class UpdateUrls
{
    /// <summary>Public R2 domain serving the manifest and installers.</summary>
    public const string R2PublicBaseUrl = "https://updates.example";

    /// <summary>
    /// The website that hosts the per-version download pages. A base, not the full URL — most
    /// callers want the version-deep-linked form from <see cref="DownloadPageUrlForVersion"/>;
    /// this is exposed for tests and the handful of static deep links (mail To:, etc.).
    /// </summary>
    public const string DownloadPageBaseUrl = "https://downloads.example";

    /// <summary>
    /// Manifest of the latest released version. The app fetches this on "Check for updates…"
    /// (per-launch background checks were dropped because R2 egress was ~$100/month).
    /// </summary>
    public const string LatestManifestUrl = R2PublicBaseUrl + "/releases/latest/manifest.json";

    /// <summary>
    /// The reader-facing download page deep-linked to <paramref name="version"/> (e.g.
    /// <c>https://downloads.example/#v1.32.5</c> — SPA fragment, so the site renders
    /// the release list already scrolled to and expanded on the matching version).
    /// </summary>
    public static string DownloadPageUrlForVersion(string version) =>
        DownloadPageBaseUrl + "/#v" + version;
}
