/*
 * Statistics page model: a fixed set of chart categories plus a Top Rated game list, filled from
 * IStatsService. LoadAsync queries each breakdown in turn, turns each list of counts into slices
 * with fractions and palette brushes through Populate, and ends with the Top Rated list, whose
 * covers load through CoverArtLoader without being awaited. Changing TopRatedCount reloads only
 * that list, and a reply for an outdated size is ignored. Categories are found by
 * StatCategoryKind, so their labels can change freely.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using AlbeRen.AlbeRenServices;
using AlbeRen.AlbeRenServices.Models;
using AlbeRen.AlbeRenWPF.Controls;
using AlbeRen.AlbeRenWPF.Services;

namespace AlbeRen.AlbeRenWPF.ViewModels;

/// <summary>
/// One selectable breakdown; ChartKind decides which of the Is... flags the view sees.
/// </summary>
public class StatCategoryViewModel : ViewModelBase
{
    // Which dimension this category charts — stable identity, unlike the user-facing Label.
    public StatCategoryKind Kind { get; }
    public string Label { get; }
    public ChartKind ChartKind { get; }
    public bool IsBarChart => ChartKind == ChartKind.Bar;
    public bool IsDonutChart => ChartKind == ChartKind.Donut;

    // Top Rated renders a list of games instead of a category chart.
    public bool IsTopRatedList => ChartKind == ChartKind.List;
    /// <summary>
    /// Every kind other than List counts as a category chart, Bar and Donut alike.
    /// </summary>
    public bool IsCategoryChart => !IsTopRatedList;

    // An ObservableCollection rather than List<T> so the chart can redraw when data arrives
    // via an async load on an already-visible page.
    public ObservableCollection<ChartSliceViewModel> Slices { get; } = new();

    private ICommand? _itemCommand;

    /// <summary>Command invoked when a chart slice or list item is clicked.</summary>
    public ICommand? ItemCommand
    {
        get => _itemCommand;
        set => SetField(ref _itemCommand, value);
    }

    /// <summary>
    /// Donut is the default; Bar and List are picked per category in StatisticsViewModel's
    /// constructor.
    /// </summary>
    public StatCategoryViewModel(StatCategoryKind kind, string label, ChartKind chartKind = ChartKind.Donut)
    {
        Kind = kind;
        Label = label;
        ChartKind = chartKind;
    }
}

public class StatisticsViewModel : ViewModelBase
{
    private readonly IStatsService _statsService;
    private readonly CoverArtLoader _coverLoader;
    private StatCategoryViewModel? _selectedCategory;
    private bool _isLoading;
    private bool _hasData;
    private int _totalGames;
    /// <summary>
    /// Starts at 10, the first of TopRatedCountOptions.
    /// </summary>
    private int _topRatedCount = 10;

    /// <summary>The Top Rated list's size.
    /// Changing it reloads only that list — never the whole page.</summary>
    public int TopRatedCount
    {
        get => _topRatedCount;
        set
        {
            if (SetField(ref _topRatedCount, value))
            {
                // Not awaited: the setter returns at once and the list refills when the query
                // finishes.
                _ = LoadTopRatedAsync();
            }
        }
    }

    public StatCategoryViewModel? SelectedCategory
    {
        get => _selectedCategory;
        set => SetField(ref _selectedCategory, value);
    }

    public bool IsLoading
    {
        get => _isLoading;
        set => SetField(ref _isLoading, value);
    }

    public bool HasData
    {
        get => _hasData;
        set => SetField(ref _hasData, value);
    }

    public int TotalGames
    {
        get => _totalGames;
        set => SetField(ref _totalGames, value);
    }

    public ObservableCollection<StatCategoryViewModel> Categories { get; } = new();

    // Top rated games, best first — unlike every category above, this is a list
    // of individual games rather than a chart of category counts.
    public ObservableCollection<ShelfGameViewModel> TopRatedGames { get; } = new();

    // The Top Rated widget's size choices.
    public IReadOnlyList<int> TopRatedCountOptions { get; } = new[] { 10, 25, 50 };

    public StatisticsViewModel(IStatsService statsService, CoverArtLoader coverLoader)
    {
        _statsService = statsService ?? throw new ArgumentNullException(nameof(statsService));
        _coverLoader = coverLoader ?? throw new ArgumentNullException(nameof(coverLoader));

        // Platform first — the initially selected breakdown.
        var platform = new StatCategoryViewModel(StatCategoryKind.Platform, "Platform");
        var mediaType = new StatCategoryViewModel(StatCategoryKind.MediaType, "Media Type");
        var mediaFormat = new StatCategoryViewModel(StatCategoryKind.MediaFormat, "Media Format");
        var completeness = new StatCategoryViewModel(StatCategoryKind.Completeness, "Completeness");
        var genre = new StatCategoryViewModel(StatCategoryKind.Genre, "Genre", ChartKind.Bar);
        var edition = new StatCategoryViewModel(StatCategoryKind.Edition, "Edition", ChartKind.Bar);
        var playStatus = new StatCategoryViewModel(StatCategoryKind.PlayStatus, "Play Status");
        var loanStatus = new StatCategoryViewModel(StatCategoryKind.LoanStatus, "Loan Status");
        var releaseDecade = new StatCategoryViewModel(StatCategoryKind.ReleaseDecade, "Release Decade", ChartKind.Bar);
        var topRated = new StatCategoryViewModel(StatCategoryKind.TopRated, "Top Rated",
            ChartKind.List);

        // The order of adding sets the order in which the categories are listed.
        Categories.Add(platform);
        Categories.Add(mediaType);
        Categories.Add(mediaFormat);
        Categories.Add(completeness);
        Categories.Add(genre);
        Categories.Add(edition);
        Categories.Add(playStatus);
        Categories.Add(loanStatus);
        Categories.Add(releaseDecade);
        Categories.Add(topRated);

        // Assigned to the field directly, so construction raises no PropertyChanged.
        _selectedCategory = platform;
    }

    /// <summary>Finds a category by its stable <see cref="StatCategoryKind"/> identity.</summary>
    public StatCategoryViewModel GetCategory(StatCategoryKind kind)
    {
        // Throws if no category has this kind; the constructor adds one category for each kind
        // that LoadAsync asks for.
        return Enumerable.First(Categories, c => c.Kind == kind);
    }

    public async Task LoadAsync()
    {
        IsLoading = true;
        try
        {
            // Queries run one after another; an exception from any of them skips the rest and
            // propagates after the finally below clears IsLoading.
            var platformCounts = await _statsService.GetPlatformCountsAsync();
            // The total comes from the platform counts alone, for example 12 and 8 give 20, and
            // HasData is true once it is above zero.
            TotalGames = Enumerable.Sum(platformCounts, c => c.Count);
            HasData = TotalGames > 0;
            Populate(GetCategory(StatCategoryKind.Platform).Slices, platformCounts);

            var mediaTypeCounts = await _statsService.GetMediaTypeCountsAsync();
            Populate(GetCategory(StatCategoryKind.MediaType).Slices, mediaTypeCounts);

            var mediaFormatCounts = await _statsService.GetMediaFormatCountsAsync();
            Populate(GetCategory(StatCategoryKind.MediaFormat).Slices, mediaFormatCounts);

            var completenessCounts = await _statsService.GetCompletenessCountsAsync();
            Populate(GetCategory(StatCategoryKind.Completeness).Slices, completenessCounts);

            var genreCounts = await _statsService.GetGenreCountsAsync();
            Populate(GetCategory(StatCategoryKind.Genre).Slices, genreCounts);

            var editionCounts = await _statsService.GetEditionCountsAsync();
            Populate(GetCategory(StatCategoryKind.Edition).Slices, editionCounts);

            var playStatusCounts = await _statsService.GetPlayStatusCountsAsync();
            Populate(GetCategory(StatCategoryKind.PlayStatus).Slices, playStatusCounts);

            var loanStatusCounts = await _statsService.GetLoanStatusCountsAsync();
            Populate(GetCategory(StatCategoryKind.LoanStatus).Slices, loanStatusCounts);

            var releaseDecadeCounts = await _statsService.GetReleaseDecadeCountsAsync();
            Populate(GetCategory(StatCategoryKind.ReleaseDecade).Slices, releaseDecadeCounts);

            // Awaited here, unlike the setter path, so IsLoading stays true until the list is
            // filled.
            await LoadTopRatedAsync();
        }
        finally
        {
            IsLoading = false;
        }
    }

    // Reloads only the Top Rated list.
    private async Task LoadTopRatedAsync()
    {
        // Read before awaiting so it can be compared afterwards: switching 10 to 25 to 50 quickly,
        // a 25 query finishing after the change to 50 returns early, and only the 50 query fills
        // the list.
        var count = TopRatedCount;
        var topRated = await _statsService.GetTopRatedGamesAsync(count);
        // A query for a size that has since changed is dropped; the newer one fills the list.
        if (count != TopRatedCount) return;

        // The list is replaced whole, not merged.
        TopRatedGames.Clear();
        foreach (var game in topRated)
        {
            var gameVm = new ShelfGameViewModel(game);
            TopRatedGames.Add(gameVm);
            // Each cover loads in the background; LoadCoverAsync sets the row's loading flag
            // before its first await, so the row shows as loading at once.
            _ = _coverLoader.LoadCoverAsync(gameVm);
        }
    }

    private static void Populate(ObservableCollection<ChartSliceViewModel> target,
        List<ChartCount> counts)
    {
        // Fractions are shares of this list's own total, so counts 3 and 1 give 0.75 and 0.25; an
        // empty or all-zero list gives 0 for each slice without dividing by zero.
        var total = Enumerable.Sum(counts, c => c.Count);
        target.Clear();
        for (var i = 0; i < counts.Count; i++)
        {
            var item = counts[i];
            var percent = total == 0 ? 0 : (double)item.Count / total;
            // The brush follows the slice's position, so the first slice of every chart gets the
            // same palette color.
            target.Add(new ChartSliceViewModel(
                item.Label,
                item.Count,
                percent,
                ChartPalette.BrushFor(i)));
        }
    }
}
