using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace AlbeRen.AlbeRenServices.Models;

/// <summary>
/// Represents a game that lives on the user's shelf.
/// Identifying data (title, cover, genre, platforms) is copied from
/// the IGDB game record so the shelf is self-contained.
/// Ownership data is manually entered by the user.
/// </summary>
public class ShelfGame
{
    // ── Identity ──────────────────────────────────────────────

    /// <summary>Auto-increment primary key.</summary>
    public long Id { get; set; }

    /// <summary>
    /// IGDB ID of the game this shelf entry tracks.
    /// </summary>
    public long IgdbId { get; set; }

    /// <summary>
    /// Database ID of the <see cref="OwnedPlatform"/> this copy is played on.
    /// 0 when no owned platform has been matched yet.
    /// </summary>
    public long OwnedPlatformId { get; set; }

    /// <summary>The owned platform name copied for display.</summary>
    public string? OwnedPlatformName { get; set; }

    // ── Physical ───────────────────────────────────────────

    public MediaType MediaType { get; set; } = MediaType.Unknown;

    /// <summary>
    /// Meaningful only for physical copies; NormalizePhysicalOnlyFields resets it to Unknown
    /// otherwise.
    /// </summary>
    public MediaFormat MediaFormat { get; set; } = MediaFormat.Unknown;

    public GameCompleteness Completeness { get; set; } = GameCompleteness.Unknown;

    public GameCondition Condition { get; set; } = GameCondition.Unknown;

    // ── IGDB metadata ─────────────────────────────────────────

    public string? Name { get; set; }
    /// <summary>
    /// Used unless UseCustomArtwork is set and CustomArtworkPath is present.
    /// </summary>
    public string? CoverImageId { get; set; }
    public string? Genre { get; set; }

    /// <summary>JSON-serialised <c>string[]</c> of platform names the game shipped on.</summary>
    public string? PlatformsJson { get; set; }

    /// <summary>
    /// Reads should go through EffectiveFirstReleaseDate so the user override wins.
    /// </summary>
    public DateTimeOffset? FirstReleaseDate { get; set; }
    public string? Summary { get; set; }
    public string? IgdbUrl { get; set; }
    /// <summary>
    /// JSON text copied from IGDB; Genre holds the single display value.
    /// </summary>
    public string? GenresJson { get; set; }
    public string? ThemesJson { get; set; }
    public string? GameModesJson { get; set; }
    public string? PlayerPerspectivesJson { get; set; }
    public string? InvolvedCompaniesJson { get; set; }
    public string? ScreenshotsJson { get; set; }
    public string? VideosJson { get; set; }
    public string? ArtworksJson { get; set; }
    public string? WebsitesJson { get; set; }
    public string? SimilarGamesJson { get; set; }
    public string? ReleaseDatesJson { get; set; }

    // ── More IGDB metadata ──────────────────────────────

    /// <summary>IGDB community rating (0–100), read-only copy from IGDB.</summary>
    public double? IgdbRating { get; set; }

    /// <summary>IGDB aggregated critic rating (0–100), read-only copy from IGDB.</summary>
    public double? AggregatedRating { get; set; }

    /// <summary>IGDB content category (MainGame, Expansion, Dlc, Port, …).</summary>
    public GameCategory? Category { get; set; }

    /// <summary>IGDB release status (Released, Upcoming, Alpha, Beta, …).</summary>
    public GameReleaseStatus? ReleaseStatus { get; set; }

    /// <summary>Collection narrative / story (whole saga). May be longer than <see cref="Summary"/>.</summary>
    public string? Storyline { get; set; }

    /// <summary>JSON-serialised IGDB franchise names.</summary>
    public string? FranchisesJson { get; set; }

    /// <summary>IGDB collection / franchise field (singular).</summary>
    public string? Franchise { get; set; }

    /// <summary>JSON-serialised <c>string[]</c> of IGDB keyword tags.</summary>
    public string? KeywordsJson { get; set; }

    /// <summary>JSON-serialised <c>string[]</c> of alternative titles (regional names).</summary>
    public string? AlternativeNamesJson { get; set; }

    /// <summary>JSON-serialised <c>string[]</c> of multiplayer summary strings derived from <see cref="GameModesJson"/>.</summary>
    public string? MultiplayerModesJson { get; set; }

    /// <summary>Plain-text age rating summaries (e.g. "Everyone (ESRB)", "PEGI 12").</summary>
    public string? AgeRatingsJson { get; set; }

    /// <summary>JSON-serialised <c>string[]</c> of related game display names (non-Expansion/Dlc/Port links).</summary>
    public string? RelatedTitlesJson { get; set; }

    /// <summary>When the user added this game to their shelf.</summary>
    public DateTimeOffset DateAdded { get; set; }

    /// <summary>True when the user manually entered the game instead of matching IGDB.</summary>
    public bool IsCustomGame { get; set; }

    // ── Basic ───────────────────────────────────────────────

    public OwnershipStatus OwnershipStatus { get; set; } = OwnershipStatus.Owned;

    /// <summary>
    /// Null means the acquisition date is unknown; filter date ranges skip such rows only if the
    /// query says so.
    /// </summary>
    public DateTimeOffset? DateAcquired { get; set; }

    /// <summary>What the user paid, in the deployment's currency. Null = unknown.</summary>
    public decimal? PurchasePrice { get; set; }

    // ── Loaned To / Borrowed From ───────────────────────────

    public LoanStatus LoanStatus { get; set; } = LoanStatus.None;

