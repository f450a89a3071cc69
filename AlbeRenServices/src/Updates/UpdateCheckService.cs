using System.Net.Http;
using System.Text.Json;

namespace AlbeRen.AlbeRenServices.Updates;

/// <summary>
/// Fetches the published release manifest and decides whether it's newer than the running build.
/// Never throws for an expected failure — every reachability / shape
/// problem comes back as <see cref="UpdateCheckResult.Failed"/> so the caller can show a status
/// line without wrapping a try/catch of its own.
/// </summary>
public sealed class UpdateCheckService : IUpdateCheckService
{
    private readonly HttpClient _httpClient;
    private readonly string _manifestUrl;

    /// <summary>
    /// <paramref name="httpClient"/> is injectable and <paramref name="manifestUrl"/> overridable,
    /// so the comparison logic is unit-testable against a stub handler and a local JSON file.
    /// Both default to the real R2 endpoint and a long-lived client.
    /// </summary>
    public UpdateCheckService(HttpClient? httpClient = null, string? manifestUrl = null)
    {
        // Without an injected client, a 15-second timeout caps the request. When it elapses the
        // cancellation isn't the caller's token, so it reaches the general catch and becomes
        // Failed rather than a thrown cancellation.
        _httpClient = httpClient ?? new HttpClient { Timeout = TimeSpan.FromSeconds(15) };
        _manifestUrl = manifestUrl ?? UpdateUrls.LatestManifestUrl;
    }

    /// <inheritdoc />
    public async Task<UpdateCheckResult> CheckForUpdateAsync(string currentVersion, CancellationToken ct = default)
    {
        UpdateManifest? manifest;
        try
        {
            using var response = await _httpClient.GetAsync(_manifestUrl, ct);
            if (!response.IsSuccessStatusCode)
                return UpdateCheckResult.Failed($"Update server returned {(int)response.StatusCode}.");

            var json = await response.Content.ReadAsStringAsync(ct);
            // A JSON body of null gives a null manifest, and a missing version key leaves Version
            // empty; both are rejected just below. Malformed JSON throws and is reported by the
            // general catch.
            manifest = JsonSerializer.Deserialize<UpdateManifest>(json);
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            throw; // preserve caller cancellation semantics
        }
        catch (Exception ex)
        {
            return UpdateCheckResult.Failed("Couldn't reach the update server: " + ex.Message);
        }

        if (manifest is null || string.IsNullOrWhiteSpace(manifest.Version))
            return UpdateCheckResult.Failed("Update server returned an unreadable manifest.");

        var published = ParseVersion(manifest.Version);
        var local = ParseVersion(currentVersion);
        if (published is null)
            return UpdateCheckResult.Failed("Update server reported an unparseable version \"" + manifest.Version + "\".");

        // Equal versions count as current. An unparseable local version never does, so any
        // readable published version is offered.
        if (local is not null && local >= published)
            return UpdateCheckResult.UpToDate(manifest.Version);

        return UpdateCheckResult.Available(manifest);
    }

    /// <summary>
    /// Parses a AlbeRen version string into a comparable <see cref="Version"/>, padding short
    /// forms to three components so e.g. "1.3" → "1.3.0" and "1.3" &lt; "1.4" orders correctly.
    /// Strips any pre-release/build suffix ("1.3.1-beta+5" → "1.3.1"), keeps at most four
    /// components, and returns null when there are no numeric components at all. Pure; internal for tests.
    /// </summary>
    internal static Version? ParseVersion(string raw)
    {
        if (string.IsNullOrWhiteSpace(raw)) return null;
        var s = raw.Trim();

        // Cut a pre-release / build suffix ("1.3.1-beta.1+5 built abc") down to the numeric core.
        var cut = s.IndexOfAny(['+', '-', ' ']);
        if (cut >= 0) s = s[..cut];

        var parts = s.Split('.', StringSplitOptions.RemoveEmptyEntries);
        var numbers = new List<int>();
        foreach (var part in parts)
        {
            // Parsing stops at the first non-numeric component and keeps the prefix, so "1.3.x"
            // gives 1.3, which is padded to 1.3.0.
            if (!int.TryParse(part, out var value) || value < 0) break;
            numbers.Add(value);
        }
        if (numbers.Count == 0) return null;

        // System.Version requires major.minor; pad the short form so 1.3 ≤ 1.3.x orders below 1.4.
        while (numbers.Count < 3) numbers.Add(0);
        if (numbers.Count > 4) numbers = numbers.GetRange(0, 4);

        // A three-part result has no revision, and Version orders that below revision 0, so 1.3.0
        // compares older than 1.3.0.0.
        return numbers.Count == 3
            ? new Version(numbers[0], numbers[1], numbers[2])
            : new Version(numbers[0], numbers[1], numbers[2], numbers[3]);
    }
}
