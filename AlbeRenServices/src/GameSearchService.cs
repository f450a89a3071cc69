using IGDB;
using IGDB.Models;

namespace AlbeRen.AlbeRenServices;

/// <summary>
/// Builds IGDB queries against the "games" endpoint, always requesting the field set that
/// ShelfGameMapper.FromIgdbGame reads.
/// </summary>
public class GameSearchService : IGameSearchService
{
    private readonly IGDBClient _client;

    /// <summary>
    /// The trailing semicolon is required: every query appends its next clause straight after this
    /// text.
    /// </summary>
    private const string GameFields =
        "fields name,url,summary,storyline,first_release_date,cover.image_id," +
        "genres.name,themes.name,game_modes.name,player_perspectives.name,platforms.name," +
        "release_dates.date,release_dates.human,release_dates.platform.name," +
        "involved_companies.company.name,involved_companies.developer,involved_companies.publisher," +
        "screenshots.image_id,videos.video_id,videos.name,artworks.image_id,websites.url," +
        "similar_games.name,rating,aggregated_rating,game_type.type,game_status.status," +
        "franchise.name,franchises.name,keywords.name,alternative_names.name,multiplayer_modes.*," +
        "age_ratings.organization.name,age_ratings.rating_category.rating," +
        "dlcs.name,expansions.name,bundles.name,remakes.name,remasters.name,ports.name," +
        "expanded_games.name,standalone_expansions.name,forks.name,external_games.name," +
        "parent_game.name,version_parent.name,version_title;";

    public GameSearchService(IGDBClient client)
    {
        _client = client;
    }

    public Task<Game[]> SearchGamesByTitleAsync(string title, int limit = 10, int offset = 0)
        => SearchAsync(title, null, limit, offset);

    public Task<Game[]> SearchGamesByTitleOnPlatformAsync(string title, long platformId, int limit = 10, int offset = 0)
        => SearchAsync(title, $"where platforms = ({platformId}); ", limit, offset);

    public async Task<Game?> SearchGameByIdAsync(long id)
    {
        // No limit is needed for an id match; an empty result array gives null.
        var results = await _client.QueryAsync<Game>(endpoint: "games", query: $"{GameFields} where id = {id};");
        return results.FirstOrDefault();
    }

    private async Task<Game[]> SearchAsync(string title, string? whereClause, int limit, int offset)
    {
        // Double quotes are stripped so the search text cannot end the quoted literal early.
        var safeTitle = title?.Replace("\"", string.Empty);
        // whereClause is null for a plain title search, and interpolating null adds nothing, so
        // limit directly follows the search clause.
        var query = $"{GameFields} search \"{safeTitle}\"; {whereClause}limit {limit}; offset {offset};";
        return await _client.QueryAsync<Game>(endpoint: "games", query: query);
    }
}