    /// <summary>Name of the friend the user lent the game to.</summary>
    public string? LoanedTo { get; set; }

    /// <summary>Name of the friend the user borrowed from.</summary>
    public string? BorrowedFrom { get; set; }

    /// <summary>
    /// Loan dates belong to LoanStatus; they are not cleared automatically when the status changes.
    /// </summary>
    public DateTimeOffset? DateLoaned { get; set; }
    public DateTimeOffset? ExpectedReturnDate { get; set; }
    public DateTimeOffset? ReturnedDate { get; set; }

    // ── Personal ────────────────────────────────────────────

    /// <summary>1–5 stars. Null = unrated.</summary>
    public int? UserRating { get; set; }

    /// <summary>
    /// Defaults to NotStarted, not Unknown, so a newly added game counts as unplayed.
    /// </summary>
    public PlayStatus PlayStatus { get; set; } = PlayStatus.NotStarted;

    public string? PersonalNotes { get; set; }

    // ── User overrides ──────────────────────────────────────

    /// <summary>User-uploaded cover image path, relative to the cover art cache dir.</summary>
    public string? CustomArtworkPath { get; set; }

    /// <summary>When true, display CustomArtworkPath instead of CoverImageId.</summary>
    public bool UseCustomArtwork { get; set; }

    /// <summary>Overridden genre; null = use IGDB value.</summary>
    public string? GenresOverride { get; set; }

    /// <summary>Overridden developer list; null = use IGDB value.</summary>
    public string? DeveloperOverride { get; set; }

    /// <summary>Overridden publisher list; null = use IGDB value.</summary>
    public string? PublisherOverride { get; set; }

    /// <summary>
    /// Takes precedence over FirstReleaseDate in EffectiveFirstReleaseDate, even when earlier or
    /// later.
    /// </summary>
    public DateTimeOffset? FirstReleaseDateOverride { get; set; }

    // ── Overrides for the further metadata fields ──────────────

    public string? ThemesOverride { get; set; }

    /// <summary>
    /// Override strings follow the rule above: null keeps the IGDB JSON value.
    /// </summary>
    public string? GameModesOverride { get; set; }

    /// <summary>
    /// Null means PlayerPerspectivesJson is shown.
    /// </summary>
    public string? PlayerPerspectivesOverride { get; set; }

    /// <summary>
    /// Null means Summary is shown.
    /// </summary>
    public string? SummaryOverride { get; set; }

    /// <summary>Overridden user-facing title.
    /// Null = use <see cref="Name"/>.</summary>
    public string? NameOverride { get; set; }

    // ── User Override Fields (Collection & Classification) ──────

    /// <summary>Display title: <see cref="NameOverride"/> when set,
    /// otherwise <see cref="Name"/>.</summary>
    [JsonIgnore]
    public string EffectiveName =>
        string.IsNullOrWhiteSpace(NameOverride) ? Name! : NameOverride!;

    /// <summary>IGDB release status override.</summary>
    public GameReleaseStatus? ReleaseStatusOverride { get; set; }

    /// <summary>Overridden story text.</summary>
    public string? StorylineOverride { get; set; }

    /// <summary>Overridden franchise name.</summary>
    public string? FranchiseOverride { get; set; }
    /// <summary>
    /// Null means the matching IGDB JSON field is used, as with the other overrides.
    /// </summary>
    public string? KeywordsOverride { get; set; }
    /// <summary>
    /// Null means AlternativeNamesJson is shown.
    /// </summary>
    public string? AlternativeNamesOverride { get; set; }
    /// <summary>
    /// Null means MultiplayerModesJson is shown.
    /// </summary>
    public string? MultiplayerModesOverride { get; set; }

    /// <summary>Overridden age ratings.</summary>
    public string? AgeRatingsOverride { get; set; }

    /// <summary>Overridden related game names.</summary>
    public string? RelatedTitlesOverride { get; set; }

    /// <summary>IGDB community rating override (0–100).</summary>
    public double? IgdbRatingOverride { get; set; }

    /// <summary>IGDB aggregated critic rating override.</summary>
    public double? AggregatedRatingOverride { get; set; }

    /// <summary>IGDB content category override.</summary>
    public GameCategory? CategoryOverride { get; set; }

    /// <summary>The date the game was first published.</summary>
    public DateTimeOffset? EffectiveFirstReleaseDate =>
        FirstReleaseDateOverride ?? FirstReleaseDate;

    /// <summary>
    /// Clears the physical-only fields (format, completeness, condition)
    /// when the copy is not physical.
    /// </summary>
    public void NormalizePhysicalOnlyFields()
    {
        // Physical copies keep their values; for Digital and Unknown the three fields are reset,
        // so calling twice has the same effect as once.
        if (MediaType == Models.MediaType.Physical) return;
        // Run this after MediaType changes so stale physical details don't stay on a digital copy
        // or match physical filters.
        MediaFormat = MediaFormat.Unknown;
        Completeness = GameCompleteness.Unknown;
        Condition = GameCondition.Unknown;
    }

    // ── Edition ─────────────────────────────────────────────

    public string Edition { get; set; } = "Standard";

    // ── Trivia & Cast ────────────────────────────────────────

    public List<GameTrivia> Trivia { get; set; } = new();
    /// <summary>
    /// Both lists start empty and are never null, so they serialise as [] when there is no data.
    /// </summary>
    public List<GameVoiceActor> VoiceActors { get; set; } = new();
}
