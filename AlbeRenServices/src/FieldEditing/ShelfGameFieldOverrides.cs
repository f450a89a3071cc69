/*
 * Sets, clears and reads user overrides on a ShelfGame, one field at a time. The field is chosen
 * by name through string switches that cover the names in FieldNames. Each effective getter
 * returns the override column when it holds non-blank text or a value, otherwise a display string
 * built by ShelfGameMapper from the synced JSON columns. TrySetOverride and TryRevertField change
 * only the override columns. SyncDenormalizedFields then copies the effective primary genre and
 * franchise into the single-pick Genre and Franchise columns, so it should run after an override
 * changes if those columns are meant to follow it.
 */
using AlbeRen.AlbeRenServices.Models;

namespace AlbeRen.AlbeRenServices.FieldEditing;

/// <summary>
/// User-override field editing. Each editable field has a <c>{Field}Override</c> column on
/// <see cref="ShelfGame"/>; the effective value the app shows is the override when it is set, otherwise the current
/// IGDB-synced value.
/// </summary>
public static class ShelfGameFieldOverrides
{
    /// <summary>The source field names that support user overrides.</summary>
    public static readonly IReadOnlyList<string> FieldNames =
    [
        "Genres", "Developer", "Publisher", "FirstReleaseDate",
        "Themes", "GameModes", "PlayerPerspectives", "Summary",
        "IgdbRating", "AggregatedRating",
        "Category", "ReleaseStatus",
        "Storyline", "Franchise", "Keywords", "AlternativeNames", "MultiplayerModes", "AgeRatings", "RelatedTitles",
        "Name"
    ];

    /// <summary>Clears the user-override column for <paramref name="fieldName"/>. Returns false for an unknown field.</summary>
    public static bool TryRevertField(ShelfGame model, string fieldName)
    {
        // A null model or name returns false here, whereas TrySetOverride throws
        // ArgumentNullException for the same input. Names are matched case-sensitively, so
        // "genres" falls to the default branch.
        if (model is null || fieldName is null) return false;
        switch (fieldName)
        {
            // Nulling the column is what makes the effective getters fall back to the synced value
            // and drops the name from GetOverriddenFieldNames; the typed columns (date, ratings,
            // enums) are cleared the same way.
            case "Genres": model.GenresOverride = null; break;
            case "Developer": model.DeveloperOverride = null; break;
            case "Publisher": model.PublisherOverride = null; break;
            case "FirstReleaseDate": model.FirstReleaseDateOverride = null; break;
            case "Themes": model.ThemesOverride = null; break;
            case "GameModes": model.GameModesOverride = null; break;
            case "PlayerPerspectives": model.PlayerPerspectivesOverride = null; break;
            case "Summary": model.SummaryOverride = null; break;
            case "IgdbRating": model.IgdbRatingOverride = null; break;
            case "AggregatedRating": model.AggregatedRatingOverride = null; break;
            case "Category": model.CategoryOverride = null; break;
            case "ReleaseStatus": model.ReleaseStatusOverride = null; break;
            case "Storyline": model.StorylineOverride = null; break;
            case "Franchise": model.FranchiseOverride = null; break;
            case "Keywords": model.KeywordsOverride = null; break;
            case "AlternativeNames": model.AlternativeNamesOverride = null; break;
            case "MultiplayerModes": model.MultiplayerModesOverride = null; break;
            case "AgeRatings": model.AgeRatingsOverride = null; break;
            case "RelatedTitles": model.RelatedTitlesOverride = null; break;
            case "Name": model.NameOverride = null; break;
            // An unknown name leaves every column untouched.
            default: return false;
        }
        // True only means a known field was cleared, even if it had no override to begin with.
        return true;
    }

