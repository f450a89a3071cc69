/*
 * Declares IGDB platform lookup: paged name search, ten from offset zero by default, or nullable
 * lookup by id.
 */
using IGDB.Models;

namespace AlbeRen.AlbeRenServices
{
    public interface IPlatformSearchService
    {
        Task<IGDB.Models.Platform[]> SearchPlatformsByNameAsync(
            string name, int limit = 10, int offset = 0);
        Task<IGDB.Models.Platform?> SearchPlatformByIdAsync(long id);
    }
}
