/*
 * Wraps one IGDB Game search result for display, turning its optional nested fields into
 * ready-to-bind strings and lists. Every property except CoverImage is recomputed from the wrapped
 * game on each read, so nothing else is cached. Missing data falls back to placeholders such as
 * "(Unknown)", "?", "Unknown" or an empty string, and multi-valued fields are joined with " | ".
 * ScreenshotUrls and VideoLinks are built from ScreenshotImageIds and VideoEntries, so the
 * filtering in those carries through to them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Media.Imaging;
using AlbeRen.AlbeRenWPF.Views;
using IGDB.Models;

namespace AlbeRen.AlbeRenWPF.ViewModels
{
    public class SearchResultViewModel : ViewModelBase
    {
        public SearchResultViewModel(Game igdbGame)
        {
            // A null game is rejected here, so every property can dereference IgdbGame directly
            // and only its nested members need null checks.
            IgdbGame = igdbGame ?? throw new ArgumentNullException(nameof(igdbGame));
        }

        public Game IgdbGame { get; }

        /// <summary>
        /// A game without an Id reads as 0.
        /// </summary>
        public long Id => IgdbGame.Id ?? 0;
        public string Name => IgdbGame.Name ?? "(Unknown)";
        /// <summary>
        /// Takes only the first genre listed; AllGenres joins all of them.
        /// </summary>
        public string Genre => IgdbGame.Genres?.Values?.FirstOrDefault()?.Name ?? "";
        /// <summary>
        /// Keeps only the year, e.g. a first release date of 2004-11-09 reads "2004".
        /// </summary>
        public string ReleaseYear => IgdbGame.FirstReleaseDate.HasValue
            ? IgdbGame.FirstReleaseDate.Value.Year.ToString()
            : "?";
        public string ReleaseDateDisplay => IgdbGame.FirstReleaseDate.HasValue
            ? IgdbGame.FirstReleaseDate.Value.ToString("yyyy-MM-dd")
            : "Unknown";
        public string Platforms => string.Join(" | ", IgdbGame.Platforms?.Values?.Select(p => p.Name) ?? Enumerable.Empty<string>());
        public string Summary => IgdbGame.Summary ?? "";
        public string AllGenres => string.Join(" | ", IgdbGame.Genres?.Values?.Select(g => g.Name) ?? Enumerable.Empty<string>());
        public string Themes => string.Join(" | ", IgdbGame.Themes?.Values?.Select(t => t.Name) ?? Enumerable.Empty<string>());
        public string GameModes => string.Join(" | ", IgdbGame.GameModes?.Values?.Select(gm => gm.Name) ?? Enumerable.Empty<string>());
        public string PlayerPerspectives => string.Join(" | ", IgdbGame.PlayerPerspectives?.Values?.Select(pp => pp.Name) ?? Enumerable.Empty<string>());
        /// <summary>
        /// Comparing with true treats a null Developer flag as not a developer; with no match the
        /// result is an empty string.
        /// </summary>
        public string Developer => IgdbGame.InvolvedCompanies?.Values?
            .FirstOrDefault(ic => ic.Developer == true)?
            .Company?.Value?.Name ?? "";
        public string Publisher => IgdbGame.InvolvedCompanies?.Values?
            .FirstOrDefault(ic => ic.Publisher == true)?
            .Company?.Value?.Name ?? "";
        /// <summary>
        /// Null or empty image ids are dropped, and an absent Screenshots collection gives an empty
        /// list rather than null.
        /// </summary>
        public List<string> ScreenshotImageIds => IgdbGame.Screenshots?.Values?
            .Select(s => s.ImageId)
            .Where(id => !string.IsNullOrEmpty(id))
            .ToList() ?? new List<string>();

        /// <summary>
        /// At most the first four screenshot ids become medium-size image links on the IGDB image
        /// host.
        /// </summary>
        public List<string> ScreenshotUrls => ScreenshotImageIds
            .Take(4)
            .Select(id => $"https://images.igdb.com/igdb/image/upload/t_screenshot_med/{id}.jpg")
            .ToList();

        /// <summary>
        /// Videos without an id are skipped, and a missing name becomes "Video".
        /// </summary>
        public List<(string videoId, string name)> VideoEntries => IgdbGame.Videos?.Values?
            .Where(v => !string.IsNullOrEmpty(v.VideoId))
            .Select(v => (v.VideoId!, v.Name ?? "Video"))
            .ToList() ?? new List<(string, string)>();

        /// <summary>
        /// Each video id becomes a YouTube watch link, in the same order as VideoEntries.
        /// </summary>
        public List<string> VideoLinks => VideoEntries
            .Select(v => $"https://www.youtube.com/watch?v={v.videoId}")
            .ToList();
        public string SimilarGamesDisplay => string.Join(" | ", IgdbGame.SimilarGames?.Values?.Select(sg => sg.Name) ?? Enumerable.Empty<string>());

        // Per-platform release dates. Each entry: "Platform name: date" (date falls back
        // to the human-readable form, and finally "TBA", when IGDB has no exact date for
        // that platform).
        public List<string> ReleaseDateEntries
        {
            get
            {
                var releaseDates = IgdbGame.ReleaseDates?.Values;
                if (releaseDates == null)
                {
                    return new List<string>();
                }
                // An entry is kept if it has a platform name, an exact date or human-readable
                // text; one with none of these would only read "Unknown: TBA".
                return releaseDates
                    .Where(rd => rd.Platform?.Value?.Name != null || rd.Date.HasValue || rd.Human != null)
                    .Select(rd =>
                    {
                        string platformName = rd.Platform?.Value?.Name ?? "Unknown";
                        // An exact date is preferred in yyyy-MM-dd form, then the human-readable
                        // text, then "TBA".
                        string date = rd.Date?.ToString("yyyy-MM-dd") ?? rd.Human ?? "TBA";
                        return $"{platformName}: {date}";
                    })
                    .ToList();
            }
        }

        /// <summary>
        /// ReleaseDateEntries builds a new list on each read, so a non-empty result is built twice
        /// here.
        /// </summary>
        public string ReleaseDatesDisplay => ReleaseDateEntries.Count > 0
            ? string.Join(" | ", ReleaseDateEntries)
            : "";

        // Lazy-loaded cover so the list renders text immediately while art loads async.
        private BitmapImage? _coverImage;
        public BitmapImage? CoverImage
        {
            get => _coverImage;
            // SetField raises change notification so the view shows the cover once it has been
            // loaded.
            set => SetField(ref _coverImage, value);
        }

        /// <summary>
        /// Null when the game has no cover.
        /// </summary>
        public string? CoverImageId => IgdbGame.Cover?.Value?.ImageId;
    }
}