    /// <summary>
    /// Sets the user override for <paramref name="fieldName"/>. List/text fields take the raw string as-is;
    /// typed fields (<c>FirstReleaseDate</c>, <c>IgdbRating</c>, <c>AggregatedRating</c>, <c>Category</c>,
    /// <c>ReleaseStatus</c>) are parsed and rejected if the value doesn't fit the type.
    /// </summary>
    public static bool TrySetOverride(ShelfGame model, string fieldName, string rawValue, out string? error)
    {
        // Nulls throw, but an empty rawValue passes and is handled per field below.
        ArgumentNullException.ThrowIfNull(model);
        ArgumentNullException.ThrowIfNull(fieldName);
        ArgumentNullException.ThrowIfNull(rawValue);

        // Matching is case-sensitive, like TryRevertField, so callers must pass names exactly as
        // listed in FieldNames.
        switch (fieldName)
        {
            // Text and list fields are stored verbatim with no trimming or format check. A blank
            // string is stored as "", but the effective getters and GetOverriddenFieldNames treat
            // it as unset, so it acts like a revert for display while the column is not null.
            case "Genres": model.GenresOverride = rawValue; break;
            case "Developer": model.DeveloperOverride = rawValue; break;
            case "Publisher": model.PublisherOverride = rawValue; break;
            case "Themes": model.ThemesOverride = rawValue; break;
            case "GameModes": model.GameModesOverride = rawValue; break;
            case "PlayerPerspectives": model.PlayerPerspectivesOverride = rawValue; break;
            case "Summary": model.SummaryOverride = rawValue; break;
            case "Storyline": model.StorylineOverride = rawValue; break;
            case "Franchise": model.FranchiseOverride = rawValue; break;
            case "Keywords": model.KeywordsOverride = rawValue; break;
            case "AlternativeNames": model.AlternativeNamesOverride = rawValue; break;
            case "MultiplayerModes": model.MultiplayerModesOverride = rawValue; break;
            case "AgeRatings": model.AgeRatingsOverride = rawValue; break;
            case "RelatedTitles": model.RelatedTitlesOverride = rawValue; break;
            case "Name": model.NameOverride = rawValue; break;

            // Each typed case assigns only after its parse succeeds, so a rejected value leaves
            // any earlier override in place and still sets error before returning.
            case "FirstReleaseDate":
                // DateTimeOffset.TryParse uses the current culture, so "03/04/2020" reads
                // differently by locale, and a value without an offset takes the local machine's
                // offset.
                if (!DateTimeOffset.TryParse(rawValue, out var date))
                {
                    error = $"'{rawValue}' is not a valid date for field 'FirstReleaseDate'.";
                    return false;
                }
                model.FirstReleaseDateOverride = date;
                break;

            case "IgdbRating":
                // Parsing uses the current culture, so "8.5" and "8,5" can succeed or fail
                // depending on the machine's decimal separator. No range check is applied to the
                // number.
                if (!double.TryParse(rawValue, out var igdb))
                {
                    error = $"'{rawValue}' is not a valid number for field 'IgdbRating'.";
                    return false;
                }
                model.IgdbRatingOverride = igdb;
                break;

            case "AggregatedRating":
                // Same culture-dependent parsing and lack of range check as IgdbRating.
                if (!double.TryParse(rawValue, out var agg))
                {
                    error = $"'{rawValue}' is not a valid number for field 'AggregatedRating'.";
                    return false;
                }
                model.AggregatedRatingOverride = agg;
                break;

            case "Category":
                // Matching ignores case, and Enum.TryParse also accepts numeric strings even when
                // no named member has that value.
                if (!Enum.TryParse<GameCategory>(rawValue, ignoreCase: true, out var cat))
                {
                    // The message lists every enum member name so the caller can show the valid
                    // choices.
                    error = $"'{rawValue}' is not a valid GameCategory (valid: {string.Join(", ", Enum.GetNames<GameCategory>())}).";
                    return false;
                }
                model.CategoryOverride = cat;
                break;

            case "ReleaseStatus":
                // Same case-insensitive, numeric-accepting parse as Category.
                if (!Enum.TryParse<GameReleaseStatus>(rawValue, ignoreCase: true, out var st))
                {
                    error = $"'{rawValue}' is not a valid GameReleaseStatus (valid: {string.Join(", ", Enum.GetNames<GameReleaseStatus>())}).";
                    return false;
                }
                model.ReleaseStatusOverride = st;
                break;

            default:
                // The message is built from FieldNames, so that list and the switch cases must
                // name the same fields for the hint to be accurate.
                error = $"'{fieldName}' is not an editable field. Valid fields: {string.Join(", ", FieldNames)}.";
                return false;
        }
        // The out parameter must be assigned on every successful path; null signals no error.
        error = null;
        return true;
    }

