/*
 * Declares persistence of PlatformSpineStyle records keyed by platform name: an initialization
 * step, listing all, fetching one, saving, and deleting with a boolean result.
 */
using AlbeRen.AlbeRenServices.Models;

namespace AlbeRen.AlbeRenServices
{
    public interface IPlatformSpineStyleRepository
    {
        Task EnsureCreatedAsync();
        Task<List<PlatformSpineStyle>> GetAllAsync();
        Task<PlatformSpineStyle?> GetByPlatformNameAsync(string platformName);
        Task SaveAsync(PlatformSpineStyle style);
        Task<bool> DeleteAsync(string platformName);
    }
}
