/*
 * Declares the platform collection operations: an initialization step, adding an owned platform
 * built from an IGDB Platform, and loading, filtering, fetching, updating, removing and metadata
 * refreshing of OwnedPlatform records keyed by a long id.
 */
using IGDB.Models;
using AlbeRen.AlbeRenServices.Models;

namespace AlbeRen.AlbeRenServices
{
    public interface IPlatformManagementService
    {
        Task InitializeAsync();
        /// <summary>
        /// Only the IGDB platform is required; omitted details default to no version, Unknown
        /// condition, Owned status and the "Standard" edition.
        /// </summary>
        Task AddPlatformAsync(Platform igdbPlatform, PlatformVersion ?version = null,
            PlatformCondition condition = PlatformCondition.Unknown,
            DateTimeOffset? acquisitionDate = null,
            string? firmwareVersion = null,
            string? storageLocation = null,
            string? notes = null,
            PlatformOwnershipStatus ownershipStatus = PlatformOwnershipStatus.Owned,
            decimal? purchasePrice = null,
            string edition = "Standard");
        Task<List<OwnedPlatform>> LoadPlatformsAsync();
        Task<List<OwnedPlatform>> GetFilteredAsync(PlatformFilter filter);
        Task<OwnedPlatform?> GetByIdAsync(long id);
        Task<bool> RemovePlatformAsync(long id);
        Task UpdatePlatformAsync(OwnedPlatform platform);
        Task RefreshPlatformMetadataAsync(OwnedPlatform ownedPlatform, Platform igdbPlatform);
    }
}