    /// <summary>Effective Name: NameOverride when set, else synced Name.</summary>
    public static string GetEffectiveName(ShelfGame model)
        => string.IsNullOrWhiteSpace(model.NameOverride) ? model.Name ?? "" : model.NameOverride;

    /// <summary>Effective Summary: SummaryOverride when set, else synced Summary.</summary>
    public static string GetEffectiveSummary(ShelfGame model)
        => string.IsNullOrWhiteSpace(model.SummaryOverride) ? model.Summary ?? "" : model.SummaryOverride;

    /// <summary>Effective Genres (" | "): GenresOverride when set, else synced GenresJson.</summary>
    public static string? GetEffectiveGenresDisplay(ShelfGame model)
        => string.IsNullOrWhiteSpace(model.GenresOverride)
            ? ShelfGameMapper.DeserializeNameListDisplay(model.GenresJson)
            : model.GenresOverride;

    /// <summary>Effective Themes (" | "): ThemesOverride when set, else synced ThemesJson.</summary>
    public static string? GetEffectiveThemesDisplay(ShelfGame model)
        => string.IsNullOrWhiteSpace(model.ThemesOverride)
            ? ShelfGameMapper.DeserializeNameListDisplay(model.ThemesJson)
            : model.ThemesOverride;

    /// <summary>Effective GameModes (" | "): GameModesOverride when set, else synced GameModesJson.</summary>
    public static string? GetEffectiveGameModesDisplay(ShelfGame model)
        => string.IsNullOrWhiteSpace(model.GameModesOverride)
            ? ShelfGameMapper.DeserializeNameListDisplay(model.GameModesJson)
            : model.GameModesOverride;

    /// <summary>Effective PlayerPerspectives (" | "): PlayerPerspectivesOverride when set, else synced JSON.</summary>
    public static string? GetEffectivePlayerPerspectivesDisplay(ShelfGame model)
        => string.IsNullOrWhiteSpace(model.PlayerPerspectivesOverride)
            ? ShelfGameMapper.DeserializeNameListDisplay(model.PlayerPerspectivesJson)
            : model.PlayerPerspectivesOverride;

    /// <summary>Effective Developer (", "): DeveloperOverride when set, else computed from synced InvolvedCompaniesJson.</summary>
    public static string? GetEffectiveDeveloperDisplay(ShelfGame model)
        => string.IsNullOrWhiteSpace(model.DeveloperOverride)
            ? ShelfGameMapper.DeserializeCompaniesDisplay(model.InvolvedCompaniesJson, developerFilter: true)
            : model.DeveloperOverride;

    /// <summary>Effective Publisher (", "): PublisherOverride when set, else computed from synced InvolvedCompaniesJson.</summary>
    public static string? GetEffectivePublisherDisplay(ShelfGame model)
        => string.IsNullOrWhiteSpace(model.PublisherOverride)
            ? ShelfGameMapper.DeserializeCompaniesDisplay(model.InvolvedCompaniesJson, developerFilter: false)
            : model.PublisherOverride;

    /// <summary>Effective Genre (the primary single pick) — first segment of GetEffectiveGenresDisplay.</summary>
    public static string? GetEffectivePrimaryGenre(ShelfGame model)
    {
        ArgumentNullException.ThrowIfNull(model);
        // This repeats the choice GetEffectiveGenresDisplay makes, an override when non-blank,
        // else the synced list formatted by the mapper.
        var genres = string.IsNullOrWhiteSpace(model.GenresOverride)
            ? ShelfGameMapper.DeserializeNameListDisplay(model.GenresJson)
            : model.GenresOverride;
        // StringSplitOptions.None keeps empty segments and FirstOrDefault skips blank ones. For
        // example, "Action | RPG" gives "Action", " | RPG" gives "RPG", and "   " gives null.
        return genres.Split(" | ", StringSplitOptions.None).FirstOrDefault(g => !string.IsNullOrWhiteSpace(g));
    }

