/*
 * Builds chart data about the game shelf. Each public method reloads the whole shelf from the
 * injected shelf service, groups the games by one attribute and returns label/count pairs. Most
 * lists are sorted by count, highest first, with ties broken alphabetically by label. Decade
 * counts are instead sorted by year, with "Unknown" last. The top-rated query returns the games
 * themselves rather than counts.
 */
using AlbeRen.AlbeRenServices.Models;

namespace AlbeRen.AlbeRenServices
{
    public class StatsService : IStatsService
    {
        private readonly IShelfService _shelfService;

        public StatsService(IShelfService shelfService)
        {
            // Failing here surfaces a missing dependency at construction instead of at the first
            // chart request.
            _shelfService = shelfService ?? throw new ArgumentNullException(nameof(shelfService));
        }

        public async Task<List<ChartCount>> GetPlatformCountsAsync()
        {
            var shelf = await _shelfService.LoadShelfAsync();

            return shelf
                .GroupBy(g => string.IsNullOrWhiteSpace(g.OwnedPlatformName) ? "Unknown" : g.OwnedPlatformName)
                .Select(group => new ChartCount(group.Key, group.Count()))
                .OrderByDescending(c => c.Count)
                .ThenBy(c => c.Label)
                .ToList();
        }

        public async Task<List<ChartCount>> GetMediaTypeCountsAsync()
        {
            var shelf = await _shelfService.LoadShelfAsync();

            return shelf
                .GroupBy(g => g.MediaType)
                .Select(group => new ChartCount(group.Key.ToString(), group.Count()))
                .OrderByDescending(c => c.Count)
                .ThenBy(c => c.Label)
                .ToList();
        }

        public async Task<List<ChartCount>> GetMediaFormatCountsAsync()
        {
            var shelf = await _shelfService.LoadShelfAsync();

            return shelf
                .Where(g => g.MediaType == MediaType.Physical)
                .GroupBy(g => g.MediaFormat)
                .Select(group => new ChartCount(group.Key.ToString(), group.Count()))
                .OrderByDescending(c => c.Count)
                .ThenBy(c => c.Label)
                .ToList();
        }

        public async Task<List<ChartCount>> GetCompletenessCountsAsync()
        {
            var shelf = await _shelfService.LoadShelfAsync();

            return shelf
                .Where(g => g.MediaType == MediaType.Physical)
                .GroupBy(g => g.Completeness)
                .Select(group => new ChartCount(group.Key.ToString(), group.Count()))
                .OrderByDescending(c => c.Count)
                .ThenBy(c => c.Label)
                .ToList();
        }

        public async Task<List<ChartCount>> GetGenreCountsAsync()
        {
            var shelf = await _shelfService.LoadShelfAsync();

            return shelf
                .SelectMany(g =>
                {
                    var genres = ShelfGameMapper.DeserializeEffectiveGenres(g.GenresOverride, g.GenresJson);
                    // A game with no genres still counts once, under "Unknown".
                    return genres.Count > 0 ? genres : ["Unknown"];
                })
                .GroupBy(genre => genre)
                .Select(group => new ChartCount(group.Key, group.Count()))
                .OrderByDescending(c => c.Count)
                .ThenBy(c => c.Label)
                .ToList();
        }

        public async Task<List<ChartCount>> GetEditionCountsAsync()
        {
            var shelf = await _shelfService.LoadShelfAsync();

            return shelf
                .GroupBy(g => string.IsNullOrWhiteSpace(g.Edition) ? "Standard" : g.Edition!)
                .Select(group => new ChartCount(group.Key, group.Count()))
                .OrderByDescending(c => c.Count)
                .ThenBy(c => c.Label)
                .ToList();
        }

        public async Task<List<ChartCount>> GetPlayStatusCountsAsync()
        {
            var shelf = await _shelfService.LoadShelfAsync();

            return shelf
                .GroupBy(g => g.PlayStatus)
                .Select(group => new ChartCount(group.Key.ToString(), group.Count()))
                .OrderByDescending(c => c.Count)
                .ThenBy(c => c.Label)
                .ToList();
        }

        public async Task<List<ChartCount>> GetLoanStatusCountsAsync()
        {
            var shelf = await _shelfService.LoadShelfAsync();

            return shelf
                .GroupBy(g => g.LoanStatus)
                .Select(group => new ChartCount(group.Key.ToString(), group.Count()))
                .OrderByDescending(c => c.Count)
                .ThenBy(c => c.Label)
                .ToList();
        }

        public async Task<List<ChartCount>> GetReleaseDecadeCountsAsync()
        {
            var shelf = await _shelfService.LoadShelfAsync();

            return shelf
                .GroupBy(g => DecadeLabel(g.EffectiveFirstReleaseDate))
                .Select(group => new ChartCount(group.Key, group.Count()))
                .OrderBy(c => DecadeSortKey(c.Label))
                .ToList();
        }

        private static string DecadeLabel(DateTimeOffset? releaseDate)
        {
            if (!releaseDate.HasValue)
            {
                return "Unknown";
            }

            // Integer division drops the last digit: for 1997, 1997 / 10 = 199, and 199 * 10 =
            // 1990, which gives "1990s".
            var decadeStart = (releaseDate.Value.Year / 10) * 10;
            return $"{decadeStart}s";
        }

        private static int DecadeSortKey(string label)
        {
            if (label == "Unknown")
            {
                return int.MaxValue;
            }

            // Only labels built by DecadeLabel reach this point, such as "1990s", which becomes
            // 1990. Any other text would make int.Parse throw.
            return int.Parse(label.TrimEnd('s'));
        }

        public async Task<List<ShelfGame>> GetTopRatedGamesAsync(int count)
        {
            var shelf = await _shelfService.LoadShelfAsync();

            return shelf
                .Where(g => g.UserRating.HasValue)
                .OrderByDescending(g => g.UserRating)
                .ThenByDescending(g => g.DateAdded)
                .Take(count)
                .ToList();
        }
    }
}
