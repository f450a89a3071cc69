using System.Threading.Tasks;
using IGDB.Models;

namespace AlbeRen.AlbeRenServices;

/// <summary>
/// Queries IGDB for full game records.
/// </summary>
public interface IGameSearchService
{
    /// <summary>
    /// Searches games whose title matches, across all platforms.
    /// </summary>
    /// <param name="title">Search text.</param>
    /// <param name="limit">Page size.</param>
    /// <param name="offset">Skip this many results before returning.</param>
    Task<Game[]> SearchGamesByTitleAsync(string title, int limit = 10, int offset = 0);

    /// <summary>Like <see cref="SearchGamesByTitleAsync"/>, restricted to one IGDB platform.</summary>
    Task<Game[]> SearchGamesByTitleOnPlatformAsync(string title, long platformId, int limit = 10, int offset = 0);

    /// <summary>Fetches a single IGDB record by its IGDB game id.</summary>
    Task<Game?> SearchGameByIdAsync(long id);
}
