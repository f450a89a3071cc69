/*
 * Declares storage for ShelfGame records, which are reached three ways: by a long surrogate id, by
 * IGDB id, and by name and platform name for custom entries.
 */
using AlbeRen.AlbeRenServices.Models;

namespace AlbeRen.AlbeRenServices
{
    public interface IShelfRepository
    {
        Task EnsureCreatedAsync();
        Task<List<ShelfGame>> GetAllAsync();
        Task<List<ShelfGame>> GetFilteredAsync(ShelfFilter filter);
        Task<ShelfGame?> GetByIdAsync(long igdbId);
        /// <summary>
        /// Returns a list rather than one game, because the duplicate key in ExistsAsync also
        /// covers platform, media type and edition, so one IGDB id can appear several times.
        /// </summary>
        Task<List<ShelfGame>> GetByIgdbIdAsync(long igdbId);
        Task<ShelfGame?> GetBySurrogateIdAsync(long id);
        /// <summary>
        /// The duplicate key is IGDB id, owned platform id, media type as its enum name string, and
        /// edition; omitted values default to Unknown and "Standard".
        /// </summary>
        Task<bool> ExistsAsync(long igdbId, long ownedPlatformId, string mediaType = nameof(MediaType.Unknown), string edition = "Standard");
        Task<bool> ExistsCustomAsync(string name, string ownedPlatformName,
            MediaType mediaType, string edition);
        /// <summary>
        /// Returns the matching game or null rather than a bool.
        /// </summary>
        Task<ShelfGame?> FindPossibleCrossTypeDuplicateAsync(string name, string ownedPlatformName,
            MediaType mediaType, string edition);
        Task AddAsync(ShelfGame game);
        Task<bool> RemoveAsync(long id);
        Task UpdateAsync(ShelfGame game);
        Task<List<string>> GetDistinctGenresAsync();
        Task<List<string>> GetDistinctPlatformsAsync();
        Task<List<string>> GetDistinctEditionsAsync();
    }
}