    /// <summary>Effective Franchise (the primary single pick) — first segment of the effective FranchisesJson display.</summary>
    public static string? GetEffectivePrimaryFranchise(ShelfGame model)
    {
        ArgumentNullException.ThrowIfNull(model);
        // The override is compared against FranchisesJson here, not a single synced franchise
        // value.
        var franchises = string.IsNullOrWhiteSpace(model.FranchiseOverride)
            ? ShelfGameMapper.DeserializeNameListDisplay(model.FranchisesJson)
            : model.FranchiseOverride;
        // The split and pick follow the same rule as the primary genre; with no non-blank segment
        // the result is null.
        return franchises.Split(" | ", StringSplitOptions.None).FirstOrDefault(f => !string.IsNullOrWhiteSpace(f));
    }

    /// <summary>
    /// Keep the denormalized single-pick columns (ShelfGame.Genre / ShelfGame.Franchise) aligned with the current
    /// overrides: they follow the effective primary value and are left as-is only when there's no effective primary
    /// at all.
    /// </summary>
    public static void SyncDenormalizedFields(ShelfGame model)
    {
        ArgumentNullException.ThrowIfNull(model);
        // Genre is overwritten only when an effective primary exists. After a revert with no
        // synced genres, the column keeps its old value rather than being cleared.
        var genre = GetEffectivePrimaryGenre(model);
        if (!string.IsNullOrWhiteSpace(genre)) model.Genre = genre;

        // Franchise is handled independently, so one column can update while the other is left
        // as-is.
        var franchise = GetEffectivePrimaryFranchise(model);
        if (!string.IsNullOrWhiteSpace(franchise)) model.Franchise = franchise;
    }

    /// <summary>
    /// Source-field names the user has overridden on <paramref name="model"/> (non-null, non-whitespace / set).
    /// </summary>
    public static List<string> GetOverriddenFieldNames(ShelfGame model)
    {
        ArgumentNullException.ThrowIfNull(model);
        // The list is built fresh on each call and follows the same order as FieldNames.
        var list = new List<string>();
        // String overrides count only when non-blank, which matches the fallback test used by the
        // effective getters.
        if (!string.IsNullOrWhiteSpace(model.GenresOverride)) list.Add("Genres");
        if (!string.IsNullOrWhiteSpace(model.DeveloperOverride)) list.Add("Developer");
        if (!string.IsNullOrWhiteSpace(model.PublisherOverride)) list.Add("Publisher");
        // Typed overrides count whenever a value is present, including values such as a rating of
        // 0.
        if (model.FirstReleaseDateOverride.HasValue) list.Add("FirstReleaseDate");
        if (!string.IsNullOrWhiteSpace(model.ThemesOverride)) list.Add("Themes");
        if (!string.IsNullOrWhiteSpace(model.GameModesOverride)) list.Add("GameModes");
        if (!string.IsNullOrWhiteSpace(model.PlayerPerspectivesOverride)) list.Add("PlayerPerspectives");
        if (!string.IsNullOrWhiteSpace(model.SummaryOverride)) list.Add("Summary");
        if (model.IgdbRatingOverride.HasValue) list.Add("IgdbRating");
        if (model.AggregatedRatingOverride.HasValue) list.Add("AggregatedRating");
        if (model.CategoryOverride.HasValue) list.Add("Category");
        if (model.ReleaseStatusOverride.HasValue) list.Add("ReleaseStatus");
        if (!string.IsNullOrWhiteSpace(model.StorylineOverride)) list.Add("Storyline");
        if (!string.IsNullOrWhiteSpace(model.FranchiseOverride)) list.Add("Franchise");
        if (!string.IsNullOrWhiteSpace(model.KeywordsOverride)) list.Add("Keywords");
        if (!string.IsNullOrWhiteSpace(model.AlternativeNamesOverride)) list.Add("AlternativeNames");
        if (!string.IsNullOrWhiteSpace(model.MultiplayerModesOverride)) list.Add("MultiplayerModes");
        if (!string.IsNullOrWhiteSpace(model.AgeRatingsOverride)) list.Add("AgeRatings");
        if (!string.IsNullOrWhiteSpace(model.RelatedTitlesOverride)) list.Add("RelatedTitles");
        if (!string.IsNullOrWhiteSpace(model.NameOverride)) list.Add("Name");
        return list;
    }
}
