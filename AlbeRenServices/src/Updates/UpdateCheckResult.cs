namespace AlbeRen.AlbeRenServices.Updates;

/// <summary>
/// The outcome of an update check. Three disjoint states, held in one record so a caller can
/// never read a field that doesn't apply to its status.
/// </summary>
/// <param name="Status">Whether a newer version is published.</param>
/// <param name="LatestVersion">
/// The version the manifest advertises — populated for <see cref="UpdateCheckStatus.UpdateAvailable"/>
/// and, when supplied, for <see cref="UpdateCheckStatus.UpToDate"/>; null for a failed check.
/// </param>
/// <param name="Manifest">The parsed manifest — populated only when an update is available.</param>
/// <param name="DownloadPageUrl">
/// The reader-facing download page, deep-linked to <see cref="LatestVersion"/> — populated only
/// when an update is available. Used for the "Download in browser" action.
/// </param>
/// <param name="ErrorMessage">
/// A reader-safe message — populated only for <see cref="UpdateCheckStatus.Failed"/>.
/// </param>
public sealed record UpdateCheckResult(
    UpdateCheckStatus Status,
    string? LatestVersion = null,
    UpdateManifest? Manifest = null,
    string? DownloadPageUrl = null,
    string? ErrorMessage = null)
{
    /// <summary>The local build is current (or newer than what's published).</summary>
    public static UpdateCheckResult UpToDate(string? latestVersion = null) =>
        new(UpdateCheckStatus.UpToDate, latestVersion);

    /// <summary>A newer version is published; <paramref name="manifest"/> describes it.</summary>
    public static UpdateCheckResult Available(UpdateManifest manifest) => new(
        UpdateCheckStatus.UpdateAvailable,
        manifest.Version,
        manifest,
        UpdateUrls.DownloadPageUrlForVersion(manifest.Version));

    /// <summary>The server couldn't be reached or its answer couldn't be understood.</summary>
    public static UpdateCheckResult Failed(string message) => new(UpdateCheckStatus.Failed, ErrorMessage: message);
}
