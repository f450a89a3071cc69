/*
 * Declares collection statistics, each as a list of ChartCount for one grouping such as platform,
 * media type, media format, completeness, genre, edition, play status, loan status or release
 * decade, plus a top-rated list.
 */
using AlbeRen.AlbeRenServices.Models;

namespace AlbeRen.AlbeRenServices
{
    public interface IStatsService
    {
        Task<List<ChartCount>> GetPlatformCountsAsync();
        Task<List<ChartCount>> GetMediaTypeCountsAsync();
        Task<List<ChartCount>> GetMediaFormatCountsAsync();
        Task<List<ChartCount>> GetCompletenessCountsAsync();
        Task<List<ChartCount>> GetGenreCountsAsync();
        Task<List<ChartCount>> GetEditionCountsAsync();
        Task<List<ChartCount>> GetPlayStatusCountsAsync();
        Task<List<ChartCount>> GetLoanStatusCountsAsync();
        Task<List<ChartCount>> GetReleaseDecadeCountsAsync();
        /// <summary>
        /// Unlike the other methods, returns whole ShelfGame entries instead of counts, sized by
        /// count.
        /// </summary>
        Task<List<ShelfGame>> GetTopRatedGamesAsync(int count);
    }
}
