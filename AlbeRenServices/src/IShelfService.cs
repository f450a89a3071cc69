/*
 * Declares the shelf operations: an initialization step, adding an IGDB Game with its owned
 * platform id and name plus media, edition, completeness and condition details, adding a
 * caller-built custom ShelfGame, and loading, filtering, updating, removing and listing distinct
 * genres, platforms and editions.
 */
using IGDB.Models;
using AlbeRen.AlbeRenServices.Models;

namespace AlbeRen.AlbeRenServices
{
    public interface IShelfService
    {
        Task InitializeAsync();
        Task AddGameToShelfAsync(Game game, long ownedPlatformId, string ownedPlatformName, MediaType mediaType = MediaType.Unknown, MediaFormat mediaFormat = MediaFormat.Unknown, string edition = "Standard", GameCompleteness completeness = GameCompleteness.Unknown, GameCondition condition = GameCondition.Unknown);
        /// <summary>
        /// Takes a ShelfGame instead of an IGDB Game and returns a ShelfGame; skipCrossTypeWarning
        /// defaults to false.
        /// </summary>
        Task<ShelfGame> AddCustomGameToShelfAsync(ShelfGame game, bool skipCrossTypeWarning = false);
        Task<List<ShelfGame>> LoadShelfAsync();
        Task<List<ShelfGame>> GetFilteredAsync(ShelfFilter filter);
        Task<ShelfGame?> GetByIdAsync(long id);
        Task<bool> RemoveGameFromShelfAsync(long id);
        Task UpdateGameAsync(ShelfGame game);
        Task<List<string>> GetDistinctGenresAsync();
        Task<List<string>> GetDistinctPlatformsAsync();
        Task<List<string>> GetDistinctEditionsAsync();
    }
}
