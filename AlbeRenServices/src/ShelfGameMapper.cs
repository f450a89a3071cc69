/*
 * Turns an IGDB game record, or a bare user-entered name, into a ShelfGame entry, and reads the
 * JSON text fields it stores back into display strings and lists. FromIgdbGame copies scalar
 * fields and flattens each related collection into a small JSON array, through SerializeList and a
 * few specialised serializers; an absent or empty collection is stored as null instead of "[]".
 * The Deserialize methods read those arrays through private item classes whose JSON keys must
 * match the keys written on the mapping side. On bad or missing JSON the readers return an empty
 * string or list instead of throwing. Most display strings join items with " | ", which
 * DeserializeEffectiveGenres splits apart again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlbeRen.AlbeRenServices.Models;
using IGDB;
using IGDB.Models;
using Newtonsoft.Json;

namespace AlbeRen.AlbeRenServices;

public static class ShelfGameMapper
{
    /// <summary>
    /// Keys are IGDB game type names matched without regard to case. A name not listed here falls
    /// to GameCategory.Other in MapGameCategory, so a new type name needs an entry here to get its
    /// own category.
    /// </summary>
    private static readonly Dictionary<string, GameCategory> GameCategoryLookup =
        new(StringComparer.OrdinalIgnoreCase)
        {
            ["Main Game"] = GameCategory.MainGame,
            ["DLC"] = GameCategory.Dlc,
            ["Pack / Addon"] = GameCategory.PackAddon,
            ["Expansion"] = GameCategory.Expansion,
            ["Bundle"] = GameCategory.Bundle,
            ["Standalone Expansion"] = GameCategory.StandaloneExpansion,
            ["Mod"] = GameCategory.Mod,
            ["Episode"] = GameCategory.Episode,
            ["Season"] = GameCategory.Season,
            ["Remake"] = GameCategory.Remake,
            ["Remaster"] = GameCategory.Remaster,
            ["Expanded Game"] = GameCategory.ExpandedGame,
            ["Port"] = GameCategory.Port,
            ["Fork"] = GameCategory.Fork,
            ["Update"] = GameCategory.Update
        };

    /// <summary>
    /// Release status names use the same case-insensitive matching; any status not in this table
    /// becomes GameReleaseStatus.Other.
    /// </summary>
    private static readonly Dictionary<string, GameReleaseStatus> GameReleaseStatusLookup =
        new(StringComparer.OrdinalIgnoreCase)
        {
            ["Alpha"] = GameReleaseStatus.Alpha,
            ["Beta"] = GameReleaseStatus.Beta,
            ["Early Access"] = GameReleaseStatus.EarlyAccess,
            ["Offline"] = GameReleaseStatus.Offline,
            ["Cancelled"] = GameReleaseStatus.Cancelled,
            ["Rumored"] = GameReleaseStatus.Rumored,
            ["Delisted"] = GameReleaseStatus.Delisted
        };

    /// <summary>
    /// ownedPlatformId chooses which release date becomes FirstReleaseDate. The optional physical
    /// details default to Unknown, and a blank edition falls back to "Standard".
    /// </summary>
    public static ShelfGame FromIgdbGame(
        Game game,
        long ownedPlatformId,
        string ownedPlatformName,
        MediaType mediaType = MediaType.Unknown,
        MediaFormat mediaFormat = MediaFormat.Unknown,
        string edition = "Standard",
        GameCompleteness completeness = GameCompleteness.Unknown,
        GameCondition condition = GameCondition.Unknown)
    {
        ArgumentNullException.ThrowIfNull(game);

        // The IGDB id becomes IgdbId, so a record without one is rejected here instead of being
        // stored without its key.
        if (!game.Id.HasValue)
            throw new ArgumentException("Game.Id must not be null.", nameof(game));

        // Each platform becomes an {id, name} pair. When Platforms or its Values is null, the list
        // is null and PlatformsJson stays null.
        var platformList = game.Platforms?.Values
            ?.Select(p => new { id = (long?)p.Id, name = p.Name })
            .ToList();

        // Follows the same rule as SerializeList: an empty platform list is stored as null, not as
        // "[]".
        string? platformsJson = platformList != null && platformList.Count > 0
            ? JsonConvert.SerializeObject(platformList)
            : null;

        // Built once and used for both FranchisesJson and Franchise, so the single Franchise value
        // is always the first entry of the stored list.
        var combinedFranchises = CombineFranchises(game.Franchise, game.Franchises);

        // Genre keeps only the first genre name. FirstReleaseDate takes the release date whose
        // platform id equals ownedPlatformId; it falls back to the game's overall first release
        // date when no entry matches or the match has no date. For example, owning platform 6 when
        // entries exist for 48 and 6 picks the platform-6 date. With no franchises, FirstOrDefault
        // yields a default tuple, so Franchise is null. New entries start as owned, not loaned and
        // not started, with DateAdded set to the current UTC time.
        var result = new ShelfGame
        {
            IgdbId = game.Id.Value,
            OwnedPlatformId = ownedPlatformId,
            OwnedPlatformName = ownedPlatformName,
            MediaType = mediaType,
            MediaFormat = mediaFormat,
            Completeness = completeness,
            Condition = condition,
            Edition = string.IsNullOrWhiteSpace(edition) ? "Standard" : edition,
            Name = game.Name,
            CoverImageId = game.Cover?.Value?.ImageId,
            Genre = game.Genres?.Values?.FirstOrDefault()?.Name,
            PlatformsJson = platformsJson,
            FirstReleaseDate = game.ReleaseDates?.Values
                ?.FirstOrDefault(rd => rd.Platform?.Value?.Id == ownedPlatformId)
                ?.Date
                ?? game.FirstReleaseDate,
            Summary = game.Summary,
            IgdbUrl = game.Url,
            DateAdded = DateTimeOffset.UtcNow,
            OwnershipStatus = OwnershipStatus.Owned,
            LoanStatus = LoanStatus.None,
            PlayStatus = PlayStatus.NotStarted,
            GenresJson = SerializeList(game.Genres?.Values?.Select(g => new { id = (long?)g.Id, name = g.Name })),
            ThemesJson = SerializeList(game.Themes?.Values?.Select(t => new { id = (long?)t.Id, name = t.Name })),
            GameModesJson = SerializeList(game.GameModes?.Values?.Select(gm => new { id = (long?)gm.Id, name = gm.Name })),
            PlayerPerspectivesJson = SerializeList(game.PlayerPerspectives?.Values?.Select(pp => new { id = (long?)pp.Id, name = pp.Name })),
            InvolvedCompaniesJson = SerializeList(game.InvolvedCompanies?.Values?.Select(ic => new
            {
                name = ic.Company?.Value?.Name,
                developer = ic.Developer,
                publisher = ic.Publisher
            })),
            ScreenshotsJson = SerializeList(game.Screenshots?.Values?.Select(s => new { imageId = s.ImageId })),
            VideosJson = SerializeList(game.Videos?.Values?.Select(v => new { videoId = v.VideoId, name = v.Name })),
            ArtworksJson = SerializeList(game.Artworks?.Values?.Select(a => new { imageId = a.ImageId })),
            WebsitesJson = SerializeList(game.Websites?.Values?.Select(w => new { url = w.Url })),
            SimilarGamesJson = SerializeList(game.SimilarGames?.Values?.Select(sg => new { id = (long?)sg.Id, name = sg.Name })),
            ReleaseDatesJson = SerializeList(game.ReleaseDates?.Values?.Select(rd => new
            {
                date = rd.Date,
                platformName = rd.Platform?.Value?.Name,
                human = rd.Human
            })),
            IgdbRating = game.Rating,
            AggregatedRating = game.AggregatedRating,
            Category = MapGameCategory(game.GameType?.Value?.Type),
            ReleaseStatus = MapGameReleaseStatus(game.GameStatus?.Value?.Status),
            Storyline = game.Storyline,
            FranchisesJson = SerializeList(combinedFranchises.Select(f => new { id = (long?)f.Id, name = f.Name })),
            Franchise = combinedFranchises.FirstOrDefault().Name,
            KeywordsJson = SerializeList(game.Keywords?.Values?.Select(k => new { id = (long?)k.Id, name = k.Name })),
            AlternativeNamesJson = SerializeList(game.AlternativeNames?.Values?.Select(a => new { id = (long?)a.Id, name = a.Name })),
            MultiplayerModesJson = SerializeMultiplayerModes(game.MultiplayerModes),
            AgeRatingsJson = SerializeAgeRatings(game.AgeRatings),
            RelatedTitlesJson = SerializeRelatedTitles(game)
        };

        // Runs on the fully populated entry just before it is returned, as FromCustom also does.
        result.NormalizePhysicalOnlyFields();
        return result;
    }

    /// <summary>
    /// Builds an entry for a game with no IGDB record. IgdbId and OwnedPlatformId are 0,
    /// IsCustomGame marks the entry, and no JSON detail field is filled, so every display reader
    /// returns an empty result for it.
    /// </summary>
    public static ShelfGame FromCustom(
        string name,
        string ownedPlatformName,
        MediaType mediaType = MediaType.Unknown,
        MediaFormat mediaFormat = MediaFormat.Unknown,
        string edition = "Standard",
        GameCompleteness completeness = GameCompleteness.Unknown,
        GameCondition condition = GameCondition.Unknown)
    {
        // The name is the only descriptive data a custom entry carries, so a blank name is
        // rejected.
        if (string.IsNullOrWhiteSpace(name))
            throw new ArgumentException("Name must not be blank.", nameof(name));

        var result = new ShelfGame
        {
            IgdbId = 0,
            IsCustomGame = true,
            OwnedPlatformId = 0,
            OwnedPlatformName = ownedPlatformName,
            MediaType = mediaType,
            MediaFormat = mediaFormat,
            Completeness = completeness,
            Condition = condition,
            Edition = string.IsNullOrWhiteSpace(edition) ? "Standard" : edition,
            Name = name,
            DateAdded = DateTimeOffset.UtcNow,
            OwnershipStatus = OwnershipStatus.Owned,
            LoanStatus = LoanStatus.None,
            PlayStatus = PlayStatus.NotStarted
        };

        result.NormalizePhysicalOnlyFields();
        return result;
    }

    /// <summary>
    /// Returns null for both a null and an empty source, so an unset collection and an empty one
    /// store the same way. The readers below treat null and empty text alike.
    /// </summary>
    private static string? SerializeList<T>(IEnumerable<T>? items)
    {
        if (items == null) return null;

        // ToList runs the projection once, so the count check and the serialization see the same
        // items.
        var list = items.ToList();
        if (list.Count == 0) return null;

        return JsonConvert.SerializeObject(list);
    }

    /// <summary>
    /// Null means the record carried no game type, so the category stays unset; a type string not
    /// in the table still maps to GameCategory.Other. Matching ignores case, so "dlc" and "DLC"
    /// both give GameCategory.Dlc.
    /// </summary>
    public static GameCategory? MapGameCategory(string? igdbGameTypeName)
    {
        if (igdbGameTypeName == null) return null;
        return GameCategoryLookup.TryGetValue(igdbGameTypeName, out var result) ? result : GameCategory.Other;
    }

    /// <summary>
    /// Same rule as MapGameCategory: null input gives null, an unlisted status gives
    /// GameReleaseStatus.Other, and matching ignores case.
    /// </summary>
    public static GameReleaseStatus? MapGameReleaseStatus(string? igdbGameStatusName)
    {
        if (igdbGameStatusName == null) return null;
        return GameReleaseStatusLookup.TryGetValue(igdbGameStatusName, out var result) ? result : GameReleaseStatus.Other;
    }

    /// <summary>
    /// Merges the single Franchise reference with the Franchises list. The single one goes first,
    /// and list entries whose id is already present are skipped. For example, franchise 5 plus the
    /// list [5, 7] gives [5, 7].
    /// </summary>
    private static List<(long? Id, string Name)> CombineFranchises(
        IdentityOrValue<Franchise>? franchise,
        IdentitiesOrValues<Franchise>? franchises)
    {
        var result = new List<(long?, string)>();
        if (franchise?.Value != null)
            result.Add((franchise.Value.Id, franchise.Value.Name));
        if (franchises?.Values != null)
        {
            foreach (var f in franchises.Values)
            {
                // Ids are compared as nullable values, and two null ids count as equal, so only
                // the first franchise without an id is kept.
                if (!result.Any(r => r.Item1 == f.Id))
                    result.Add((f.Id, f.Name));
            }
        }
        return result;
    }

    /// <summary>
    /// Copies each mode's flags and player counts under camelCase keys that MultiplayerModeItem
    /// reads back. A null mode list or null Values gives a null list, which SerializeList stores as
    /// null.
    /// </summary>
    private static string? SerializeMultiplayerModes(IdentitiesOrValues<MultiplayerMode>? modes)
    {
        var list = modes?.Values?.Select(m => new
        {
            campaignCoop = m.CampaignCoop,
            dropIn = m.DropIn,
            lanCoop = m.LanCoop,
            offlineCoop = m.OfflineCoop,
            offlineCoopMax = m.OfflineCoopMax,
            offlineMax = m.OfflineMax,
            onlineCoop = m.OnlineCoop,
            onlineCoopMax = m.OnlineCoopMax,
            onlineMax = m.OnlineMax,
            splitScreen = m.SplitScreen,
            splitScreenOnline = m.SplitScreenOnline
        }).ToList();
        return SerializeList(list);
    }

    /// <summary>
    /// Keeps only the organization name and rating text of each age rating. Either is null when its
    /// nested value is absent; DeserializeAgeRatingsDisplay copes with entries that lack one of
    /// them.
    /// </summary>
    private static string? SerializeAgeRatings(IdentitiesOrValues<AgeRating>? ageRatings)
    {
        var list = ageRatings?.Values?.Select(a => new
        {
            organization = a.Organization?.Value?.Name,
            rating = a.RatingCategory?.Value?.Rating
        }).ToList();
        return SerializeList(list);
    }

    /// <summary>
    /// Gathers every related game into one flat array tagged with a relation label, in a fixed
    /// order: the nine list relations, then external games, parent, version parent and version
    /// title. DeserializeRelatedTitlesDisplay shows them in this same order.
    /// </summary>
    private static string? SerializeRelatedTitles(Game game)
    {
        var items = new List<object>();

        // Local helper that appends to the enclosing items list; a null list or null Values adds
        // nothing.
        void Add(IdentitiesOrValues<Game>? games, string relation)
        {
            if (games?.Values == null) return;
            foreach (var g in games.Values)
                items.Add(new { id = (long?)g.Id, name = g.Name, relation });
        }

        Add(game.Dlcs, "DLC");
        Add(game.Expansions, "Expansion");
        Add(game.Bundles, "Bundle");
        Add(game.Remakes, "Remake");
        Add(game.Remasters, "Remaster");
        Add(game.Ports, "Port");
        Add(game.ExpandedGames, "Expanded Game");
        Add(game.StandaloneExpansions, "Standalone Expansion");
        Add(game.Forks, "Fork");

        if (game.ExternalGames?.Values != null)
        {
            foreach (var eg in game.ExternalGames.Values)
                items.Add(new { id = (long?)eg.Id, name = eg.Name, relation = "External Game" });
        }

        if (game.ParentGame?.Value != null)
            items.Add(new { id = (long?)game.ParentGame.Value.Id, name = game.ParentGame.Value.Name, relation = "Parent Game" });

        if (game.VersionParent?.Value != null)
            items.Add(new { id = (long?)game.VersionParent.Value.Id, name = game.VersionParent.Value.Name, relation = "Version Parent" });

        // The version title is plain text rather than a game, so its entry gets a null id.
        if (!string.IsNullOrWhiteSpace(game.VersionTitle))
            items.Add(new { id = (long?)null, name = game.VersionTitle, relation = "Version Title" });

        // Returns null when no relation of any kind is present, matching the empty rule in
        // SerializeList.
        return items.Count > 0 ? JsonConvert.SerializeObject(items) : null;
    }

    // ── Display-string helpers ───────────────────────────────────────────────

    private class PlatformDisplayItem
    {
        /// <summary>
        /// These private classes mirror the anonymous objects written by FromIgdbGame. Each
        /// JsonProperty name must equal the key written there, or that field reads back as null.
        /// </summary>
        [JsonProperty("id")] public long? Id { get; set; }
        [JsonProperty("name")] public string? Name { get; set; }
    }

    private class NamedItem
    {
        [JsonProperty("id")] public long? Id { get; set; }
        [JsonProperty("name")] public string? Name { get; set; }
    }

    private class CompanyItem
    {
        [JsonProperty("name")] public string? Name { get; set; }
        /// <summary>
        /// Nullable so that an absent flag reads as null, which DeserializeCompaniesDisplay counts
        /// as neither developer nor publisher.
        /// </summary>
        [JsonProperty("developer")] public bool? Developer { get; set; }
        [JsonProperty("publisher")] public bool? Publisher { get; set; }
    }

    private class ScreenshotItem
    {
        [JsonProperty("imageId")] public string? ImageId { get; set; }
    }

    private class VideoItem
    {
        [JsonProperty("videoId")] public string? VideoId { get; set; }
        [JsonProperty("name")] public string? Name { get; set; }
    }

    private class WebsiteItem
    {
        [JsonProperty("url")] public string? Url { get; set; }
    }

    private class ReleaseDateItem
    {
        [JsonProperty("date")] public DateTimeOffset? Date { get; set; }
        [JsonProperty("platformName")] public string? PlatformName { get; set; }
        [JsonProperty("human")] public string? Human { get; set; }
    }

    private class MultiplayerModeItem
    {
        [JsonProperty("campaignCoop")] public bool? CampaignCoop { get; set; }
        [JsonProperty("dropIn")] public bool? DropIn { get; set; }
        [JsonProperty("lanCoop")] public bool? LanCoop { get; set; }
        [JsonProperty("offlineCoop")] public bool? OfflineCoop { get; set; }
        [JsonProperty("offlineCoopMax")] public int? OfflineCoopMax { get; set; }
        [JsonProperty("offlineMax")] public int? OfflineMax { get; set; }
        [JsonProperty("onlineCoop")] public bool? OnlineCoop { get; set; }
        [JsonProperty("onlineCoopMax")] public int? OnlineCoopMax { get; set; }
        [JsonProperty("onlineMax")] public int? OnlineMax { get; set; }
        [JsonProperty("splitScreen")] public bool? SplitScreen { get; set; }
        [JsonProperty("splitScreenOnline")] public bool? SplitScreenOnline { get; set; }
    }

    private class AgeRatingItem
    {
        [JsonProperty("organization")] public string? Organization { get; set; }
        [JsonProperty("rating")] public string? Rating { get; set; }
    }

    private class RelatedTitleItem
    {
        [JsonProperty("id")] public long? Id { get; set; }
        [JsonProperty("name")] public string? Name { get; set; }
        [JsonProperty("relation")] public string? Relation { get; set; }
    }

    // ── Typed deserializers ───────────────────────────────────────────────────

    public class PlatformEntry
    {
        /// <summary>
        /// Non-nullable form returned by DeserializePlatformEntries, after entries missing an id or
        /// a name have been dropped.
        /// </summary>
        public long Id { get; set; }
        public string Name { get; set; } = "";
    }

    /// <summary>
    /// Returns id and name pairs for the stored platforms. Empty text, a JSON null literal and
    /// malformed JSON each yield a new empty list.
    /// </summary>
    public static List<PlatformEntry> DeserializePlatformEntries(string? platformsJson)
    {
        if (string.IsNullOrEmpty(platformsJson)) return new List<PlatformEntry>();
        try
        {
            var platforms = JsonConvert.DeserializeObject<List<PlatformDisplayItem>>(platformsJson);
            if (platforms == null) return new List<PlatformEntry>();
            return platforms
                .Where(p => p.Id.HasValue && !string.IsNullOrEmpty(p.Name))
                .Select(p => new PlatformEntry { Id = p.Id!.Value, Name = p.Name! })
                .ToList();
        }
        catch { return new List<PlatformEntry>(); }
    }

    /// <summary>
    /// Joins platform names with " | " and skips nameless entries, so platforms named PC and Switch
    /// give "PC | Switch". Any parse error gives "".
    /// </summary>
    public static string DeserializePlatformsDisplay(string? platformsJson)
    {
        if (string.IsNullOrEmpty(platformsJson)) return "";
        try
        {
            var platforms = JsonConvert.DeserializeObject<List<PlatformDisplayItem>>(platformsJson);
            if (platforms == null || platforms.Count == 0) return "";
            return string.Join(" | ", platforms.Select(p => p.Name).Where(n => !string.IsNullOrEmpty(n)));
        }
        catch { return ""; }
    }

    /// <summary>
    /// Reads any array of {id, name} objects. That covers the genre, theme, game mode, perspective,
    /// franchise, keyword, alternative name and similar game arrays written by FromIgdbGame.
    /// </summary>
    public static string DeserializeNameListDisplay(string? json)
    {
        if (string.IsNullOrEmpty(json)) return "";
        try
        {
            var items = JsonConvert.DeserializeObject<List<NamedItem>>(json);
            if (items == null || items.Count == 0) return "";
            return string.Join(" | ", items.Select(i => i.Name).Where(n => !string.IsNullOrEmpty(n)));
        }
        catch { return ""; }
    }

    /// <summary>
    /// A non-blank genresOverride wins over the IGDB genres. Either source is treated as a " |
    /// "-joined string and split back into trimmed names. For example, the override "RPG |  Action"
    /// splits into "RPG" and " Action", which trim to "RPG" and "Action".
    /// </summary>
    public static List<string> DeserializeEffectiveGenres(string? genresOverride, string? genresJson)
    {
        var source = !string.IsNullOrWhiteSpace(genresOverride)
            ? genresOverride
            : DeserializeNameListDisplay(genresJson);
        if (string.IsNullOrWhiteSpace(source))
            return new List<string>();
        // Splits only on the exact " | " separator, so a bare "|" without spaces does not split,
        // and a genre name that itself contains " | " comes back as two names.
        return source
            .Split(" | ", StringSplitOptions.None)
            .Select(g => g.Trim())
            .Where(g => g.Length > 0)
            .ToList();
    }

    /// <summary>
    /// With developerFilter true this lists companies flagged as developer; with false, those
    /// flagged as publisher. A company with both flags appears in both lists, and entries without a
    /// company name are dropped.
    /// </summary>
    public static string DeserializeCompaniesDisplay(string? json, bool developerFilter)
    {
        if (string.IsNullOrEmpty(json)) return "";
        try
        {
            var items = JsonConvert.DeserializeObject<List<CompanyItem>>(json);
            if (items == null || items.Count == 0) return "";
            var filtered = (developerFilter
                ? items.Where(c => c.Developer == true)
                : items.Where(c => c.Publisher == true))
                .Select(c => c.Name)
                .Where(n => !string.IsNullOrEmpty(n))
                .ToList();
            return filtered.Count > 0 ? string.Join(" | ", filtered) : "";
        }
        catch { return ""; }
    }

    /// <summary>
    /// Returns image ids in stored order and drops empty ones. The ?? covers a JSON null literal.
    /// </summary>
    public static List<string> DeserializeScreenshots(string? json)
    {
        if (string.IsNullOrEmpty(json)) return new List<string>();
        try
        {
            var items = JsonConvert.DeserializeObject<List<ScreenshotItem>>(json);
            return items?.Select(s => s.ImageId).Where(id => !string.IsNullOrEmpty(id)).ToList() ?? new List<string>();
        }
        catch { return new List<string>(); }
    }

    /// <summary>
    /// Entries without a video id are dropped, and a missing name becomes "Video", so every
    /// returned pair has text to show.
    /// </summary>
    public static List<(string VideoId, string Name)> DeserializeVideos(string? json)
    {
        if (string.IsNullOrEmpty(json)) return new List<(string, string)>();
        try
        {
            var items = JsonConvert.DeserializeObject<List<VideoItem>>(json);
            return items?.Where(v => !string.IsNullOrEmpty(v.VideoId))
                .Select(v => (v.VideoId!, v.Name ?? "Video"))
                .ToList() ?? new List<(string, string)>();
        }
        catch { return new List<(string, string)>(); }
    }

    /// <summary>
    /// Returns the stored URLs in order, skipping empty ones.
    /// </summary>
    public static List<string> DeserializeWebsites(string? json)
    {
        if (string.IsNullOrEmpty(json)) return new List<string>();
        try
        {
            var items = JsonConvert.DeserializeObject<List<WebsiteItem>>(json);
            return items?.Select(w => w.Url).Where(u => !string.IsNullOrEmpty(u)).ToList() ?? new List<string>();
        }
        catch { return new List<string>(); }
    }

    /// <summary>
    /// Keeps only similar games that have both an id and a name, since the returned tuple's Id is
    /// not nullable.
    /// </summary>
    public static List<(long Id, string Name)> DeserializeSimilarGames(string? json)
    {
        if (string.IsNullOrEmpty(json)) return new List<(long, string)>();
        try
        {
            var items = JsonConvert.DeserializeObject<List<NamedItem>>(json);
            return items?.Where(g => g.Id.HasValue && !string.IsNullOrEmpty(g.Name))
                .Select(g => (g.Id!.Value, g.Name!))
                .ToList() ?? new List<(long, string)>();
        }
        catch { return new List<(long, string)>(); }
    }

    /// <summary>
    /// Produces one "Platform: when" line per release date. A date prints as yyyy-MM-dd; without a
    /// date, the human-readable text is used, then "TBA". A missing platform name prints as
    /// "Unknown", and entries with none of the three fields are skipped. For example, an entry with
    /// only platformName "PC" gives "PC: TBA".
    /// </summary>
    public static List<string> DeserializeReleaseDateEntries(string? json)
    {
        if (string.IsNullOrEmpty(json)) return new List<string>();
        try
        {
            var items = JsonConvert.DeserializeObject<List<ReleaseDateItem>>(json);
            if (items == null || items.Count == 0) return new List<string>();
            return items
                .Where(rd => !string.IsNullOrEmpty(rd.PlatformName) || rd.Date.HasValue || !string.IsNullOrEmpty(rd.Human))
                .Select(rd => $"{rd.PlatformName ?? "Unknown"}: {rd.Date?.ToString("yyyy-MM-dd") ?? rd.Human ?? "TBA"}")
                .ToList();
        }
        catch { return new List<string>(); }
    }

    /// <summary>
    /// Shares the parsing and skipping rules of DeserializeReleaseDateEntries and only joins its
    /// lines with " | ".
    /// </summary>
    public static string DeserializeReleaseDatesDisplay(string? json)
    {
        var entries = DeserializeReleaseDateEntries(json);
        return entries.Count > 0 ? string.Join(" | ", entries) : "";
    }

    /// <summary>
    /// Turns each mode's true flags into labels. Offline and online co-op carry a player count when
    /// one is stored, so OnlineCoop true with OnlineCoopMax 4 gives "Online Co-op (4)". Null or
    /// false flags add nothing.
    /// </summary>
    public static string DeserializeMultiplayerModesDisplay(string? json)
    {
        if (string.IsNullOrEmpty(json)) return "";
        try
        {
            var items = JsonConvert.DeserializeObject<List<MultiplayerModeItem>>(json);
            if (items == null || items.Count == 0) return "";
            var modes = new List<string>();
            foreach (var m in items)
            {
                if (m.CampaignCoop == true) modes.Add("Campaign Co-op");
                if (m.DropIn == true) modes.Add("Drop-in Co-op");
                if (m.LanCoop == true) modes.Add("LAN Co-op");
                if (m.OfflineCoop == true)
                    modes.Add(m.OfflineCoopMax != null ? $"Offline Co-op ({m.OfflineCoopMax})" : "Offline Co-op");
                if (m.OnlineCoop == true)
                    modes.Add(m.OnlineCoopMax != null ? $"Online Co-op ({m.OnlineCoopMax})" : "Online Co-op");
                if (m.SplitScreen == true) modes.Add("Split-screen");
                if (m.SplitScreenOnline == true) modes.Add("Online Split-screen");
            }
            // Distinct removes repeats across modes, so two modes that both have split-screen show
            // it once. Co-op labels with different counts, such as "(2)" and "(4)", stay separate.
            var unique = modes.Distinct().ToList();
            return unique.Count > 0 ? string.Join(" | ", unique) : "";
        }
        catch { return ""; }
    }

    /// <summary>
    /// Shows "Organization: Rating" when both values are present, otherwise the one that is set.
    /// Entries with neither are dropped.
    /// </summary>
    public static string DeserializeAgeRatingsDisplay(string? json)
    {
        if (string.IsNullOrEmpty(json)) return "";
        try
        {
            var items = JsonConvert.DeserializeObject<List<AgeRatingItem>>(json);
            if (items == null || items.Count == 0) return "";
            var entries = items
                .Where(a => !string.IsNullOrEmpty(a.Organization) || !string.IsNullOrEmpty(a.Rating))
                .Select(a => !string.IsNullOrEmpty(a.Organization) && !string.IsNullOrEmpty(a.Rating)
                    ? $"{a.Organization}: {a.Rating}"
                    : a.Organization ?? a.Rating)
                .ToList();
            return entries.Count > 0 ? string.Join(" | ", entries) : "";
        }
        catch { return ""; }
    }

    /// <summary>
    /// Each related title shows as "Name (relation)", or as the bare name when no relation is
    /// stored. Nameless entries are dropped.
    /// </summary>
    public static string DeserializeRelatedTitlesDisplay(string? json)
    {
        if (string.IsNullOrEmpty(json)) return "";
        try
        {
            var items = JsonConvert.DeserializeObject<List<RelatedTitleItem>>(json);
            if (items == null || items.Count == 0) return "";
            var entries = items
                .Where(i => !string.IsNullOrEmpty(i.Name))
                .Select(i => string.IsNullOrEmpty(i.Relation) ? i.Name! : $"{i.Name} ({i.Relation})")
                .ToList();
            return entries.Count > 0 ? string.Join(" | ", entries) : "";
        }
        catch { return ""; }
    }
}
