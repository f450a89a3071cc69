/*
 * Declares the service counterpart to the spine style repository, with the same name-keyed get,
 * save and delete plus initialization and a full load.
 */
using AlbeRen.AlbeRenServices.Models;

namespace AlbeRen.AlbeRenServices
{
    public interface IPlatformSpineStyleService
    {
        Task InitializeAsync();
        Task<List<PlatformSpineStyle>> LoadAllAsync();
        Task<PlatformSpineStyle?> GetByPlatformNameAsync(string platformName);
        Task SaveAsync(PlatformSpineStyle style);
        Task<bool> DeleteAsync(string platformName);
    }
}
