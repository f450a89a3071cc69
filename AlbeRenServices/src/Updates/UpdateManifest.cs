using System.Text.Json.Serialization;

namespace AlbeRen.AlbeRenServices.Updates;

/// <summary>
/// One downloadable installer for the manifest's version (each platform has its own
/// installer; the running build only ever surfaces the one matching the host OS).
/// </summary>
public sealed class UpdateArtifact
{
    /// <summary>File name, e.g. <c>AlbeRen-1.18.2.msi</c> / <c>AlbeRen-1.18.2.pkg</c>.</summary>
    [JsonPropertyName("filename")]
    public string Filename { get; set; } = "";

    /// <summary>Uppercase hex SHA-256 of the file, for the reader to verify after downloading.</summary>
    [JsonPropertyName("sha256")]
    public string Sha256 { get; set; } = "";

    /// <summary>File size in bytes.</summary>
    [JsonPropertyName("size_bytes")]
    public long SizeBytes { get; set; }
}

/// <summary>
/// The contract of the <c>manifest.json</c> the maintainer publishes to Cloudflare R2. The
/// running build fetches it to decide whether an update is available and what to show in the
/// prompt window. Field names are the snake_case keys the maintainer agreed to with the downloads
/// site, so deserialisation needs explicit <see cref="JsonPropertyNameAttribute"/> mappings.
/// Lives here (pure, dependency-free) so the comparison and JSON shape are unit-testable without
/// the UI project being able to reference WPF in tests.
/// </summary>
public sealed class UpdateManifest
{
    /// <summary>Semver-style version of the published release, e.g. <c>1.18.2</c>.</summary>
    [JsonPropertyName("version")]
    public string Version { get; set; } = "";

    /// <summary>The release's marketing title, e.g. <c>"New: Steam imports…"</c>.</summary>
    [JsonPropertyName("title")]
    public string Title { get; set; } = "";

    /// <summary>Release date as <c>YYYY-MM-DD</c>.</summary>
    [JsonPropertyName("date")]
    public string Date { get; set; } = "";

    /// <summary>Release notes body, markdown — rendered with Markdig in the update prompt window.</summary>
    [JsonPropertyName("notes_markdown")]
    public string NotesMarkdown { get; set; } = "";

    /// <summary>The Windows installer (<c>.msi</c>).</summary>
    [JsonPropertyName("msi")]
    public UpdateArtifact? Msi { get; set; }

    /// <summary>The macOS installer (<c>.pkg</c>).</summary>
    [JsonPropertyName("pkg")]
    public UpdateArtifact? Pkg { get; set; }
}
