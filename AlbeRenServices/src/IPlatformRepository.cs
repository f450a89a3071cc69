/*
 * Declares storage for OwnedPlatform records keyed by a long id, with lookups by IGDB platform id
 * as well as add, update, remove and filtered queries.
 */
using AlbeRen.AlbeRenServices.Models;

namespace AlbeRen.AlbeRenServices
{
    public interface IPlatformRepository
    {
        Task EnsureCreatedAsync();
        Task<List<OwnedPlatform>> GetAllAsync();
        Task<OwnedPlatform?> GetByIdAsync(long id);
        Task <OwnedPlatform?>GetByIgdbIdAsync(long igdbPlatformId);
        /// <summary>
        /// Two existence checks allow a duplicate test either by IGDB platform id or by IGDB
        /// version id.
        /// </summary>
        Task<bool> ExistsAsync(long igdbPlatformId);
        Task<bool> ExistsByVersionIdAsync(long igdbVersionId);
        Task AddAsync(OwnedPlatform platform);
        Task<bool> RemoveAsync(long id);
        Task UpdateAsync(OwnedPlatform platform);
        Task<List<OwnedPlatform>> GetFilteredAsync(PlatformFilter filter);
    }
}
