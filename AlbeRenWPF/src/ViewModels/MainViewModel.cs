/*
 * Backs the main window of a WPF game-collection app. It holds the shelf of owned games, the
 * owned-platform list, IGDB search results and a statistics panel, and exposes them to XAML
 * through change-notifying properties and commands built in the constructor. Data flows from
 * IShelfService and the app's platform service into view-model collections, then through
 * RegroupGames into per-group rows whose collection views ApplySort orders. Setting any of the
 * four selections (shelf game, game search result, platform search result, owned platform) to a
 * non-null value clears the other three, and a pending inline edit is reverted from its snapshot
 * before its selection moves. Searches either go to IGDB, where each new search cancels the
 * previous one, or narrow the local shelf by name after a typing delay; that narrowing and the
 * panel filters are combined whenever the shelf is reloaded.
 */
using AlbeRen.AlbeRenServices;
using AlbeRen.AlbeRenServices.Models;
using AlbeRen.AlbeRenWPF.ViewModels;
using Microsoft.Extensions.Configuration;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Data;
using IGDBGame = IGDB.Models.Game;
using IGDBPlatform = IGDB.Models.Platform;
using IGDBPlatformVersion = IGDB.Models.PlatformVersion;

namespace AlbeRen.AlbeRenWPF.ViewModels;

public class MainViewModel : ViewModelBase
{
    private readonly IGameSearchService _gameSearchService;
    /// <summary>
    /// Optional. When null, platform searches report that the service is unavailable, and any typed
    /// platform filter on a game search ends in the "Platform not found" empty state.
    /// </summary>
    private readonly IPlatformSearchService? _platformSearchService;
    private readonly IShelfService _shelfService;
    private readonly IPlatformThemeService _platformThemeService;
    /// <summary>
    /// Optional, like the edition badge service below. Each one's override load returns early when
    /// it is null, and the shelf style manager opens only when both are set.
    /// </summary>
    private readonly IPlatformSpineStyleService? _platformSpineStyleService;
    private readonly IEditionBadgeStyleService? _editionBadgeStyleService;
    private readonly IHelpContentService _helpContentService;
    private readonly AlbeRen.AlbeRenServices.Updates.IUpdateCheckService _updateCheckService;
    /// <summary>
    /// Created from the artwork cache directory in the constructor and shared with the statistics
    /// view. All cover, logo and console-photo loading and all artwork imports go through it.
    /// </summary>
    private readonly AlbeRenWPF.Services.CoverArtLoader _coverLoader;
    /// <summary>
    /// Source of the newest IGDB search still running. A new search cancels it and replaces it, and
    /// a search's finally block clears it only while it still points at that search's own source.
    /// </summary>
    private CancellationTokenSource? _searchCancellationTokenSource;
    private MainViewMode _viewMode;
    /// <summary>
    /// Last of the game layouts that ViewMode was set to. Leaving the platform or statistics view,
    /// the statistics shortcuts and the persisted preference all use it.
    /// </summary>
    private MainViewMode _lastGameViewMode;
    /// <summary>
    /// Completed once by LoadInitialShelfAsync, whether the load succeeds or fails.
    /// RunContinuationsAsynchronously stops code that awaits InitialShelfLoadTask from running
    /// inline inside TrySetResult.
    /// </summary>
    private readonly TaskCompletionSource _initialShelfLoaded =
        new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
    /// <summary>
    /// Task.WhenAll over the cover loads started by the latest LoadShelfAsync. Only the initial
    /// load waits on it.
    /// </summary>
    private Task _lastCoverLoadTask = Task.CompletedTask;

    /// <summary>View model for the embedded Statistics view.</summary>
    public StatisticsViewModel Statistics { get; }

    /// <summary>
    /// Central view switch. A new value re-raises every derived visibility flag and then loads what
    /// the new view needs: the owned platform list for Platforms and the statistics for Statistics.
    /// Any other mode is recorded as the last game layout and written to the settings file. None of
    /// these loads is awaited, so the setter returns before they finish.
    /// </summary>
    public MainViewMode ViewMode
    {
        get => _viewMode;
        set
        {
            if (SetField(ref _viewMode, value))
            {
                OnPropertyChanged(nameof(IsPlatformViewMode));
                OnPropertyChanged(nameof(IsGameViewMode));
                OnPropertyChanged(nameof(IsShelfView));
                OnPropertyChanged(nameof(IsShelfViewVisible));
                OnPropertyChanged(nameof(IsGridViewVisible));
                OnPropertyChanged(nameof(IsListViewVisible));
                OnPropertyChanged(nameof(IsStatisticsViewVisible));
                OnPropertyChanged(nameof(ShelfPanelHeaderVisibility));
                OnPropertyChanged(nameof(AddButtonToolTip));
                OnPropertyChanged(nameof(RemoveButtonToolTip));
                // The detail-column flags depend on IsStatisticsViewVisible through
                // IsDetailColumnVisible, so a mode change must refresh them too.
                NotifyAllDetailVisibility();
                if (_viewMode == MainViewMode.Platforms)
                    LoadOwnedPlatformsAsync();
                else if (_viewMode == MainViewMode.Statistics)
                    Statistics.LoadAsync();
                else
                {
                    _lastGameViewMode = _viewMode;
                    // Not awaited. SaveViewPreferenceAsync swallows its own failures.
                    SaveViewPreferenceAsync();
                }
            }
        }
    }

    /// <summary>
    /// Two-way toggle used by ToggleViewModeCommand. True selects Platforms. False returns to the
    /// last game layout rather than a fixed one, so a user who opens the platform list from Grid
    /// comes back to Grid.
    /// </summary>
    public bool IsPlatformViewMode
    {
        get => _viewMode == MainViewMode.Platforms;
        set => ViewMode = value ? MainViewMode.Platforms : _lastGameViewMode;
    }

    /// <summary>
    /// True for every mode except Platforms and Statistics, i.e. the game layouts.
    /// </summary>
    public bool IsGameViewMode => _viewMode != MainViewMode.Platforms
                                  && _viewMode != MainViewMode.Statistics;

    public bool IsShelfViewVisible => _viewMode == MainViewMode.Shelf;
    public bool IsStatisticsViewVisible => _viewMode == MainViewMode.Statistics;

    public bool IsGridViewVisible => _viewMode == MainViewMode.Grid;

    public bool IsListViewVisible => _viewMode == MainViewMode.List;

    /// <summary>
    /// Both tooltips follow IsPlatformViewMode and are re-raised from the ViewMode setter, since
    /// they have no backing field.
    /// </summary>
    public string AddButtonToolTip => IsPlatformViewMode
        ? "Add selected platform to My Platforms"
        : "Add selected game to shelf";

    public string RemoveButtonToolTip => IsPlatformViewMode
        ? "Remove selected platform (Delete)"
        : "Remove selected game (Delete)";

    /// <summary>
    /// Rebuilt wholesale by LoadOwnedPlatformsAsync. Each entry carries a game count and has its
    /// logo and console photo loading in the background.
    /// </summary>
    public ObservableCollection<OwnedPlatformViewModel> OwnedPlatformsView { get; } = new();

    private OwnedPlatformViewModel? _selectedOwnedPlatform;
    public OwnedPlatformViewModel? SelectedOwnedPlatform
    {
        get => _selectedOwnedPlatform;
        set
        {
            // Runs before SetField so the snapshot is restored onto the outgoing platform.
            // CancelOwnedPlatformEditInternal restores onto whatever SelectedOwnedPlatform
            // returns, so once the field changes it would write onto the new platform instead.
            if (IsOwnedPlatformEditMode && !ReferenceEquals(value, _selectedOwnedPlatform))
                CancelOwnedPlatformEditInternal();

            if (SetField(ref _selectedOwnedPlatform, value))
            {
                if (value != null)
                {
                    // A non-null selection clears the other three selections by writing their
                    // fields directly and raising their notifications, which skips the other
                    // setters' side effects. A shelf game in the middle of an edit is reverted
                    // before it is dropped. Setting null clears nothing else.
                    if (_selectedShelfGame != null) { if (IsShelfGameEditMode) CancelShelfGameEditInternal(); _selectedShelfGame = null; OnPropertyChanged(nameof(SelectedShelfGame)); }
                    if (_selectedSearchResult != null) { _selectedSearchResult = null; OnPropertyChanged(nameof(SelectedSearchResult)); }
                    if (_selectedPlatformSearchResult != null) { _selectedPlatformSearchResult = null; OnPropertyChanged(nameof(SelectedPlatformSearchResult)); }
                }
                OnPropertyChanged(nameof(HasOwnedPlatformSelection));
                NotifyAllDetailVisibility();
            }
        }
    }

    public bool HasOwnedPlatformSelection => _selectedOwnedPlatform != null;

    public bool IsShowingOwnedPlatformDetail => _selectedOwnedPlatform != null;
    /// <summary>
    /// Combines the selection with the detail panel toggle. NotifyAllDetailVisibility and the
    /// IsDetailPanelVisible setter both re-raise it.
    /// </summary>
    public bool IsShowingOwnedPlatformDetailAndVisible => IsShowingOwnedPlatformDetail && IsDetailColumnVisible;

    /// <summary>
    /// ShelfGames is the flat list that the latest load or filter produced. ShelfRows holds the
    /// same view models grouped by RegroupGames.
    /// </summary>
    public ObservableCollection<ShelfGameViewModel> ShelfGames { get; } = new();

    public ObservableCollection<ShelfRowViewModel> ShelfRows { get; } = new();

    /// <summary>
    /// GetDefaultView returns the same view object for the same collection each time, so sort
    /// descriptions set through this property persist between calls.
    /// </summary>
    public ICollectionView ShelfGamesView => System.Windows.Data.CollectionViewSource.GetDefaultView(ShelfGames);

    private bool _hasShelfGames;
    public bool HasShelfGames
    {
        get => _hasShelfGames;
        set { if (SetField(ref _hasShelfGames, value)) OnPropertyChanged(nameof(IsShelfEmpty)); }
    }

    public bool IsShelfEmpty => !_hasShelfGames;

    private ShelfGrouping _shelfGrouping;
    public ShelfGrouping ShelfGrouping
    {
        get => _shelfGrouping;
        set
        {
            // Regrouping clears ShelfRows and SelectedShelfGame, so a new grouping drops the
            // current selection and reverts any pending game edit.
            if (SetField(ref _shelfGrouping, value))
                RegroupGames();
        }
    }

    /// <summary>
    /// Set by RegroupGames. It holds a platform's palette when all games with a platform name share
    /// one name; otherwise it holds the default palette.
    /// </summary>
    private PlatformThemePalette _shelfBackgroundTheme;
    public PlatformThemePalette ShelfBackgroundTheme
    {
        get => _shelfBackgroundTheme;
        private set => SetField(ref _shelfBackgroundTheme, value);
    }

    public List<string> ShelfGroupingOptions { get; } = new() { "All Games", "By Platform", "By Genre" };

    /// <summary>
    /// Labels passed through GetSortPropertyName. A label that method does not map, "Name"
    /// included, sorts by the Name property.
    /// </summary>
    public List<string> SortFieldOptions { get; } = new()
    {
        "Name", "Release Date", "Date Added", "Rating", "Genre", "Platform", "Loan Status",
        "Play Status", "Media Type", "Ownership", "Edition"
    };

    private string _selectedSortField = "Name";
    public string SelectedSortField
    {
        get => _selectedSortField;
        // A changed field or direction is applied at once to the master view and to every row view
        // through ApplySort.
        set { if (SetField(ref _selectedSortField, value)) ApplySort(); }
    }

    private bool _sortDescending;
    public bool SortDescending
    {
        get => _sortDescending;
        set
        {
            if (SetField(ref _sortDescending, value))
            {
                ApplySort();
                OnPropertyChanged(nameof(SortDirectionIcon));
            }
        }
    }

    public string SortDirectionIcon => SortDescending
        ? "pack://application:,,,/Resources/Icons/arrow_down.png"
        : "pack://application:,,,/Resources/Icons/arrow_up.png";

    private bool _isShowingSortPopup;
    public bool IsShowingSortPopup { get => _isShowingSortPopup; set { SetField(ref _isShowingSortPopup, value); } }

    private bool _isShowingGroupByPopup;
    public bool IsShowingGroupByPopup { get => _isShowingGroupByPopup; set { SetField(ref _isShowingGroupByPopup, value); } }

    private ShelfGameViewModel? _selectedShelfGame;
    public ShelfGameViewModel? SelectedShelfGame
    {
        get => _selectedShelfGame;
        set
        {
            // Re-selecting the current game skips SetField and leaves edit mode running, since the
            // game is not changing. It still clears any other selection and refreshes the detail
            // flags.
            if (ReferenceEquals(value, _selectedShelfGame))
            {
                // Still clear search selection when same game re-selected
                if (_selectedSearchResult != null)
                {
                    _selectedSearchResult = null;
                    OnPropertyChanged(nameof(SelectedSearchResult));
                }
                if (_selectedPlatformSearchResult != null)
                {
                    _selectedPlatformSearchResult = null;
                    OnPropertyChanged(nameof(SelectedPlatformSearchResult));
                }
                if (_selectedOwnedPlatform != null)
                {
                    if (IsOwnedPlatformEditMode) CancelOwnedPlatformEditInternal();
                    _selectedOwnedPlatform = null;
                    OnPropertyChanged(nameof(SelectedOwnedPlatform));
                }
                NotifyAllDetailVisibility();
                return;
            }

            // Any real change, including to null, reverts a pending edit before SetField. That way
            // the snapshot is written back onto the outgoing game rather than the incoming one.
            if (IsShelfGameEditMode)
                CancelShelfGameEditInternal();

            // Clear search selection when shelf game is selected (mutual exclusion)
            if (value != null)
            {
                if (_selectedSearchResult != null)
                {
                    _selectedSearchResult = null;
                    OnPropertyChanged(nameof(SelectedSearchResult));
                }
                if (_selectedPlatformSearchResult != null)
                {
                    _selectedPlatformSearchResult = null;
                    OnPropertyChanged(nameof(SelectedPlatformSearchResult));
                }
                if (_selectedOwnedPlatform != null)
                {
                    if (IsOwnedPlatformEditMode) CancelOwnedPlatformEditInternal();
                    _selectedOwnedPlatform = null;
                    OnPropertyChanged(nameof(SelectedOwnedPlatform));
                }
            }

            // The result of SetField is not needed, because the early return has already handled
            // an unchanged value.
            SetField(ref _selectedShelfGame, value);
            NotifyAllDetailVisibility();
        }
    }

    /// <summary>
    /// Alias that the detail panel binds to. It is raised alongside the selection flags in
    /// NotifyAllDetailVisibility.
    /// </summary>
    public ShelfGameViewModel? DetailViewModel => _selectedShelfGame;

    /// <summary>
    /// A search detail shows only when no shelf game is selected. Because the setters keep the
    /// selections exclusive, this amounts to SelectedSearchResult being non-null.
    /// </summary>
    public bool IsShowingSearchDetail => SelectedSearchResult != null && SelectedShelfGame == null;
    public bool IsShowingShelfDetail => SelectedShelfGame != null;
    public int ShelfGameCount => ShelfGames.Count;

    private string _searchType = "Games";
    public List<string> SearchTypeOptions { get; } = new() { "Games", "Platforms" };

    public string SearchType
    {
        get => _searchType;
        set
        {
            // Switching between Games and Platforms in shelf scope re-runs the delayed narrowing,
            // which moves the committed name filter from one list to the other.
            if (SetField(ref _searchType, value))
            {
                NotifySearchScopeChanged();
                if (IsShelfSearchScope)
                    ScheduleShelfSearch();
            }
        }
    }

    private string _searchQuery = string.Empty;
    public string SearchQuery
    {
        get => _searchQuery;
        set
        {
            if (SetField(ref _searchQuery, value))
            {
                OnPropertyChanged(nameof(IsSearchQueryEmpty));
                OnPropertyChanged(nameof(HasSearchQuery));
                // In shelf scope every keystroke schedules a delayed narrowing. In IGDB scope
                // nothing runs until SearchCommand executes.
                if (IsShelfSearchScope)
                    ScheduleShelfSearch();
            }
        }
    }

    public bool IsSearchQueryEmpty => string.IsNullOrEmpty(SearchQuery);
    public bool HasSearchQuery => !IsSearchQueryEmpty;

    private bool _isShelfSearchScope;
    public bool IsShelfSearchScope
    {
        get => _isShelfSearchScope;
        // Radio-style pair: only a true write does anything. A false write, such as one coming
        // from the button being unchecked, is ignored, so the scope changes only through the
        // button being checked.
        set { if (value) SetSearchScope(shelf: true); }
    }

    public bool IsIgdbSearchScope
    {
        get => !_isShelfSearchScope;
        set { if (value) SetSearchScope(shelf: false); }
    }

    private string _searchPlatformFilter = string.Empty;
    public string SearchPlatformFilter
    {
        get => _searchPlatformFilter;
        set
        {
            // A null value is stored as an empty string, so this property never returns null.
            if (SetField(ref _searchPlatformFilter, value ?? string.Empty))
                OnPropertyChanged(nameof(IsSearchPlatformFilterSet));
        }
    }

    public bool IsSearchPlatformFilterSet => !string.IsNullOrWhiteSpace(SearchPlatformFilter);

    /// <summary>
    /// The platform filter box applies only to IGDB game searches. It is hidden in shelf scope and
    /// for platform searches.
    /// </summary>
    public bool IsPlatformFilterVisible => !_isShelfSearchScope && SearchType == "Games";

    public string SearchBoxToolTip =>
        _isShelfSearchScope
            ? SearchType == "Platforms"
                ? "Search your owned platforms by name"
                : "Search your shelf by title"
            : SearchType == "Platforms"
                ? "Search IGDB for platforms"
                : "Search IGDB for games";

    public string SearchButtonText => _isShelfSearchScope ? "Search" : "Search IGDB";

    /// <summary>
    /// Typing delay before applying shelf search. Lower values feel snappier on large collections;
    /// higher values reduce filtering work while typing.
    /// </summary>
    public int ShelfSearchDebounceMilliseconds { get; set; } = 300;

    /// <summary>
    /// Source for the pending delayed narrowing. It is replaced on each keystroke, so only the most
    /// recent schedule survives.
    /// </summary>
    private CancellationTokenSource? _shelfSearchDebounce;
    /// <summary>
    /// The committed narrowing texts, already trimmed and non-empty. At most one of the two is
    /// non-null, because ApplyShelfSearchAsync nulls one before setting the other and
    /// ClearShelfSearchNarrowingAsync nulls both.
    /// </summary>
    private string? _activeShelfNameFilter;
    private string? _activePlatformNameFilter;
    public bool HasActiveShelfSearch => _activeShelfNameFilter != null || _activePlatformNameFilter != null;

    private string _shelfSearchSummary = string.Empty;
    public string ShelfSearchSummary
    {
        get => _shelfSearchSummary;
        private set => SetField(ref _shelfSearchSummary, value);
    }

    private bool _hasNoShelfSearchMatches;
    public bool HasNoShelfSearchMatches
    {
        get => _hasNoShelfSearchMatches;
        private set => SetField(ref _hasNoShelfSearchMatches, value);
    }

    private string _searchEmptyTitle = string.Empty;
    public string SearchEmptyTitle
    {
        get => _searchEmptyTitle;
        private set => SetField(ref _searchEmptyTitle, value);
    }

    private string _searchEmptyDetail = string.Empty;
    public string SearchEmptyDetail
    {
        get => _searchEmptyDetail;
        private set => SetField(ref _searchEmptyDetail, value);
    }

    private bool _isShowingSearchEmptyState;
    public bool IsShowingSearchEmptyState
    {
        get => _isShowingSearchEmptyState;
        private set => SetField(ref _isShowingSearchEmptyState, value);
    }

    /// <summary>
    /// Switching to shelf scope hides any IGDB empty state and narrows with the current query after
    /// the delay. Switching to IGDB scope cancels a pending narrowing and, if one was committed,
    /// restores the full shelf or platform list without awaiting it.
    /// </summary>
    private void SetSearchScope(bool shelf)
    {
        if (_isShelfSearchScope == shelf)
            return;

        _isShelfSearchScope = shelf;
        NotifySearchScopeChanged();
        OnPropertyChanged(nameof(IsShelfSearchScope));
        OnPropertyChanged(nameof(IsIgdbSearchScope));

        if (shelf)
        {
            ClearSearchEmptyState();
            ScheduleShelfSearch();
        }
        else
        {
            _shelfSearchDebounce?.Cancel();
            if (HasActiveShelfSearch)
                _ = ClearShelfSearchNarrowingAsync();
        }
    }

    private void NotifySearchScopeChanged()
    {
        OnPropertyChanged(nameof(IsPlatformFilterVisible));
        OnPropertyChanged(nameof(SearchBoxToolTip));
        OnPropertyChanged(nameof(SearchButtonText));
    }

    private void ScheduleShelfSearch()
    {
        // Delay-based debounce: each call cancels the previous wait before starting a new one.
        // With the default 300 ms, typing three characters 100 ms apart runs a single narrowing
        // about 300 ms after the last keystroke.
        _shelfSearchDebounce?.Cancel();
        _shelfSearchDebounce = new CancellationTokenSource();
        _ = RunDebouncedShelfSearchAsync(_shelfSearchDebounce.Token);
    }

    /// <summary>
    /// A cancelled delay throws OperationCanceledException, which is swallowed as the normal
    /// outcome; the IsCancellationRequested check also catches a cancel that lands right as the
    /// delay ends. Nothing awaits this task, so any other failure is logged and shown in the status
    /// bar here.
    /// </summary>
    private async Task RunDebouncedShelfSearchAsync(CancellationToken token)
    {
        try
        {
            if (ShelfSearchDebounceMilliseconds > 0)
                await Task.Delay(ShelfSearchDebounceMilliseconds, token);
            if (token.IsCancellationRequested)
                return;
            await ApplyShelfSearchAsync();
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            AlbeRen.AlbeRenWPF.Services.UnhandledExceptionHandler.Current.LogOnly(ex);
            StatusMessage = $"Search error: {ex.Message}";
        }
    }

    public async Task ApplyShelfSearchAsync()
    {
        // Cancels any pending delayed run, so a direct call from the Search button or Clear is not
        // followed by a duplicate run when the delay expires.
        _shelfSearchDebounce?.Cancel();

        // Empty or whitespace-only text becomes null, which means no narrowing.
        var query = SearchQuery?.Trim();
        if (string.IsNullOrEmpty(query))
            query = null;

        // Platform narrowing: the game name filter is dropped first, and the shelf is reloaded
        // only if one was set. A non-empty query then switches to the platform view, whose setter
        // loads the filtered list. An empty query only reloads the list if it is already on
        // screen.
        if (SearchType == "Platforms")
        {
            var hadGameFilter = _activeShelfNameFilter != null;
            _activeShelfNameFilter = null;
            _activePlatformNameFilter = query;

            if (hadGameFilter)
                await ReloadShelfForCurrentFiltersAsync();

            if (query != null && !IsPlatformViewMode)
                ViewMode = MainViewMode.Platforms;
            else if (IsPlatformViewMode)
                await LoadOwnedPlatformsAsync();
        }
        else
        {
            // Game narrowing: a committed query leaves the platform or statistics view for the
            // last game layout and hides the IGDB results panel. The shelf is then reloaded with
            // the name combined with any panel filters. The platform list is reloaded only when a
            // platform filter was dropped while that list is still shown.
            var hadPlatformFilter = _activePlatformNameFilter != null;
            _activePlatformNameFilter = null;
            _activeShelfNameFilter = query;

            if (query != null && (IsPlatformViewMode || IsStatisticsViewVisible))
                ViewMode = _lastGameViewMode;

            if (query != null)
                IsSearchPanelVisible = false;

            await ReloadShelfForCurrentFiltersAsync();

            if (hadPlatformFilter && IsPlatformViewMode)
                await LoadOwnedPlatformsAsync();
        }

        UpdateShelfSearchSummary();
    }

    /// <summary>
    /// Drops both narrowings, used when leaving shelf scope. The reload goes through
    /// ReloadShelfForCurrentFiltersAsync, so any panel filters stay applied.
    /// </summary>
    private async Task ClearShelfSearchNarrowingAsync()
    {
        var hadPlatformFilter = _activePlatformNameFilter != null;
        _activeShelfNameFilter = null;
        _activePlatformNameFilter = null;
        await ReloadShelfForCurrentFiltersAsync();

        if (hadPlatformFilter && IsPlatformViewMode)
            await LoadOwnedPlatformsAsync();

        UpdateShelfSearchSummary();
    }

    /// <summary>
    /// Takes the filtered path whenever a panel filter or a name narrowing is in force, because
    /// LoadShelfAsync applies only the name. With neither in force it does a plain load.
    /// </summary>
    private Task ReloadShelfForCurrentFiltersAsync()
    {
        if (IsFilterActive || _activeShelfNameFilter != null)
            return ExecuteApplyFilterAsync();
        return LoadShelfAsync();
    }

    /// <summary>
    /// For example, with the name filter "star" and 4 games loaded, the summary reads 4 game(s)
    /// match “star” and HasNoShelfSearchMatches is false. With no committed filter both are
    /// cleared. HasActiveShelfSearch has no setter, so its notification is raised here.
    /// </summary>
    private void UpdateShelfSearchSummary()
    {
        if (_activeShelfNameFilter != null)
        {
            ShelfSearchSummary = $"{ShelfGames.Count} game(s) match “{_activeShelfNameFilter}”";
            HasNoShelfSearchMatches = ShelfGames.Count == 0;
        }
        else if (_activePlatformNameFilter != null)
        {
            ShelfSearchSummary = $"{OwnedPlatformsView.Count} platform(s) match “{_activePlatformNameFilter}”";
            HasNoShelfSearchMatches = OwnedPlatformsView.Count == 0;
        }
        else
        {
            ShelfSearchSummary = string.Empty;
            HasNoShelfSearchMatches = false;
        }

        OnPropertyChanged(nameof(HasActiveShelfSearch));
    }

    private void ClearSearchEmptyState()
    {
        IsShowingSearchEmptyState = false;
        SearchEmptyTitle = string.Empty;
        SearchEmptyDetail = string.Empty;
    }

    /// <summary>
    /// Also opens the search panel so the empty-state text is actually visible.
    /// </summary>
    private void ShowSearchEmptyState(string title, string detail)
    {
        SearchEmptyTitle = title;
        SearchEmptyDetail = detail;
        IsShowingSearchEmptyState = true;
        IsSearchPanelVisible = true;
    }

    private bool _isShowingPlatformSearchResults;
    public bool IsShowingPlatformSearchResults
    {
        get => _isShowingPlatformSearchResults;
        set
        {
            // Chooses which result list the search panel shows. The game and platform lists are
            // mutually exclusive.
            if (SetField(ref _isShowingPlatformSearchResults, value))
                OnPropertyChanged(nameof(IsShowingGameSearchResults));
        }
    }

    public bool IsShowingGameSearchResults => !_isShowingPlatformSearchResults;

    public ObservableCollection<PlatformSearchResultViewModel> PlatformSearchResults { get; } = new();

    private PlatformSearchResultViewModel? _selectedPlatformSearchResult;
    public PlatformSearchResultViewModel? SelectedPlatformSearchResult
    {
        get => _selectedPlatformSearchResult;
        set
        {
            // Same mutual exclusion as the other selection setters. Unlike the shelf-game setter,
            // nothing at all runs when the same value is set again.
            if (SetField(ref _selectedPlatformSearchResult, value))
            {
                if (value != null)
                {
                    if (_selectedShelfGame != null) { if (IsShelfGameEditMode) CancelShelfGameEditInternal(); _selectedShelfGame = null; OnPropertyChanged(nameof(SelectedShelfGame)); }
                    if (_selectedSearchResult != null) { _selectedSearchResult = null; OnPropertyChanged(nameof(SelectedSearchResult)); }
                    if (_selectedOwnedPlatform != null) { if (IsOwnedPlatformEditMode) CancelOwnedPlatformEditInternal(); _selectedOwnedPlatform = null; OnPropertyChanged(nameof(SelectedOwnedPlatform)); }
                }
                NotifyAllDetailVisibility();
            }
        }
    }

    public bool IsShowingPlatformSearchDetail => SelectedPlatformSearchResult != null && SelectedShelfGame == null;
    /// <summary>
    /// The owned-platform detail takes precedence when both it and a platform search detail would
    /// show.
    /// </summary>
    public bool IsShowingPlatformSearchDetailAndVisible => IsShowingPlatformSearchDetail && IsDetailColumnVisible && !IsShowingOwnedPlatformDetail;

    public ObservableCollection<SearchResultViewModel> SearchResults { get; } = new();

    private string _statusMessage = "Ready";

    private SearchResultViewModel? _selectedSearchResult;
    public SearchResultViewModel? SelectedSearchResult
    {
        get => _selectedSearchResult;
        set
        {
            // Re-selecting the same result does nothing.
            if (ReferenceEquals(value, _selectedSearchResult)) return;

            // Clear shelf game selection when search result is selected (mutual exclusion)
            if (value != null)
            {
                if (_selectedShelfGame != null)
                {
                    // A pending game edit is reverted first, while the game is still selected.
                    if (IsShelfGameEditMode) CancelShelfGameEditInternal();
                    _selectedShelfGame = null;
                    OnPropertyChanged(nameof(SelectedShelfGame));
                }
                if (_selectedPlatformSearchResult != null)
                {
                    _selectedPlatformSearchResult = null;
                    OnPropertyChanged(nameof(SelectedPlatformSearchResult));
                }
                if (_selectedOwnedPlatform != null)
                {
                    if (IsOwnedPlatformEditMode) CancelOwnedPlatformEditInternal();
                    _selectedOwnedPlatform = null;
                    OnPropertyChanged(nameof(SelectedOwnedPlatform));
                }
            }

            SetField(ref _selectedSearchResult, value);
            // In game views AddGameCommand's CanExecute reads this selection, so its enabled state
            // is refreshed here.
            AddGameCommand?.RaiseCanExecuteChanged();
            NotifyAllDetailVisibility();
        }
    }

    private bool _isSearchPanelVisible;
    public bool IsSearchPanelVisible
    {
        get => _isSearchPanelVisible;
        set
        {
            // Notifications are raised even when the value does not change. The shelf header hides
            // whenever the search panel is open.
            SetField(ref _isSearchPanelVisible, value);
            OnPropertyChanged(nameof(SearchResultsVisibility));
            OnPropertyChanged(nameof(SearchPanelHeaderVisibility));
            OnPropertyChanged(nameof(ShelfPanelHeaderVisibility));
        }
    }

    public Visibility SearchResultsVisibility =>
        IsSearchPanelVisible ? Visibility.Visible : Visibility.Collapsed;

    public Visibility SearchPanelHeaderVisibility =>
        IsSearchPanelVisible ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>Visible only while the left shelf panel (games + platforms) is shown.</summary>
    public Visibility ShelfPanelHeaderVisibility =>
        !IsSearchPanelVisible && !IsPlatformViewMode && !IsStatisticsViewVisible
            ? Visibility.Visible
            : Visibility.Collapsed;

    /// <summary>
    /// The search detail hides while the platform picker for adding that result is open.
    /// </summary>
    public bool IsShowingSearchDetailOnly => IsShowingSearchDetail && !IsShowingPlatformSelection;

    public bool IsShowingShelfDetailAndVisible => IsShowingShelfDetail && IsDetailColumnVisible;
    public bool IsShowingSearchDetailOnlyAndVisible => IsShowingSearchDetailOnly && IsDetailColumnVisible;

    /// <summary>
    /// The detail flags are computed with no backing fields. Every selection setter and the view
    /// mode setter call this method to refresh all of them at once.
    /// </summary>
    private void NotifyAllDetailVisibility()
    {
        OnPropertyChanged(nameof(DetailViewModel));
        OnPropertyChanged(nameof(IsShowingShelfDetail));
        OnPropertyChanged(nameof(IsShowingShelfDetailAndVisible));
        OnPropertyChanged(nameof(IsShowingSearchDetail));
        OnPropertyChanged(nameof(IsShowingSearchDetailOnly));
        OnPropertyChanged(nameof(IsShowingSearchDetailOnlyAndVisible));
        OnPropertyChanged(nameof(IsShowingPlatformSearchDetail));
        OnPropertyChanged(nameof(IsShowingPlatformSearchDetailAndVisible));
        OnPropertyChanged(nameof(IsShowingOwnedPlatformDetail));
        OnPropertyChanged(nameof(IsShowingOwnedPlatformDetailAndVisible));
        OnPropertyChanged(nameof(IsDetailColumnVisible));
    }

    private bool _isShelfGameEditMode;
    /// <summary>
    /// Turned on only by the Enter command after a snapshot has been taken, and turned off by save
    /// or cancel.
    /// </summary>
    public bool IsShelfGameEditMode
    {
        get => _isShelfGameEditMode;
        set { if (SetField(ref _isShelfGameEditMode, value)) OnPropertyChanged(nameof(IsNotShelfGameEditMode)); }
    }
    public bool IsNotShelfGameEditMode => !_isShelfGameEditMode;

    private bool _isOwnedPlatformEditMode;
    public bool IsOwnedPlatformEditMode
    {
        get => _isOwnedPlatformEditMode;
        set { if (SetField(ref _isOwnedPlatformEditMode, value)) OnPropertyChanged(nameof(IsNotOwnedPlatformEditMode)); }
    }
    public bool IsNotOwnedPlatformEditMode => !_isOwnedPlatformEditMode;

    /// <summary>
    /// The statistics view has no detail column, so the column is hidden there regardless of the
    /// panel toggle.
    /// </summary>
    public bool IsDetailColumnVisible => IsDetailPanelVisible && !IsStatisticsViewVisible;

    public string StatusMessage
    {
        get => _statusMessage;
        set => SetField(ref _statusMessage, value);
    }

    private bool _isBusy;
    public bool IsBusy
    {
        get => _isBusy;
        set => SetField(ref _isBusy, value);
    }

    private bool _isFilterPanelOpen;
    public bool IsFilterPanelOpen
    {
        get => _isFilterPanelOpen;
        set => SetField(ref _isFilterPanelOpen, value);
    }

    // Keep IsShelfView for backward compatibility in XAML bindings
    public bool IsShelfView
    {
        get => _viewMode == MainViewMode.Shelf;
        // Unchecking switches to List, not to the last game layout.
        set => ViewMode = value ? MainViewMode.Shelf : MainViewMode.List;
    }

    /// <summary>
    /// Read at construction for the saved layout. Its presence also decides whether preferences are
    /// written back; the writes themselves go straight to App.AppsettingsPath.
    /// </summary>
    private IConfiguration? _configuration;
    /// <summary>
    /// Sort state for list-view header clicks. It is kept apart from SelectedSortField and toggled
    /// by SortByColumn.
    /// </summary>
    private string? _listViewSortColumn;
    private ListSortDirection _listViewSortDirection;

    /// <summary>
    /// Read-modify-write of the whole settings file, so other sections survive. A file whose JSON
    /// is null starts from an empty object. A root that is not an object, such as an array, is left
    /// untouched.
    /// </summary>
    private async Task SaveViewPreferenceAsync()
    {
        if (_configuration == null || string.IsNullOrEmpty(App.AppsettingsPath)) return;

        try
        {
            var json = await File.ReadAllTextAsync(App.AppsettingsPath);
            var root = (Newtonsoft.Json.JsonConvert.DeserializeObject<object>(json) ?? new Newtonsoft.Json.Linq.JObject())
                       as Newtonsoft.Json.Linq.JObject;
            if (root == null)
                return;

            // Ensure ViewPreferences section exists
            if (root["ViewPreferences"] is null)
                root["ViewPreferences"] = new Newtonsoft.Json.Linq.JObject();

            // Both the mode name and a bool are written; the bool is what the constructor falls
            // back to. Grid and List both store false.
            root["ViewPreferences"]!["IsShelfViewActive"] = _lastGameViewMode == MainViewMode.Shelf;
            root["ViewPreferences"]!["GameViewMode"] = _lastGameViewMode.ToString();

            var updatedJson = Newtonsoft.Json.JsonConvert.SerializeObject(root, Newtonsoft.Json.Formatting.Indented);
            await File.WriteAllTextAsync(App.AppsettingsPath, updatedJson);
        }
        catch
        {
            // Best-effort persist — don't crash the app over a preference
        }
    }

    private ShelfGameViewModel? _inspectedGame;
    /// <summary>
    /// Set together with InspectedGameSourceRect and IsInspecting by InspectGameCommand from a
    /// (game, Rect) tuple, and cleared by DismissInspectCommand.
    /// </summary>
    public ShelfGameViewModel? InspectedGame
    {
        get => _inspectedGame;
        set => SetField(ref _inspectedGame, value);
    }

    private bool _isInspecting;
    public bool IsInspecting
    {
        get => _isInspecting;
        set => SetField(ref _isInspecting, value);
    }

    private Rect _inspectedGameSourceRect;
    public Rect InspectedGameSourceRect
    {
        get => _inspectedGameSourceRect;
        set => SetField(ref _inspectedGameSourceRect, value);
    }

    private bool _showMediaFormatBadges = true;
    public bool ShowMediaFormatBadges
    {
        get => _showMediaFormatBadges;
        set => SetField(ref _showMediaFormatBadges, value);
    }

    private bool _showEditionBanners = true;
    public bool ShowEditionBanners
    {
        get => _showEditionBanners;
        set => SetField(ref _showEditionBanners, value);
    }

    private bool _isDetailPanelVisible = true;
    public bool IsDetailPanelVisible
    {
        get => _isDetailPanelVisible;
        set
        {
            // Only the flags that combine with the panel toggle are raised; the selection-only
            // flags do not depend on it.
            if (SetField(ref _isDetailPanelVisible, value))
            {
                OnPropertyChanged(nameof(IsDetailColumnVisible));
                OnPropertyChanged(nameof(IsShowingShelfDetailAndVisible));
                OnPropertyChanged(nameof(IsShowingSearchDetailOnlyAndVisible));
                OnPropertyChanged(nameof(IsShowingPlatformSearchDetailAndVisible));
                OnPropertyChanged(nameof(IsShowingOwnedPlatformDetailAndVisible));
            }
        }
    }

    /// <summary>
    /// Rows of the platform picker shown when adding a game from search. They are rebuilt for every
    /// add and cleared on cancel.
    /// </summary>
    public ObservableCollection<PlatformSelectionItem> PlatformSelectionItems { get; } = new();

    private bool _isShowingPlatformSelection;
    public bool IsShowingPlatformSelection
    {
        get => _isShowingPlatformSelection;
        set
        {
            // Opening the picker hides the search detail through IsShowingSearchDetailOnly.
            if (SetField(ref _isShowingPlatformSelection, value))
                OnPropertyChanged(nameof(IsShowingSearchDetailOnly));
        }
    }

    private bool _isShowingPlatformPickerList;
    /// <summary>
    /// False when the picker holds a single preselected entry, so the list itself is hidden and
    /// that entry is confirmed as it is.
    /// </summary>
    public bool IsShowingPlatformPickerList
    {
        get => _isShowingPlatformPickerList;
        set
        {
            if (SetField(ref _isShowingPlatformPickerList, value))
                OnPropertyChanged(nameof(IsShowingPlatformPickerListHidden));
        }
    }

    public bool IsShowingPlatformPickerListHidden => !_isShowingPlatformPickerList;

    /// <summary>
    /// Plain strings that AddGameAndRefreshAsync parses case-insensitively into the matching enums.
    /// A string that fails to parse is stored as Unknown.
    /// </summary>
    public List<string> MediaTypeOptions { get; } = new() { "Physical", "Digital" };
    public List<string> MediaFormatOptions { get; } = new()
    {
        "Unknown", "Cartridge", "GameCard", "CD", "GdRom", "DVD", "GameCubeDisc",
        "BluRay", "UMD", "SDCard", "FloppyDisk", "CassetteTape", "Other"
    };
    public List<string> CompletenessOptions { get; } = new()
    {
        "Unknown", "FactorySealed", "CompleteInBox", "GameOnly", "GameAndBox", "GameAndBooklet", "Other"
    };
    public List<string> ConditionOptions { get; } = new()
    {
        "Unknown", "Mint", "Good", "Fair", "Poor"
    };

    /// <summary>
    /// These defaults match what confirming or cancelling the platform picker resets the add
    /// options to.
    /// </summary>
    private string _selectedMediaType = "Physical";
    public string SelectedMediaType
    {
        get => _selectedMediaType;
        set { if (SetField(ref _selectedMediaType, value)) { OnPropertyChanged(nameof(IsSelectedMediaTypePhysical)); OnPropertyChanged(nameof(IsSelectedMediaTypeNotPhysical)); } }
    }
    public bool IsSelectedMediaTypePhysical => SelectedMediaType == "Physical";
    public bool IsSelectedMediaTypeNotPhysical => !IsSelectedMediaTypePhysical;

    private string _selectedMediaFormat = "Unknown";
    public string SelectedMediaFormat
    {
        get => _selectedMediaFormat;
        set => SetField(ref _selectedMediaFormat, value);
    }

    private string _selectedCompleteness = "Unknown";
    public string SelectedCompleteness
    {
        get => _selectedCompleteness;
        set => SetField(ref _selectedCompleteness, value);
    }

    private string _selectedCondition = "Unknown";
    public string SelectedCondition
    {
        get => _selectedCondition;
        set => SetField(ref _selectedCondition, value);
    }

    private string _selectedEdition = "Standard";
    public string SelectedEdition
    {
        get => _selectedEdition;
        set => SetField(ref _selectedEdition, value);
    }

    /// <summary>
    /// Panel filter inputs. Setting them does nothing by itself; ExecuteApplyFilterAsync reads them
    /// all into a ShelfFilter, where blank text and unparsable years become null.
    /// </summary>
    private string _filterGenre = string.Empty;
    public string FilterGenre
    {
        get => _filterGenre;
        set => SetField(ref _filterGenre, value);
    }

    private string _filterPlatform = string.Empty;
    public string FilterPlatform
    {
        get => _filterPlatform;
        set => SetField(ref _filterPlatform, value);
    }

    private string _filterYearFrom = string.Empty;
    public string FilterYearFrom
    {
        get => _filterYearFrom;
        set => SetField(ref _filterYearFrom, value);
    }

    private string _filterYearTo = string.Empty;
    public string FilterYearTo
    {
        get => _filterYearTo;
        set => SetField(ref _filterYearTo, value);
    }

    private OwnershipStatus? _filterOwnership;
    public OwnershipStatus? FilterOwnership
    {
        get => _filterOwnership;
        set => SetField(ref _filterOwnership, value);
    }

    private LoanStatus? _filterLoanStatus;
    public LoanStatus? FilterLoanStatus
    {
        get => _filterLoanStatus;
        set => SetField(ref _filterLoanStatus, value);
    }

    private PlayStatus? _filterPlayStatus;
    public PlayStatus? FilterPlayStatus
    {
        get => _filterPlayStatus;
        set => SetField(ref _filterPlayStatus, value);
    }

    private MediaType? _filterMediaType;
    public MediaType? FilterMediaType
    {
        get => _filterMediaType;
        set => SetField(ref _filterMediaType, value);
    }

    private MediaFormat? _filterMediaFormat;
    public MediaFormat? FilterMediaFormat
    {
        get => _filterMediaFormat;
        set => SetField(ref _filterMediaFormat, value);
    }

    private GameCompleteness? _filterCompleteness;
    public GameCompleteness? FilterCompleteness
    {
        get => _filterCompleteness;
        set => SetField(ref _filterCompleteness, value);
    }

    private GameCondition? _filterCondition;
    public GameCondition? FilterCondition
    {
        get => _filterCondition;
        set => SetField(ref _filterCondition, value);
    }

    private int? _filterMinRating;
    public int? FilterMinRating
    {
        get => _filterMinRating;
        set => SetField(ref _filterMinRating, value);
    }

    private int? _filterMaxRating;
    public int? FilterMaxRating
    {
        get => _filterMaxRating;
        set => SetField(ref _filterMaxRating, value);
    }

    private string _filterNotes = string.Empty;
    public string FilterNotes
    {
        get => _filterNotes;
        set => SetField(ref _filterNotes, value);
    }

    private string _filterEdition = string.Empty;
    public string FilterEdition
    {
        get => _filterEdition;
        set => SetField(ref _filterEdition, value);
    }

    /// <summary>
    /// Refilled from the shelf's distinct values after each shelf load and each saved game edit.
    /// </summary>
    public ObservableCollection<string> GenreOptions { get; } = new();
    public ObservableCollection<string> PlatformOptions { get; } = new();
    public ObservableCollection<string> EditionOptions { get; } = new();

    /// <summary>
    /// Each option list pairs a label with a nullable value. The "(Any)" entry maps to null, which
    /// ExecuteApplyFilterAsync passes as no constraint and HasPanelFilterValues counts as unset.
    /// </summary>
    public IList<KeyValuePair<string, OwnershipStatus?>> OwnershipStatusOptions { get; } = new List<KeyValuePair<string, OwnershipStatus?>>
    {
        new("(Any)", null),
        new("Owned", OwnershipStatus.Owned),
        new("Wishlist", OwnershipStatus.Wishlist),
        new("Subscription", OwnershipStatus.Subscription),
    };

    public IList<KeyValuePair<string, PlatformOwnershipStatus?>> OwnedPlatformOwnershipStatusOptions { get; } = new List<KeyValuePair<string, PlatformOwnershipStatus?>>
    {
        new("(Any)", null),
        new("Owned", PlatformOwnershipStatus.Owned),
        new("Wishlist", PlatformOwnershipStatus.Wishlist),
    };

    public IList<KeyValuePair<string, LoanStatus?>> LoanStatusOptions { get; } = new List<KeyValuePair<string, LoanStatus?>>
    {
        new("(Any)", null),
        new("None", LoanStatus.None),
        new("Loaned Out", LoanStatus.LoanedOut),
        new("Borrowed", LoanStatus.Borrowed),
    };

    public IList<KeyValuePair<string, PlayStatus?>> PlayStatusOptions { get; } = new List<KeyValuePair<string, PlayStatus?>>
    {
        new("(Any)", null),
        new("Not Started", PlayStatus.NotStarted),
        new("In Progress", PlayStatus.InProgress),
        new("Completed", PlayStatus.Completed),
        new("Abandoned", PlayStatus.Abandoned),
    };

    public IList<KeyValuePair<string, MediaType?>> MediaTypeFilterOptions { get; } = new List<KeyValuePair<string, MediaType?>>
    {
        new("(Any)", null),
        new("Physical", MediaType.Physical),
        new("Digital", MediaType.Digital),
        new("Unknown", MediaType.Unknown),
    };

    public IList<KeyValuePair<string, MediaFormat?>> MediaFormatFilterOptions { get; } = new List<KeyValuePair<string, MediaFormat?>>
    {
        new("(Any)", null),
        new("Cartridge", MediaFormat.Cartridge),
        new("Game Card", MediaFormat.GameCard),
        new("CD", MediaFormat.CD),
        new("GD-ROM", MediaFormat.GdRom),
        new("DVD", MediaFormat.DVD),
        new("GameCube Disc", MediaFormat.GameCubeDisc),
        new("Blu-ray", MediaFormat.BluRay),
        new("UMD", MediaFormat.UMD),
        new("SD Card", MediaFormat.SDCard),
        new("Floppy Disk", MediaFormat.FloppyDisk),
        new("Cassette Tape", MediaFormat.CassetteTape),
        new("Other", MediaFormat.Other),
        new("Unknown", MediaFormat.Unknown),
    };

    public IList<KeyValuePair<string, GameCompleteness?>> CompletenessFilterOptions { get; } = new List<KeyValuePair<string, GameCompleteness?>>
    {
        new("(Any)", null),
        new("Factory Sealed", GameCompleteness.FactorySealed),
        new("Complete in Box", GameCompleteness.CompleteInBox),
        new("Game Only", GameCompleteness.GameOnly),
        new("Game and Box", GameCompleteness.GameAndBox),
        new("Game and Booklet", GameCompleteness.GameAndBooklet),
        new("Other", GameCompleteness.Other),
        new("Unknown", GameCompleteness.Unknown),
    };

    public IList<KeyValuePair<string, GameCondition?>> ConditionFilterOptions { get; } = new List<KeyValuePair<string, GameCondition?>>
    {
        new("(Any)", null),
        new("Mint", GameCondition.Mint),
        new("Good", GameCondition.Good),
        new("Fair", GameCondition.Fair),
        new("Poor", GameCondition.Poor),
        new("Unknown", GameCondition.Unknown),
    };

    /// <summary>
    /// One list of 1 to 10 serves both the minimum and the maximum rating.
    /// </summary>
    public IList<KeyValuePair<string, int?>> RatingOptions { get; } = new List<KeyValuePair<string, int?>>
    {
        new("(Any)", null),
        new("1", 1),
        new("2", 2),
        new("3", 3),
        new("4", 4),
        new("5", 5),
        new("6", 6),
        new("7", 7),
        new("8", 8),
        new("9", 9),
        new("10", 10),
    };

    private bool _isFilterActive;
    /// <summary>
    /// Set by ExecuteApplyFilterAsync and cleared by ResetFilterFields. While it is true, reloads
    /// after a search change go through the filtered query.
    /// </summary>
    public bool IsFilterActive
    {
        get => _isFilterActive;
        private set => SetField(ref _isFilterActive, value);
    }

    /// <summary>
    /// Built once in the constructor. Most async commands get an OnError handler there that puts
    /// the message in the status bar.
    /// </summary>
    public AsyncRelayCommand SearchCommand { get; }
    public AsyncRelayCommand RefreshShelfCommand { get; }
    public AsyncRelayCommand RemoveGameCommand { get; }
    public RelayCommand AddGameCommand { get; }
    public RelayCommand CloseSearchCommand { get; }
    public AsyncRelayCommand ClearSearchCommand { get; }
    public AsyncRelayCommand SearchAnyPlatformCommand { get; }
    public AsyncRelayCommand SearchIgdbInsteadCommand { get; }
    public RelayCommand ExitCommand { get; }
    public RelayCommand ShowAboutCommand { get; }
    public RelayCommand ShowHelpTopicsCommand { get; }
    public AsyncRelayCommand CheckForUpdatesCommand { get; }
    public RelayCommand CancelSearchCommand { get; }
    public RelayCommand ShowSettingsCommand { get; }
    public AsyncRelayCommand ApplyFilterCommand { get; }
    public RelayCommand ClearFilterCommand { get; }
    public AsyncRelayCommand ConfirmPlatformSelectionCommand { get; }
    public RelayCommand CancelPlatformSelectionCommand { get; }
    public RelayCommand SetSortFieldCommand { get; }
    public AsyncRelayCommand SetCustomArtworkCommand { get; }
    public AsyncRelayCommand RemoveCustomArtworkCommand { get; }
    public RelayCommand ViewDetailsCommand { get; }
    public AsyncRelayCommand ViewArtworkCommand { get; }
    public RelayCommand OpenShelfStyleManagerCommand { get; }
    public RelayCommand ToggleShelfViewCommand { get; }
    public RelayCommand ToggleDetailPanelCommand { get; }
    public RelayCommand InspectGameCommand { get; }
    public RelayCommand DismissInspectCommand { get; }
    public RelayCommand OpenAddCustomGameCommand { get; }
    public AsyncRelayCommand AddPlatformToCollectionCommand { get; }
    public RelayCommand ToggleViewModeCommand { get; }
    public AsyncRelayCommand RemoveOwnedPlatformCommand { get; }
    public RelayCommand ViewGamesOnPlatformCommand { get; }
    public RelayCommand FilterByPlatformCommand { get; }
    public RelayCommand FilterByMediaTypeCommand { get; }
    public RelayCommand FilterByMediaFormatCommand { get; }
    public RelayCommand FilterByCompletenessCommand { get; }
    public RelayCommand FilterByGenreCommand { get; }
    public RelayCommand FilterByEditionCommand { get; }
    public RelayCommand FilterByPlayStatusCommand { get; }
    public RelayCommand FilterByLoanStatusCommand { get; }
    public RelayCommand FilterByReleaseDecadeCommand { get; }
    public AsyncRelayCommand SetCustomPlatformLogoCommand { get; }
    public AsyncRelayCommand RemoveCustomPlatformLogoCommand { get; }
    public AsyncRelayCommand SetConsolePhotoCommand { get; }
    public AsyncRelayCommand RemoveConsolePhotoCommand { get; }
    public AsyncRelayCommand ExportCommand { get; }
    public AsyncRelayCommand ImportCommand { get; }
    public AsyncRelayCommand ViewTopRatedGameCommand { get; }
    public RelayCommand EnterShelfGameEditModeCommand { get; }
    public RelayCommand CancelShelfGameEditCommand { get; }
    public AsyncRelayCommand SaveShelfGameEditCommand { get; }
    public RelayCommand RevertShelfGameFieldCommand { get; }
    public RelayCommand EnterOwnedPlatformEditModeCommand { get; }
    public RelayCommand CancelOwnedPlatformEditCommand { get; }
    public AsyncRelayCommand SaveOwnedPlatformEditCommand { get; }
    public RelayCommand RevertOwnedPlatformFieldCommand { get; }

    // ── Inline edit snapshots ────────────────────────────────────────────

    private sealed class ShelfGameEditSnapshot
    {
        /// <summary>
        /// Copy of every field the inline game editor can change, taken when edit mode starts and
        /// written back by Cancel. Model fields not listed here are not restored.
        /// </summary>
        public string? GenresOverride;
        public string? DeveloperOverride;
        public string? PublisherOverride;
        public DateTimeOffset? FirstReleaseDateOverride;
        public string? ThemesOverride;
        public string? GameModesOverride;
        public string? PlayerPerspectivesOverride;
        public string? SummaryOverride;
        public string? NameOverride;
        public long OwnedPlatformId;
        public string? OwnedPlatformName;
        public MediaType MediaType;
        public MediaFormat MediaFormat;
        public GameCompleteness Completeness;
        public GameCondition Condition;
        public PlayStatus PlayStatus;
        public int? UserRating;
        public LoanStatus LoanStatus;
        public string? PersonalNotes;
        public OwnershipStatus OwnershipStatus;
        public DateTimeOffset? DateAcquired;
        public decimal? PurchasePrice;
        public string Edition = "Standard";
        public double? IgdbRatingOverride;
        public double? AggregatedRatingOverride;
        public GameCategory? CategoryOverride;
        public GameReleaseStatus? ReleaseStatusOverride;
        public string? StorylineOverride;
        public string? FranchiseOverride;
        public string? KeywordsOverride;
        public string? AlternativeNamesOverride;
        public string? MultiplayerModesOverride;
        public string? AgeRatingsOverride;
        public string? RelatedTitlesOverride;
        /// <summary>
        /// Trivia and cast are copied into new lists of plain strings and tuples, so later edits to
        /// the model's entries cannot alter the snapshot.
        /// </summary>
        public List<string> Trivia = new();
        public List<(string Actor, string Character)> Cast = new();

        /// <summary>
        /// Trivia and cast are captured in the order that OrderedTrivia and OrderedCast return,
        /// which is the order they are rebuilt in on restore.
        /// </summary>
        public static ShelfGameEditSnapshot Capture(ShelfGame model) => new()
        {
            GenresOverride = model.GenresOverride,
            DeveloperOverride = model.DeveloperOverride,
            PublisherOverride = model.PublisherOverride,
            FirstReleaseDateOverride = model.FirstReleaseDateOverride,
            ThemesOverride = model.ThemesOverride,
            GameModesOverride = model.GameModesOverride,
            PlayerPerspectivesOverride = model.PlayerPerspectivesOverride,
            SummaryOverride = model.SummaryOverride,
            NameOverride = model.NameOverride,
            OwnedPlatformId = model.OwnedPlatformId,
            OwnedPlatformName = model.OwnedPlatformName,
            MediaType = model.MediaType,
            MediaFormat = model.MediaFormat,
            Completeness = model.Completeness,
            Condition = model.Condition,
            PlayStatus = model.PlayStatus,
            UserRating = model.UserRating,
            LoanStatus = model.LoanStatus,
            PersonalNotes = model.PersonalNotes,
            OwnershipStatus = model.OwnershipStatus,
            DateAcquired = model.DateAcquired,
            PurchasePrice = model.PurchasePrice,
            Edition = model.Edition,
            IgdbRatingOverride = model.IgdbRatingOverride,
            AggregatedRatingOverride = model.AggregatedRatingOverride,
            CategoryOverride = model.CategoryOverride,
            ReleaseStatusOverride = model.ReleaseStatusOverride,
            StorylineOverride = model.StorylineOverride,
            FranchiseOverride = model.FranchiseOverride,
            KeywordsOverride = model.KeywordsOverride,
            AlternativeNamesOverride = model.AlternativeNamesOverride,
            MultiplayerModesOverride = model.MultiplayerModesOverride,
            AgeRatingsOverride = model.AgeRatingsOverride,
            RelatedTitlesOverride = model.RelatedTitlesOverride,
            Trivia = AlbeRen.AlbeRenServices.FieldEditing.GameTriviaCastEditing.OrderedTrivia(model)
                .Select(t => t.Text).ToList(),
            Cast = AlbeRen.AlbeRenServices.FieldEditing.GameTriviaCastEditing.OrderedCast(model)
                .Select(a => (a.ActorName, a.CharacterName)).ToList()
        };

        /// <summary>
        /// Scalar fields are plain assignments. Trivia and cast entries are rebuilt by
        /// ReplaceTrivia and ReplaceCast from the captured values.
        /// </summary>
        public void RestoreTo(ShelfGame model)
        {
            model.GenresOverride = GenresOverride;
            model.DeveloperOverride = DeveloperOverride;
            model.PublisherOverride = PublisherOverride;
            model.FirstReleaseDateOverride = FirstReleaseDateOverride;
            model.ThemesOverride = ThemesOverride;
            model.GameModesOverride = GameModesOverride;
            model.PlayerPerspectivesOverride = PlayerPerspectivesOverride;
            model.SummaryOverride = SummaryOverride;
            model.NameOverride = NameOverride;
            model.OwnedPlatformId = OwnedPlatformId;
            model.OwnedPlatformName = OwnedPlatformName;
            model.MediaType = MediaType;
            model.MediaFormat = MediaFormat;
            model.Completeness = Completeness;
            model.Condition = Condition;
            model.PlayStatus = PlayStatus;
            model.UserRating = UserRating;
            model.LoanStatus = LoanStatus;
            model.PersonalNotes = PersonalNotes;
            model.OwnershipStatus = OwnershipStatus;
            model.DateAcquired = DateAcquired;
            model.PurchasePrice = PurchasePrice;
            model.Edition = Edition;
            model.IgdbRatingOverride = IgdbRatingOverride;
            model.AggregatedRatingOverride = AggregatedRatingOverride;
            model.CategoryOverride = CategoryOverride;
            model.ReleaseStatusOverride = ReleaseStatusOverride;
            model.StorylineOverride = StorylineOverride;
            model.FranchiseOverride = FranchiseOverride;
            model.KeywordsOverride = KeywordsOverride;
            model.AlternativeNamesOverride = AlternativeNamesOverride;
            model.MultiplayerModesOverride = MultiplayerModesOverride;
            model.AgeRatingsOverride = AgeRatingsOverride;
            model.RelatedTitlesOverride = RelatedTitlesOverride;
            AlbeRen.AlbeRenServices.FieldEditing.GameTriviaCastEditing.ReplaceTrivia(model, Trivia);
            AlbeRen.AlbeRenServices.FieldEditing.GameTriviaCastEditing.ReplaceCast(model, Cast);
        }
    }

    /// <summary>
    /// Same capture-and-restore pattern for the inline platform editor. It holds only scalar
    /// fields, so restoring needs no rebuilding.
    /// </summary>
    private sealed class OwnedPlatformEditSnapshot
    {
        public string? AbbreviationOverride;
        public string? AlternativeNameOverride;
        public int? GenerationOverride;
        public string? SummaryOverride;
        public PlatformCondition Condition;
        public DateTimeOffset? AcquisitionDate;
        public PlatformOwnershipStatus OwnershipStatus;
        public decimal? PurchasePrice;
        public string? FirmwareVersion;
        public string? StorageLocation;
        public string? PersonalNotes;
        public string Edition = "Standard";
        public PlatformCategory? CategoryOverride;
        public string? PlatformFamilyOverride;
        public string? WebsitesOverride;
        public string? CpuOverride;
        public string? GraphicsOverride;
        public string? MemoryOverride;
        public string? StorageOverride;
        public string? OsOverride;
        public string? OutputOverride;
        public string? ResolutionsOverride;
        public string? SoundOverride;
        public string? MediaOverride;
        public string? ConnectivityOverride;
        public string? MainManufacturerOverride;
        public string? CompaniesOverride;

        public static OwnedPlatformEditSnapshot Capture(OwnedPlatform model) => new()
        {
            AbbreviationOverride = model.AbbreviationOverride,
            AlternativeNameOverride = model.AlternativeNameOverride,
            GenerationOverride = model.GenerationOverride,
            SummaryOverride = model.SummaryOverride,
            Condition = model.Condition,
            AcquisitionDate = model.AcquisitionDate,
            OwnershipStatus = model.OwnershipStatus,
            PurchasePrice = model.PurchasePrice,
            FirmwareVersion = model.FirmwareVersion,
            StorageLocation = model.StorageLocation,
            PersonalNotes = model.PersonalNotes,
            Edition = model.Edition,
            CategoryOverride = model.CategoryOverride,
            PlatformFamilyOverride = model.PlatformFamilyOverride,
            WebsitesOverride = model.WebsitesOverride,
            CpuOverride = model.CpuOverride,
            GraphicsOverride = model.GraphicsOverride,
            MemoryOverride = model.MemoryOverride,
            StorageOverride = model.StorageOverride,
            OsOverride = model.OsOverride,
            OutputOverride = model.OutputOverride,
            ResolutionsOverride = model.ResolutionsOverride,
            SoundOverride = model.SoundOverride,
            MediaOverride = model.MediaOverride,
            ConnectivityOverride = model.ConnectivityOverride,
            MainManufacturerOverride = model.MainManufacturerOverride,
            CompaniesOverride = model.CompaniesOverride
        };

        public void RestoreTo(OwnedPlatform model)
        {
            model.AbbreviationOverride = AbbreviationOverride;
            model.AlternativeNameOverride = AlternativeNameOverride;
            model.GenerationOverride = GenerationOverride;
            model.SummaryOverride = SummaryOverride;
            model.Condition = Condition;
            model.AcquisitionDate = AcquisitionDate;
            model.OwnershipStatus = OwnershipStatus;
            model.PurchasePrice = PurchasePrice;
            model.FirmwareVersion = FirmwareVersion;
            model.StorageLocation = StorageLocation;
            model.PersonalNotes = PersonalNotes;
            model.Edition = Edition;
            model.CategoryOverride = CategoryOverride;
            model.PlatformFamilyOverride = PlatformFamilyOverride;
            model.WebsitesOverride = WebsitesOverride;
            model.CpuOverride = CpuOverride;
            model.GraphicsOverride = GraphicsOverride;
            model.MemoryOverride = MemoryOverride;
            model.StorageOverride = StorageOverride;
            model.OsOverride = OsOverride;
            model.OutputOverride = OutputOverride;
            model.ResolutionsOverride = ResolutionsOverride;
            model.SoundOverride = SoundOverride;
            model.MediaOverride = MediaOverride;
            model.ConnectivityOverride = ConnectivityOverride;
            model.MainManufacturerOverride = MainManufacturerOverride;
            model.CompaniesOverride = CompaniesOverride;
        }
    }

    /// <summary>
    /// Non-null only while the matching edit mode is on; save and cancel both clear it.
    /// </summary>
    private ShelfGameEditSnapshot? _shelfGameEditSnapshot;
    private OwnedPlatformEditSnapshot? _ownedPlatformEditSnapshot;

    /// <summary>
    /// Covers the first shelf load plus its cover loads. InitialShelfLoadTask completes earlier,
    /// right after the shelf itself is in place.
    /// </summary>
    public Task InitialLoadTask { get; }

    /// <summary>Completes after the first shelf load (<see cref="LoadShelfAsync"/> returns).</summary>
    public Task InitialShelfLoadTask => _initialShelfLoaded.Task;

    /// <summary>
    /// Only the game search and shelf services are required. Missing theme, help, update and stats
    /// services get default implementations, while a missing platform search, spine style or
    /// edition badge service leaves its feature inactive.
    /// </summary>
    public MainViewModel(
        IGameSearchService gameSearchService,
        IShelfService shelfService,
        string artworkCacheDir = "artwork",
        IConfiguration? configuration = null,
        IPlatformSearchService? platformSearchService = null,
        IPlatformThemeService? platformThemeService = null,
        IStatsService? statsService = null,
        IPlatformSpineStyleService? platformSpineStyleService = null,
        IHelpContentService? helpContentService = null,
        IEditionBadgeStyleService? editionBadgeStyleService = null,
        AlbeRen.AlbeRenServices.Updates.IUpdateCheckService? updateCheckService = null)
    {
        _gameSearchService = gameSearchService ?? throw new ArgumentNullException(nameof(gameSearchService));
        _platformSearchService = platformSearchService;
        _shelfService = shelfService ?? throw new ArgumentNullException(nameof(shelfService));
        _platformThemeService = platformThemeService ?? new PlatformThemeService();
        _platformSpineStyleService = platformSpineStyleService;
        _editionBadgeStyleService = editionBadgeStyleService;
        _helpContentService = helpContentService ?? new HelpContentService();
        _updateCheckService = updateCheckService
            ?? new AlbeRen.AlbeRenServices.Updates.UpdateCheckService();
        _configuration = configuration;

        _coverLoader = new AlbeRenWPF.Services.CoverArtLoader(artworkCacheDir);
        _shelfBackgroundTheme = _platformThemeService.DefaultPalette;

        // Statistics view
        var stats = statsService ?? new StatsService(_shelfService);
        Statistics = new StatisticsViewModel(stats, _coverLoader);

        // Restore view preference from settings
        if (Enum.TryParse<MainViewMode>(_configuration?["ViewPreferences:GameViewMode"], out var savedMode)
            && savedMode is MainViewMode.Shelf or MainViewMode.Grid or MainViewMode.List)
        {
            _viewMode = savedMode;
            _lastGameViewMode = _viewMode;
        }
        else if (_configuration != null && bool.TryParse(_configuration["ViewPreferences:IsShelfViewActive"], out var isShelf))
        {
            // Fall back to legacy bool setting
            _viewMode = isShelf ? MainViewMode.Shelf : MainViewMode.List;
            _lastGameViewMode = _viewMode;
        }

        SearchCommand = new AsyncRelayCommand(ExecuteSearchAsync,
            _ => !string.IsNullOrWhiteSpace(SearchQuery));

        SearchCommand.OnError = ex =>
        {
            StatusMessage = $"Search error: {ex.Message}";
        };

        // Refresh ignores panel filters and reloads the whole shelf, though it still honours a
        // committed name narrowing.
        RefreshShelfCommand = new AsyncRelayCommand(_ => LoadShelfAsync());
        RefreshShelfCommand.OnError = ex =>
        {
            StatusMessage = $"Error loading shelf: {ex.Message}";
        };

        // In platform view the parameter is ignored and an owned platform must be selected. In
        // game views either a game passed as the parameter or the current selection is enough.
        RemoveGameCommand = new AsyncRelayCommand(ExecuteRemoveGameOrPlatformAsync,
            param => IsPlatformViewMode
                ? HasOwnedPlatformSelection
                : param is ShelfGameViewModel || SelectedShelfGame != null);

        RemoveGameCommand.OnError = ex =>
        {
            StatusMessage = $"Error removing: {ex.Message}";
        };

        // Enabled by the selection that matches the view: a platform search result in platform
        // view, a game search result otherwise.
        AddGameCommand = new RelayCommand(_ =>
        {
            ExecuteAddGameOrPlatform();
        }, _ => IsPlatformViewMode ? SelectedPlatformSearchResult != null : SelectedSearchResult != null);

        CloseSearchCommand = new RelayCommand(_ =>
        {
            IsSearchPanelVisible = false;
            ClearSearchEmptyState();
        });

        // In shelf scope, clearing the text would schedule a delayed run, but
        // ApplyShelfSearchAsync cancels it and removes the narrowing at once. In IGDB scope Clear
        // only closes the results panel.
        ClearSearchCommand = new AsyncRelayCommand(async _ =>
        {
            SearchQuery = string.Empty;
            if (IsShelfSearchScope)
                await ApplyShelfSearchAsync();
            else
            {
                IsSearchPanelVisible = false;
                ClearSearchEmptyState();
            }
        });
        ClearSearchCommand.OnError = ex => StatusMessage = $"Search error: {ex.Message}";

        // Retries the same query with the platform filter cleared, which is the remedy the
        // empty-state text suggests.
        SearchAnyPlatformCommand = new AsyncRelayCommand(async _ =>
        {
            SearchPlatformFilter = string.Empty;
            await ExecuteSearchAsync();
        });
        SearchAnyPlatformCommand.OnError = ex => StatusMessage = $"Search error: {ex.Message}";

        // Switches to IGDB scope, which drops any shelf narrowing, then runs the query against
        // IGDB.
        SearchIgdbInsteadCommand = new AsyncRelayCommand(async _ =>
        {
            IsIgdbSearchScope = true;
            await ExecuteSearchAsync();
        });
        SearchIgdbInsteadCommand.OnError = ex => StatusMessage = $"Search error: {ex.Message}";

        ExitCommand = new RelayCommand(_ => Application.Current.Shutdown());

        ShowAboutCommand = new RelayCommand(_ => ShowAbout());

        ShowHelpTopicsCommand = new RelayCommand(_ => ExecuteShowHelpTopics());

        // Manual check. Unlike the launch check, it reports up-to-date and failed results.
        CheckForUpdatesCommand = new AsyncRelayCommand(_ => ExecuteCheckForUpdatesAsync(silent: false));
        CheckForUpdatesCommand.OnError = ex =>
        {
            StatusMessage = $"Update check failed: {ex.Message}";
        };

        CancelSearchCommand = new RelayCommand(_ => ExecuteCancelSearch());

        ShowSettingsCommand = new RelayCommand(_ => ExecuteShowSettings());

        // No OnError handler is needed, because ExecuteApplyFilterAsync catches and reports its
        // own errors.
        ApplyFilterCommand = new AsyncRelayCommand(_ => ExecuteApplyFilterAsync());

        ClearFilterCommand = new RelayCommand(_ => ExecuteClearFilter());

        SetSortFieldCommand = new RelayCommand(param => ExecuteSetSortField(param));

        ConfirmPlatformSelectionCommand = new AsyncRelayCommand(ExecuteConfirmPlatformSelectionAsync);
        ConfirmPlatformSelectionCommand.OnError = ex =>
        {
            StatusMessage = $"Error adding game: {ex.Message}";
        };

        CancelPlatformSelectionCommand = new RelayCommand(_ => ExecuteCancelPlatformSelection());

        OpenAddCustomGameCommand = new RelayCommand(_ => ExecuteOpenAddCustomGameDialog());

        AddPlatformToCollectionCommand = new AsyncRelayCommand(_ => ExecuteAddPlatformToCollectionAsync(),
            _ => SelectedPlatformSearchResult != null);
        AddPlatformToCollectionCommand.OnError = ex =>
        {
            StatusMessage = $"Error adding platform: {ex.Message}";
        };

        ToggleViewModeCommand = new RelayCommand(_ =>
        {
            IsPlatformViewMode = !IsPlatformViewMode;
        });

        RemoveOwnedPlatformCommand = new AsyncRelayCommand(_ => ExecuteRemoveOwnedPlatformAsync(),
            _ => HasOwnedPlatformSelection);
        RemoveOwnedPlatformCommand.OnError = ex =>
        {
            StatusMessage = $"Error: {ex.Message}";
        };

        // Enter is disabled while already editing, so a second press cannot overwrite the snapshot
        // with already-edited values.
        EnterShelfGameEditModeCommand = new RelayCommand(_ => ExecuteEnterShelfGameEditMode(),
            _ => SelectedShelfGame != null && !IsShelfGameEditMode);

        CancelShelfGameEditCommand = new RelayCommand(_ => CancelShelfGameEditInternal());

        SaveShelfGameEditCommand = new AsyncRelayCommand(_ => ExecuteSaveShelfGameEditAsync(),
            _ => IsShelfGameEditMode && SelectedShelfGame != null);
        SaveShelfGameEditCommand.OnError = ex => StatusMessage = $"Error saving: {ex.Message}";

        // The field name arrives as the command parameter. A non-string parameter becomes null and
        // is ignored.
        RevertShelfGameFieldCommand = new RelayCommand(param => ExecuteRevertShelfGameField(param as string));

        EnterOwnedPlatformEditModeCommand = new RelayCommand(_ => ExecuteEnterOwnedPlatformEditMode(),
            _ => SelectedOwnedPlatform != null && !IsOwnedPlatformEditMode);

        CancelOwnedPlatformEditCommand = new RelayCommand(_ => CancelOwnedPlatformEditInternal());

        SaveOwnedPlatformEditCommand = new AsyncRelayCommand(_ => ExecuteSaveOwnedPlatformEditAsync(),
            _ => IsOwnedPlatformEditMode && SelectedOwnedPlatform != null);
        SaveOwnedPlatformEditCommand.OnError = ex => StatusMessage = $"Error saving: {ex.Message}";

        RevertOwnedPlatformFieldCommand = new RelayCommand(param => ExecuteRevertOwnedPlatformField(param as string));

        ViewGamesOnPlatformCommand = new RelayCommand(_ => ExecuteViewGamesOnPlatform(),
            _ => HasOwnedPlatformSelection);

        FilterByPlatformCommand = new RelayCommand(param => ExecuteFilterByPlatform(param as string));
        FilterByMediaTypeCommand = new RelayCommand(param => ExecuteFilterByMediaType(param as string));
        FilterByMediaFormatCommand = new RelayCommand(param => ExecuteFilterByMediaFormat(param as string));
        FilterByCompletenessCommand = new RelayCommand(param => ExecuteFilterByCompleteness(param as string));
        FilterByGenreCommand = new RelayCommand(param => ExecuteFilterByGenre(param as string));
        FilterByEditionCommand = new RelayCommand(param => ExecuteFilterByEdition(param as string));
        FilterByPlayStatusCommand = new RelayCommand(param => ExecuteFilterByPlayStatus(param as string));
        FilterByLoanStatusCommand = new RelayCommand(param => ExecuteFilterByLoanStatus(param as string));
        FilterByReleaseDecadeCommand = new RelayCommand(param => ExecuteFilterByReleaseDecade(param as string));
        // Statistics items reuse these commands. Clicking a breakdown entry leaves the statistics
        // view and filters the shelf by that value, with each handler parsing the string parameter
        // it receives.
        Statistics.GetCategory(StatCategoryKind.Platform).ItemCommand = FilterByPlatformCommand;
        Statistics.GetCategory(StatCategoryKind.MediaType).ItemCommand = FilterByMediaTypeCommand;
        Statistics.GetCategory(StatCategoryKind.MediaFormat).ItemCommand = FilterByMediaFormatCommand;
        Statistics.GetCategory(StatCategoryKind.Completeness).ItemCommand = FilterByCompletenessCommand;
        Statistics.GetCategory(StatCategoryKind.Genre).ItemCommand = FilterByGenreCommand;
        Statistics.GetCategory(StatCategoryKind.Edition).ItemCommand = FilterByEditionCommand;
        Statistics.GetCategory(StatCategoryKind.PlayStatus).ItemCommand = FilterByPlayStatusCommand;
        Statistics.GetCategory(StatCategoryKind.LoanStatus).ItemCommand = FilterByLoanStatusCommand;
        Statistics.GetCategory(StatCategoryKind.ReleaseDecade).ItemCommand = FilterByReleaseDecadeCommand;

        SetCustomPlatformLogoCommand = new AsyncRelayCommand(_ => ExecuteSetCustomPlatformLogoAsync(),
            _ => HasOwnedPlatformSelection);

        SetCustomPlatformLogoCommand.OnError = ex =>
        {
            StatusMessage = $"Error setting custom logo: {ex.Message}";
        };

        // The remove commands are enabled only when the selected platform actually uses a custom
        // logo or a console photo.
        RemoveCustomPlatformLogoCommand = new AsyncRelayCommand(_ => ExecuteRemoveCustomPlatformLogoAsync(),
            _ => HasOwnedPlatformSelection && SelectedOwnedPlatform?.UseCustomLogo == true);

        RemoveCustomPlatformLogoCommand.OnError = ex =>
        {
            StatusMessage = $"Error removing custom logo: {ex.Message}";
        };

        SetConsolePhotoCommand = new AsyncRelayCommand(_ => ExecuteSetConsolePhotoAsync(),
            _ => HasOwnedPlatformSelection);

        SetConsolePhotoCommand.OnError = ex =>
        {
            StatusMessage = $"Error setting console photo: {ex.Message}";
        };

        RemoveConsolePhotoCommand = new AsyncRelayCommand(_ => ExecuteRemoveConsolePhotoAsync(),
            _ => HasOwnedPlatformSelection && SelectedOwnedPlatform?.UseConsolePhoto == true);

        RemoveConsolePhotoCommand.OnError = ex =>
        {
            StatusMessage = $"Error removing console photo: {ex.Message}";
        };

        SetCustomArtworkCommand = new AsyncRelayCommand(ExecuteSetCustomArtworkAsync,
            param => param is ShelfGameViewModel || SelectedShelfGame != null);

        SetCustomArtworkCommand.OnError = ex =>
        {
            StatusMessage = $"Error setting custom artwork: {ex.Message}";
        };

        // Enabled only when the target game, whether passed in or currently selected, uses custom
        // artwork.
        RemoveCustomArtworkCommand = new AsyncRelayCommand(ExecuteRemoveCustomArtworkAsync,
            param => (param is ShelfGameViewModel g && g.UseCustomArtwork) || (SelectedShelfGame?.UseCustomArtwork == true));

        RemoveCustomArtworkCommand.OnError = ex =>
        {
            StatusMessage = $"Error removing custom artwork: {ex.Message}";
        };

        ViewDetailsCommand = new RelayCommand(param => ExecuteViewDetails(param),
            param => true);

        ViewArtworkCommand = new AsyncRelayCommand(ExecuteViewArtworkAsync,
            param => param is ShelfGameViewModel || SelectedShelfGame != null);

        ViewArtworkCommand.OnError = ex =>
        {
            StatusMessage = $"Error viewing artwork: {ex.Message}";
        };

        OpenShelfStyleManagerCommand = new RelayCommand(_ => ExecuteOpenShelfStyleManager());

        // Toggles between Shelf and List. From Grid, IsShelfView reads false, so the toggle goes
        // to Shelf.
        ToggleShelfViewCommand = new RelayCommand(_ => IsShelfView = !IsShelfView);

        ToggleDetailPanelCommand = new RelayCommand(_ => IsDetailPanelVisible = !IsDetailPanelVisible);

        InspectGameCommand = new RelayCommand(param => ExecuteInspectGame(param));

        DismissInspectCommand = new RelayCommand(_ => ExecuteDismissInspect(),
            _ => IsInspecting);

        // Backup & restore
        ExportCommand = new AsyncRelayCommand(_ => ExecuteExportAsync());
        ExportCommand.OnError = ex => StatusMessage = $"Export failed: {ex.Message}";

        ImportCommand = new AsyncRelayCommand(_ => ExecuteImportAsync());
        ImportCommand.OnError = ex => StatusMessage = $"Import failed: {ex.Message}";

        // A parameter that is not a boxed long becomes id 0.
        ViewTopRatedGameCommand = new AsyncRelayCommand(param =>
            ExecuteViewTopRatedGameAsync(param as long? ?? 0));
        Statistics.GetCategory(StatCategoryKind.TopRated).ItemCommand = ViewTopRatedGameCommand;

        // The constructor starts the first load without awaiting it; callers that need the data
        // await InitialLoadTask or InitialShelfLoadTask. The two style loads are also started and
        // left running.
        InitialLoadTask = LoadInitialShelfAsync();
        LoadSpineStyleOverridesAsync();
        LoadEditionBadgeStyleOverridesAsync();
    }

    private async Task LoadInitialShelfAsync()
    {
        try
        {
            await LoadShelfAsync();
        }
        catch (Exception ex)
        {
            // On failure the method returns before the cover wait, but the finally block still
            // completes InitialShelfLoadTask.
            StatusMessage = $"Error loading shelf: {ex.Message}";
            return;
        }
        finally
        {
            // Placed in finally so InitialShelfLoadTask completes even when the load throws, which
            // releases anything awaiting it.
            _initialShelfLoaded.TrySetResult();
        }

        // Cover loads run fire-and-forget from LoadShelfAsync; wait for any that are still in flight.
        try
        {
            await _lastCoverLoadTask;
        }
        catch
        {
            // Per-cover failures are handled in CoverArtLoader
        }
    }

    /// <summary>
    /// Overrides are stored statically on ShelfGameViewModel, so view models created before they
    /// arrive must refresh themselves; the loops do that for the current games and platforms. It
    /// also runs again when the style manager saves a spine style.
    /// </summary>
    private async Task LoadSpineStyleOverridesAsync()
    {
        if (_platformSpineStyleService == null) return;
        ShelfGameViewModel.SetSpineStyleOverrides(await _platformSpineStyleService.LoadAllAsync());
        foreach (var game in ShelfGames)
            game.RefreshPlatformBadge();
        foreach (var p in OwnedPlatformsView)
            p.RefreshBackdrop();
    }

    private async Task LoadEditionBadgeStyleOverridesAsync()
    {
        if (_editionBadgeStyleService == null) return;
        // Same pattern for edition badges. Only game view models show them, so platforms are not
        // refreshed.
        ShelfGameViewModel.SetEditionBadgeStyleOverrides(await _editionBadgeStyleService.LoadAllAsync());
        foreach (var game in ShelfGames)
            game.RefreshEditionBadge();
    }

    /// <summary>
    /// Row views are sorted separately from the master view because each ShelfRowViewModel exposes
    /// its own GamesView.
    /// </summary>
    private void ApplySort()
    {
        var propertyName = GetSortPropertyName(SelectedSortField);
        var direction = SortDescending ? ListSortDirection.Descending : ListSortDirection.Ascending;

        // Sort the master view
        ShelfGamesView.SortDescriptions.Clear();
        ShelfGamesView.SortDescriptions.Add(new SortDescription(propertyName, direction));

        // Sort each per-platform row view
        foreach (var row in ShelfRows)
        {
            row.GamesView.SortDescriptions.Clear();
            row.GamesView.SortDescriptions.Add(new SortDescription(propertyName, direction));
        }
    }

    /// <summary>
    /// Handles list-view header clicks. The same column flips direction and a new column starts
    /// ascending, so Rating, Rating, Name gives UserRating ascending, then descending, then Name
    /// ascending. Only the master view is sorted, and the next ApplySort, from a sort-field change
    /// or a shelf reload, replaces it.
    /// </summary>
    public void SortByColumn(string columnHeader)
    {
        var sortField = columnHeader switch
        {
            "Name" => "Name",
            "Platform" => "OwnedPlatformName",
            "Genre" => "Genre",
            "Status" => "PlayStatus",
            "Rating" => "UserRating",
            "Released" => "FirstReleaseDate",
            _ => null
        };

        if (sortField == null) return;

        if (_listViewSortColumn == sortField)
        {
            _listViewSortDirection = _listViewSortDirection == ListSortDirection.Ascending
                ? ListSortDirection.Descending
                : ListSortDirection.Ascending;
        }
        else
        {
            _listViewSortColumn = sortField;
            _listViewSortDirection = ListSortDirection.Ascending;
        }

        ShelfGamesView.SortDescriptions.Clear();
        ShelfGamesView.SortDescriptions.Add(new SortDescription(sortField, _listViewSortDirection));
    }

    /// <summary>
    /// Maps sort-menu labels to ShelfGameViewModel property names. Any unmatched label sorts by
    /// Name.
    /// </summary>
    private string GetSortPropertyName(string sortField) => sortField switch
    {
        "Release Date" => "FirstReleaseDate",
        "Date Added" => "DateAdded",
        "Rating" => "UserRating",
        "Genre" => "Genre",
        "Platform" => "OwnedPlatformName",
        "Loan Status" => "LoanStatus",
        "Play Status" => "PlayStatus",
        "Media Type" => "MediaType",
        "Media Format" => "MediaFormat",
        "Completeness" => "Completeness",
        "Condition" => "Condition",
        "Ownership" => "OwnershipStatus",
        "Edition" => "Edition",
        _ => "Name"
    };

    /// <summary>
    /// Rebuilds ShelfRows from scratch out of ShelfGames. It nulls SelectedShelfGame through the
    /// setter, so the detail panel empties and any pending game edit is reverted; callers that want
    /// a selection set it afterwards.
    /// </summary>
    private void RegroupGames()
    {
        ShelfRows.Clear();
        SelectedShelfGame = null;

        if (ShelfGames.Count == 0)
        {
            HasShelfGames = false;
            ShelfBackgroundTheme = _platformThemeService.DefaultPalette;
            return;
        }

        // Blank names are skipped and names differing only in case count as one. So two games on
        // "X" plus one game with no platform give one distinct name and X's palette.
        var distinctPlatforms = ShelfGames
            .Select(g => g.OwnedPlatformName)
            .Where(name => !string.IsNullOrWhiteSpace(name))
            .Distinct(System.StringComparer.OrdinalIgnoreCase)
            .ToList();

        ShelfBackgroundTheme = distinctPlatforms.Count == 1
            ? _platformThemeService.GetPalette(distinctPlatforms[0])
            : _platformThemeService.DefaultPalette;

        // Keys are the platform name or the genre, with "Unknown" for null, or a single "All
        // Games" group. Rows come out in key order under the default string comparer, and only
        // platform rows get a platform palette.
        IEnumerable<IGrouping<string, ShelfGameViewModel>> groups = ShelfGrouping switch
        {
            ShelfGrouping.ByPlatform => ShelfGames.GroupBy(g => g.OwnedPlatformName ?? "Unknown"),
            ShelfGrouping.ByGenre => ShelfGames.GroupBy(g => g.Genre ?? "Unknown"),
            _ => ShelfGames.GroupBy(_ => "All Games")
        };

        foreach (var group in groups.OrderBy(g => g.Key))
        {
            var row = new ShelfRowViewModel(group.Key)
            {
                Theme = ShelfGrouping == ShelfGrouping.ByPlatform
                    ? _platformThemeService.GetPalette(group.Key)
                    : _platformThemeService.DefaultPalette
            };
            foreach (var item in group)
            {
                row.Games.Add(item);
                // Apply the same sort for each per-platform view
                if (row.GamesView != null)
                {
                    row.GamesView.SortDescriptions.Clear();
                    var propertyName = GetSortPropertyName(SelectedSortField);
                    var direction = SortDescending ? ListSortDirection.Descending : ListSortDirection.Ascending;
                    row.GamesView.SortDescriptions.Add(new SortDescription(propertyName, direction));
                }
            }
            ShelfRows.Add(row);
        }

        // Always true at this point, because a non-empty ShelfGames yields at least one group.
        HasShelfGames = ShelfRows.Count > 0;
    }

    /// <summary>
    /// Loads the shelf honouring only the name narrowing; panel filters are not applied. Exceptions
    /// propagate to the caller after IsBusy is reset.
    /// </summary>
    private async Task LoadShelfAsync()
    {
        IsBusy = true;
        StatusMessage = "Loading shelf...";

        try
        {
            var games = _activeShelfNameFilter != null
                ? await _shelfService.GetFilteredAsync(new ShelfFilter { NameContains = _activeShelfNameFilter })
                : await _shelfService.LoadShelfAsync();

            ShelfGames.Clear();
            var coverTasks = new List<Task>();

            foreach (var game in games)
            {
                var vm = new ShelfGameViewModel(game);
                ShelfGames.Add(vm);
                // Each cover load starts at once and is not awaited. The combined task is kept in
                // _lastCoverLoadTask.
                coverTasks.Add(_coverLoader.LoadCoverAsync(vm));
            }

            _lastCoverLoadTask = Task.WhenAll(coverTasks);

            OnPropertyChanged(nameof(ShelfGameCount));
            StatusMessage = $"Shelf loaded — {ShelfGames.Count} game(s)";
            // Sorting first orders the master view. Regrouping then gives each new row view the
            // same sort and also clears the selection.
            ApplySort();
            RegroupGames();
            UpdateShelfSearchSummary();

            // Load filter dropdown options
            await LoadFilterOptionsAsync();
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Routes one search request. Shelf scope narrows locally, a Platforms search goes to
    /// ExecuteSearchPlatformsAsync, and only an IGDB game search reaches the code below.
    /// </summary>
    private async Task ExecuteSearchAsync(object? _ = null)
    {
        if (string.IsNullOrWhiteSpace(SearchQuery))
            return;

        if (IsShelfSearchScope)
        {
            await ApplyShelfSearchAsync();
            return;
        }

        if (SearchType == "Platforms")
        {
            await ExecuteSearchPlatformsAsync();
            return;
        }

        // Cancel any existing search
        _searchCancellationTokenSource?.Cancel();
        // Each search owns its source while the field tracks only the newest, so an older search
        // that resumes late still sees its own cancellation.
        var searchCancellation = new CancellationTokenSource();
        _searchCancellationTokenSource = searchCancellation;

        IsBusy = true;
        ClearSearchEmptyState();
        var platformText = SearchPlatformFilter?.Trim();
        StatusMessage = string.IsNullOrEmpty(platformText)
            ? $"Searching for \"{SearchQuery}\"..."
            : $"Searching for \"{SearchQuery}\" on {platformText}...";

        try
        {
            // Resolve a platform-id filter first. A typed name with no matching IGDB platform
            // returns no results, so the empty-state guidance can point the user at the fix.
            IGDBGame[] results;
            if (string.IsNullOrEmpty(platformText))
            {
                results = await _gameSearchService.SearchGamesByTitleAsync(SearchQuery, 20, 0);
            }
            else
            {
                // With no platform search service, resolved stays null and any typed platform ends
                // in the "Platform not found" state.
                var resolved = _platformSearchService is null
                    ? null
                    : await _platformSearchService.ResolveByNameAsync(platformText);
                if (resolved?.Id is null)
                {
                    // Both result lists are cleared so stale results do not sit behind the
                    // empty-state message.
                    SearchResults.Clear();
                    PlatformSearchResults.Clear();
                    IsShowingPlatformSearchResults = false;
                    ShowSearchEmptyState(
                        "Platform not found",
                        $"IGDB has no platform named “{platformText}”. Check the spelling or search any platform.");
                    StatusMessage = $"No IGDB platform named \"{platformText}\" was found.";
                    return;
                }
                results = await _gameSearchService.SearchGamesByTitleOnPlatformAsync(
                    SearchQuery, resolved.Id.Value, 20, 0);
            }

            // Cancellation is detected only after the service call returns. This happens through
            // ExecuteCancelSearch or a newer search, which cancel this search's own source.
            if (searchCancellation.Token.IsCancellationRequested)
            {
                StatusMessage = "Search cancelled.";
                SearchResults.Clear();
                return;
            }

            SearchResults.Clear();
            PlatformSearchResults.Clear();
            IsShowingPlatformSearchResults = false;

            foreach (var game in results)
            {
                var vm = new SearchResultViewModel(game);
                SearchResults.Add(vm);
                // Each result's cover loads in the background.
                _ = _coverLoader.LoadSearchCoverAsync(vm);
            }

            // The panel opens even with zero results so the empty state can show.
            IsSearchPanelVisible = true;
            if (SearchResults.Count == 0)
            {
                ShowSearchEmptyState(
                    "No games found",
                    string.IsNullOrEmpty(platformText)
                        ? $"Nothing on IGDB matched “{SearchQuery}”. Check the spelling or try fewer words."
                        : $"Nothing on IGDB matched “{SearchQuery}” for {platformText}. Check the spelling, try fewer words, or search any platform.");
            }
            StatusMessage = !string.IsNullOrEmpty(platformText)
                ? $"Found {SearchResults.Count} result(s) for \"{SearchQuery}\" on {platformText}"
                : $"Found {SearchResults.Count} result(s) for \"{SearchQuery}\"";
        }
        catch (OperationCanceledException)
        {
            StatusMessage = "Search cancelled.";
            SearchResults.Clear();
        }
        finally
        {
            // The field is cleared on every exit path, so ExecuteCancelSearch does nothing once no
            // search is in flight; a search that a newer one replaced leaves it to the newer one.
            if (_searchCancellationTokenSource == searchCancellation)
            {
                IsBusy = false;
                _searchCancellationTokenSource = null;
            }
        }
    }

    /// <summary>
    /// Shares _searchCancellationTokenSource with the game search, so starting either kind cancels
    /// whichever search is in flight.
    /// </summary>
    private async Task ExecuteSearchPlatformsAsync()
    {
        if (_platformSearchService == null)
        {
            StatusMessage = "Platform search service not available.";
            return;
        }

        // Cancel any existing search
        _searchCancellationTokenSource?.Cancel();
        var searchCancellation = new CancellationTokenSource();
        _searchCancellationTokenSource = searchCancellation;

        IsBusy = true;
        ClearSearchEmptyState();
        StatusMessage = $"Searching platforms for \"{SearchQuery}\"...";

        try
        {
            var results = await _platformSearchService.SearchPlatformsByNameAsync(SearchQuery, 20, 0);

            // A cancelled platform search returns before touching the lists, so the results
            // already on screen stay.
            if (searchCancellation.Token.IsCancellationRequested)
            {
                StatusMessage = "Search cancelled.";
                return;
            }

            SearchResults.Clear();
            PlatformSearchResults.Clear();
            // Cleared through the setter so the detail flags refresh for the emptied list.
            SelectedPlatformSearchResult = null;
            IsShowingPlatformSearchResults = true;

            // Expand each Platform into version rows (one row per platform_version).
            foreach (var platform in results)
            {
                // Each platform expands to one row per version, ordered by version name. A
                // platform with three versions yields three rows and one with none yields a single
                // platform row, so the status count is of rows, not platforms.
                var versions = platform.Versions?.Values?.OrderBy(v => v.Name).ToList();
                if (versions != null && versions.Count > 0)
                {
                    foreach (var version in versions)
                        PlatformSearchResults.Add(new PlatformSearchResultViewModel(platform, version));
                }
                else
                {
                    PlatformSearchResults.Add(new PlatformSearchResultViewModel(platform));
                }
            }

            IsSearchPanelVisible = true;
            if (PlatformSearchResults.Count == 0)
            {
                ShowSearchEmptyState(
                    "No platforms found",
                    $"Nothing on IGDB matched “{SearchQuery}”. Check the spelling or try fewer words.");
            }
            StatusMessage = $"Found {PlatformSearchResults.Count} platform version(s) for \"{SearchQuery}\"";
        }
        catch (OperationCanceledException)
        {
            StatusMessage = "Search cancelled.";
            PlatformSearchResults.Clear();
        }
        finally
        {
            if (_searchCancellationTokenSource == searchCancellation)
            {
                IsBusy = false;
                _searchCancellationTokenSource = null;
            }
        }
    }

    private async Task ExecuteRemoveAsync(object? param)
    {
        // Use parameter if provided, otherwise use SelectedShelfGame
        if (param is ShelfGameViewModel gameViewModel)
        {
            // A game passed as the parameter becomes the selection through the setter, so other
            // selections are cleared and any pending edit is reverted before the prompt.
            SelectedShelfGame = gameViewModel;
        }

        if (SelectedShelfGame == null)
            return;

        var result = MessageBox.Show($"Remove \"{SelectedShelfGame.Name}\" from your shelf?",
            "Confirm Remove", MessageBoxButton.YesNo, MessageBoxImage.Question);

        if (result != MessageBoxResult.Yes) return;

        // On success the view model is removed from ShelfGames before the selection is cleared,
        // since Remove needs the selected instance. The shelf is then regrouped locally instead of
        // reloaded.
        var success = await _shelfService.RemoveGameFromShelfAsync(SelectedShelfGame.Id);
        if (success)
        {
            ShelfGames.Remove(SelectedShelfGame);
            SelectedShelfGame = null;
            OnPropertyChanged(nameof(ShelfGameCount));
            RegroupGames();
            StatusMessage = "Game removed from shelf";
        }
        else
        {
            StatusMessage = "Game not found on shelf";
        }
    }

    private void ExecuteAddGame()
    {
        if (SelectedSearchResult == null) return;

        try
        {
            // Pre-populate platform selection list BEFORE showing the dialog. Always show the dialog
            // once, even when the catalog lists only one platform — confirmation is the point.
            var platforms = SelectedSearchResult.IgdbGame.Platforms?.Values?.ToList()
                            ?? new List<IGDBPlatform>();

            // Zero catalog platforms: a single "Unknown" entry with id 0 is preselected and the
            // picker list is hidden.
            if (platforms.Count == 0)
            {
                // No platform info available - show dialog with Unknown option pre-selected
                PopulatePlatformSelection(
                    new List<(long Id, string Name)> { (0, "Unknown") },
                    autoSelect: true);
                IsShowingPlatformPickerList = false;
                IsShowingPlatformSelection = true;
                return;
            }

            // One platform is preselected with the list hidden. Several platforms are all listed
            // unselected, so the user must tick at least one.
            if (platforms.Count == 1)
            {
                var only = platforms[0];
                PopulatePlatformSelection(
                    [ (only.Id ?? 0, only.Name ?? "Unknown") ],
                    autoSelect: true);
                IsShowingPlatformPickerList = false;
            }
            else
            {
                PopulatePlatformSelection(platforms);
                IsShowingPlatformPickerList = true;
            }

            IsShowingPlatformSelection = true;
        }
        catch (Exception ex)
        {
            AlbeRenWPF.Services.UnhandledExceptionHandler.Current.LogOnly(ex);
            StatusMessage = $"Error preparing to add game: {ex.Message}";
        }
    }

    /// <summary>
    /// Builds picker rows from IGDB platforms, starting unselected. A missing id becomes 0 and a
    /// missing name becomes "Unknown".
    /// </summary>
    private void PopulatePlatformSelection(List<IGDBPlatform> igdbPlatforms)
    {
        PlatformSelectionItems.Clear();
        foreach (var platform in igdbPlatforms)
        {
            PlatformSelectionItems.Add(new PlatformSelectionItem
            {
                Id = platform.Id ?? 0,
                Name = platform.Name ?? "Unknown",
                IsSelected = false
            });
        }
    }

    /// <summary>
    /// Tuple overload, used when the rows should start selected.
    /// </summary>
    private void PopulatePlatformSelection(List<(long Id, string Name)> platforms, bool autoSelect)
    {
        PlatformSelectionItems.Clear();
        foreach (var (id, name) in platforms)
        {
            PlatformSelectionItems.Add(new PlatformSelectionItem
            {
                Id = id,
                Name = name,
                IsSelected = autoSelect
            });
        }
    }

    /// <summary>
    /// Collects every ticked row; with none ticked it stops and leaves the picker open. After the
    /// add, the picker closes and the add options return to their defaults even if the add failed,
    /// because AddGameAndRefreshAsync handles its own errors.
    /// </summary>
    private async Task ExecuteConfirmPlatformSelectionAsync(object? _)
    {
        var selectedPairs = PlatformSelectionItems
            .Where(p => p.IsSelected)
            .Select(p => (p.Id, p.Name))
            .ToList();

        if (selectedPairs.Count == 0)
        {
            StatusMessage = "Select at least one platform";
            return;
        }

        await AddGameAndRefreshAsync(selectedPairs, SelectedMediaType, SelectedMediaFormat, SelectedEdition, SelectedCompleteness, SelectedCondition);

        IsShowingPlatformSelection = false;
        IsShowingPlatformPickerList = false;
        SelectedMediaType = "Physical";
        SelectedMediaFormat = "Unknown";
        SelectedCompleteness = "Unknown";
        SelectedCondition = "Unknown";
        SelectedEdition = "Standard";
    }

    /// <summary>
    /// Unlike confirm, cancel also clears the picker rows.
    /// </summary>
    private void ExecuteCancelPlatformSelection()
    {
        IsShowingPlatformSelection = false;
        IsShowingPlatformPickerList = false;
        PlatformSelectionItems.Clear();
        SelectedMediaType = "Physical";
        SelectedMediaFormat = "Unknown";
        SelectedCompleteness = "Unknown";
        SelectedCondition = "Unknown";
        SelectedEdition = "Standard";
    }

    /// <summary>
    /// Adds the selected search result once per chosen platform. Option strings are parsed
    /// case-insensitively into enums with Unknown as the fallback, and a blank edition becomes
    /// "Standard". An InvalidOperationException counts that platform as already on the shelf and
    /// the loop continues; any other exception ends the whole add and is logged.
    /// </summary>
    private async Task AddGameAndRefreshAsync(List<(long Id, string Name)> platformsToAdd, string mediaType, string mediaFormat, string edition = "Standard", string completeness = "Unknown", string condition = "Unknown")
    {
        try
        {
            var game = SelectedSearchResult!.IgdbGame;

            var parsedMediaType = Enum.TryParse<MediaType>(mediaType, ignoreCase: true, out var mt) ? mt : MediaType.Unknown;
            var parsedMediaFormat = Enum.TryParse<MediaFormat>(mediaFormat, ignoreCase: true, out var mf) ? mf : MediaFormat.Unknown;
            var parsedCompleteness = Enum.TryParse<GameCompleteness>(completeness, ignoreCase: true, out var gc) ? gc : GameCompleteness.Unknown;
            var parsedCondition = Enum.TryParse<GameCondition>(condition, ignoreCase: true, out var gco) ? gco : GameCondition.Unknown;
            var normalizedEdition = string.IsNullOrWhiteSpace(edition) ? "Standard" : edition;

            var addedCount = 0;
            var skippedPlatforms = new List<string>();

            foreach (var (platformIgdbId, platformName) in platformsToAdd)
            {
                try
                {
                    await _shelfService.AddGameToShelfAsync(
                        game, platformIgdbId, platformName,
                        parsedMediaType, parsedMediaFormat, normalizedEdition, parsedCompleteness, parsedCondition);
                    addedCount++;
                }
                catch (InvalidOperationException)
                {
                    skippedPlatforms.Add(platformName);
                }
            }

            // For example, three chosen platforms with one already present gives "Added for 2
            // platforms. Already on shelf for: " followed by that platform. With exactly one add
            // and no skips, platformsToAdd holds only that entry, so its name is the one shown.
            if (addedCount > 0 && skippedPlatforms.Count == 0)
                StatusMessage = addedCount == 1
                    ? $"\"{SelectedSearchResult.Name}\" added to shelf for {platformsToAdd[0].Name}"
                    : $"\"{SelectedSearchResult.Name}\" added to shelf for {addedCount} platform(s)";
            else if (addedCount > 0 && skippedPlatforms.Count > 0)
            {
                var skippedList = string.Join(", ", skippedPlatforms);
                StatusMessage = $"Added for {(addedCount == 1 ? addedCount + " platform" : addedCount + " platforms")}. Already on shelf for: {skippedList}";
            }
            else if (addedCount == 0 && skippedPlatforms.Count > 0)
            {
                var skippedList = string.Join(", ", skippedPlatforms);
                StatusMessage = $"\"{SelectedSearchResult.Name}\" is already on shelf for: {skippedList}";
            }

            // The shelf reloads only when something was added, and the cover copy to disk is not
            // awaited.
            if (addedCount > 0)
            {
                // Immediately cache the search cover image so it's available when shelf loads
                if (!string.IsNullOrWhiteSpace(SelectedSearchResult.CoverImageId))
                    _coverLoader.CacheSearchCoverToDiskAsync(SelectedSearchResult.CoverImageId);

                await LoadShelfAsync();
            }
        }
        catch (Exception ex)
        {
            AlbeRenWPF.Services.UnhandledExceptionHandler.Current.LogOnly(ex);
            StatusMessage = $"Error adding game: {ex.Message}";
        }
    }

    /// <summary>
    /// Returns the entry assembly's informational version, or "Unknown" when the assembly or its
    /// attribute is missing.
    /// </summary>
    internal static string GetCurrentVersion()
        => Assembly.GetEntryAssembly()
            ?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()
            ?.InformationalVersion ?? "Unknown";

    private void ShowAbout()
    {
        // Credentials count as configured only when both client id and secret are non-blank.
        // Without a settings path, the About view gets no settings helper and an empty data
        // folder.
        var settings = string.IsNullOrEmpty(App.AppsettingsPath)
            ? null
            : new AlbeRen.AlbeRenServices.Configuration.ConfigurationPersistenceHelper(App.AppsettingsPath);
        var credentialsConfigured = settings != null
            && !string.IsNullOrWhiteSpace(settings.GetClientId())
            && !string.IsNullOrWhiteSpace(settings.GetClientSecret());
        var dataFolder = !string.IsNullOrEmpty(App.AppsettingsPath)
            ? Path.GetDirectoryName(App.AppsettingsPath) ?? ""
            : "";

        // The dialog gets a factory that receives a host and builds the About view model around
        // it.
        var dialog = new AlbeRenWPF.Views.AboutDialog(host =>
            new AboutViewModel(
                _updateCheckService,
                settings,
                host,
                GetCurrentVersion(),
                dataFolder,
                credentialsConfigured))
        {
            Owner = Application.Current?.MainWindow,
            WindowStartupLocation = WindowStartupLocation.CenterOwner
        };
        dialog.ShowDialog();
    }

    /// <summary>
    /// Launch-time check. It runs silently and swallows every exception, so a failed check cannot
    /// disturb start-up.
    /// </summary>
    public async Task RunLaunchUpdateCheckAsync()
    {
        try
        {
            await ExecuteCheckForUpdatesAsync(silent: true);
        }
        catch
        {
        }
    }

    /// <summary>
    /// silent suppresses the up-to-date and failure messages, but an available update still opens
    /// its dialog. Service exceptions are not caught here; the command's OnError or
    /// RunLaunchUpdateCheckAsync handles them.
    /// </summary>
    private async Task ExecuteCheckForUpdatesAsync(bool silent)
    {
        if (!silent)
            StatusMessage = "Checking for updates…";

        var result = await _updateCheckService.CheckForUpdateAsync(GetCurrentVersion());

        switch (result.Status)
        {
            case AlbeRen.AlbeRenServices.Updates.UpdateCheckStatus.UpdateAvailable:
                // No dialog is shown without a manifest.
                if (result.Manifest != null)
                {
                    StatusMessage = $"AlbeRen {result.LatestVersion} is available.";
                    var dialog = new AlbeRenWPF.Views.UpdateAvailableDialog(
                        result.Manifest,
                        result.DownloadPageUrl)
                    {
                        Owner = Application.Current?.MainWindow,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner
                    };
                    dialog.ShowDialog();
                }
                break;

            case AlbeRen.AlbeRenServices.Updates.UpdateCheckStatus.UpToDate:
                if (!silent)
                {
                    StatusMessage = "AlbeRen is up to date.";
                    MessageBox.Show($"You're on the latest version (v{GetCurrentVersion()}).",
                        "Check for Updates", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                break;

            case AlbeRen.AlbeRenServices.Updates.UpdateCheckStatus.Failed:
                if (!silent)
                    StatusMessage = $"Update check failed: {result.ErrorMessage}";
                break;
        }
    }

    private void ExecuteOpenAddCustomGameDialog()
    {
        try
        {
            // The add dialog receives the cover importer as a delegate. After a confirmed add that
            // reports an id, the shelf reloads and selects the new game without being awaited.
            var vm = new AlbeRen.AlbeRenWPF.ViewModels.AddCustomGameViewModel(_shelfService, _coverLoader.ImportCustomCover);
            var dialog = new AlbeRen.AlbeRenWPF.Views.AddCustomGameDialog(vm)
            {
                Owner = System.Windows.Application.Current.MainWindow,
                WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner
            };
            var confirmed = dialog.ShowDialog().GetValueOrDefault();
            if (confirmed)
            {
                if (vm.AddedGameId.HasValue)
                {
                    _ = LoadShelfAndSelectAsync(vm.AddedGameId.Value);
                }
            }
        }
        catch (Exception ex)
        {
            AlbeRen.AlbeRenWPF.Services.UnhandledExceptionHandler.Current.LogOnly(ex);
            System.Windows.MessageBox.Show($"Failed to open Add Custom Game:\n{ex.Message}", "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// If the reloaded shelf does not contain the id, for instance because the name narrowing
    /// excludes it, the selection becomes null.
    /// </summary>
    private async Task LoadShelfAndSelectAsync(long shelfGameId)
    {
        await LoadShelfAsync();
        SelectedShelfGame = ShelfGames.FirstOrDefault(g => g.Id == shelfGameId);
    }

    /// <summary>
    /// Adds the chosen IGDB platform and version with Unknown condition. An
    /// InvalidOperationException becomes the status message; other exceptions reach the command's
    /// OnError. The owned list refreshes only while it is on screen.
    /// </summary>
    private async Task ExecuteAddPlatformToCollectionAsync()
    {
        if (SelectedPlatformSearchResult == null) return;

        var igdbPlatform = SelectedPlatformSearchResult.IgdbPlatform;
        var version = SelectedPlatformSearchResult.IgdbVersion;

        try
        {
            await ((App)System.Windows.Application.Current).PlatformManagementService.AddPlatformAsync(
                igdbPlatform, version, PlatformCondition.Unknown);

            StatusMessage = $"Added '{SelectedPlatformSearchResult.Name}' to your platform collection.";

            if (IsPlatformViewMode)
                await LoadOwnedPlatformsAsync();
        }
        catch (InvalidOperationException ex)
        {
            StatusMessage = ex.Message;
        }
    }

    /// <summary>
    /// Game counts come from the whole shelf, regardless of filters. Each platform counts games
    /// whose OwnedPlatformId equals its IgdbPlatformId, so two games on a platform give 2 even
    /// while a filter shows only one of them.
    /// </summary>
    private async Task LoadOwnedPlatformsAsync()
    {
        try
        {
            var app = (App)System.Windows.Application.Current;
            var platforms = _activePlatformNameFilter != null
                ? await app.PlatformManagementService.GetFilteredAsync(
                    new PlatformFilter { NameContains = _activePlatformNameFilter })
                : await app.PlatformManagementService.LoadPlatformsAsync();
            var allGames = await _shelfService.LoadShelfAsync();

            OwnedPlatformsView.Clear();
            foreach (var platform in platforms)
            {
                var vm = new OwnedPlatformViewModel(platform);
                vm.GameCount = allGames.Count(g => g.OwnedPlatformId == platform.IgdbPlatformId);
                OwnedPlatformsView.Add(vm);
                // Load logo and console photo when view loads
                _ = _coverLoader.LoadPlatformLogoAsync(vm);
                _ = _coverLoader.LoadConsolePhotoAsync(vm);
            }

            // The first platform is auto-selected only when nothing at all is selected, so a
            // selection made elsewhere is kept.
            if (OwnedPlatformsView.Count > 0 &&
                SelectedOwnedPlatform == null &&
                _selectedShelfGame == null &&
                _selectedSearchResult == null &&
                _selectedPlatformSearchResult == null)
                SelectedOwnedPlatform = OwnedPlatformsView[0];

            StatusMessage = $"{OwnedPlatformsView.Count} platform(s) in collection";
            UpdateShelfSearchSummary();
        }
        catch (Exception ex)
        {
            AlbeRenWPF.Services.UnhandledExceptionHandler.Current.LogOnly(ex);
            StatusMessage = $"Error loading platforms: {ex.Message}";
        }
    }

    /// <summary>
    /// The status line reads the name before the selection is cleared. The list is then reloaded
    /// from the service rather than edited locally.
    /// </summary>
    private async Task ExecuteRemoveOwnedPlatformAsync()
    {
        if (SelectedOwnedPlatform == null) return;

        var result = MessageBox.Show(
            $"Remove '{SelectedOwnedPlatform.Name}' from your collection?",
            "Confirm Remove", MessageBoxButton.YesNo, MessageBoxImage.Question);

        if (result != MessageBoxResult.Yes) return;

        await ((App)System.Windows.Application.Current).PlatformManagementService
                .RemovePlatformAsync(SelectedOwnedPlatform.Id);

        StatusMessage = $"Removed '{SelectedOwnedPlatform.Name}'";
        SelectedOwnedPlatform = null;
        await LoadOwnedPlatformsAsync();
    }

    private void ExecuteAddGameOrPlatform()
    {
        // The platform add runs through its command, so a failure reaches the command's OnError.
        if (IsPlatformViewMode)
            AddPlatformToCollectionCommand.Execute(null);
        else
            ExecuteAddGame();
    }

    /// <summary>
    /// In game views the parameter carries the game to remove; in platform view it is ignored.
    /// </summary>
    private Task ExecuteRemoveGameOrPlatformAsync(object? param)
    {
        if (!IsPlatformViewMode)
            return ExecuteRemoveAsync(param);
        return ExecuteRemoveOwnedPlatformAsync();
    }

    // ── Inline edit: shelf game ──────────────────────────────────────────

    private void ExecuteEnterShelfGameEditMode()
    {
        if (SelectedShelfGame == null) return;
        // The snapshot is taken before editing starts. Whatever changes the model during edit
        // mode, Cancel writes the snapshot back over it.
        _shelfGameEditSnapshot = ShelfGameEditSnapshot.Capture(SelectedShelfGame.Model);
        IsShelfGameEditMode = true;
    }

    /// <summary>
    /// Restores the snapshot onto the game selected now, which is why selection setters call this
    /// before changing the selection. Without a snapshot it only clears the flag.
    /// </summary>
    private void CancelShelfGameEditInternal()
    {
        if (_shelfGameEditSnapshot != null && SelectedShelfGame != null)
        {
            _shelfGameEditSnapshot.RestoreTo(SelectedShelfGame.Model);
            SelectedShelfGame.RefreshOverridableFields();
        }
        _shelfGameEditSnapshot = null;
        IsShelfGameEditMode = false;
    }

    /// <summary>
    /// Before saving, values shown outside the editor are derived from the edited model: the
    /// platform name from the entry with a matching id, and the primary genre and franchise from
    /// the overrides, each applied only when found and non-blank. If UpdateGameAsync throws, edit
    /// mode and the snapshot remain, so Cancel can still revert.
    /// </summary>
    private async Task ExecuteSaveShelfGameEditAsync()
    {
        if (SelectedShelfGame == null) return;

        // Dual updates: OwnedPlatformName
        var platformEntry = SelectedShelfGame.AvailablePlatformEntries
            .FirstOrDefault(p => p.Id == SelectedShelfGame.OwnedPlatformId);
        if (platformEntry != null)
            SelectedShelfGame.OwnedPlatformName = platformEntry.Name;

        var primaryGenre = AlbeRen.AlbeRenServices.FieldEditing.ShelfGameFieldOverrides
            .GetEffectivePrimaryGenre(SelectedShelfGame.Model);
        if (!string.IsNullOrWhiteSpace(primaryGenre))
            SelectedShelfGame.Genre = primaryGenre;

        var primaryFranchise = AlbeRen.AlbeRenServices.FieldEditing.ShelfGameFieldOverrides
            .GetEffectivePrimaryFranchise(SelectedShelfGame.Model);
        if (!string.IsNullOrWhiteSpace(primaryFranchise))
            SelectedShelfGame.Franchise = primaryFranchise;

        await _shelfService.UpdateGameAsync(SelectedShelfGame.Model);

        _shelfGameEditSnapshot = null;
        IsShelfGameEditMode = false;
        StatusMessage = $"Saved '{SelectedShelfGame.Name}'";
        OnPropertyChanged(nameof(SelectedShelfGame));
        OnPropertyChanged(nameof(DetailViewModel));
        // Edited genres, platforms or editions can change the filter dropdowns.
        await LoadFilterOptionsAsync();
    }

    private void ExecuteRevertShelfGameField(string? fieldName)
    {
        if (SelectedShelfGame == null || fieldName == null) return;
        // The view model refreshes only when TryRevertField returns true; an unknown field name
        // changes nothing.
        if (!AlbeRen.AlbeRenServices.FieldEditing.ShelfGameFieldOverrides.TryRevertField(SelectedShelfGame.Model, fieldName))
            return;
        SelectedShelfGame.RefreshOverridableFields();
    }

    // ── Inline edit: owned platform ──────────────────────────────────────

    private void ExecuteEnterOwnedPlatformEditMode()
    {
        if (SelectedOwnedPlatform == null) return;
        _ownedPlatformEditSnapshot = OwnedPlatformEditSnapshot.Capture(SelectedOwnedPlatform.Model);
        IsOwnedPlatformEditMode = true;
    }

    private void CancelOwnedPlatformEditInternal()
    {
        if (_ownedPlatformEditSnapshot != null && SelectedOwnedPlatform != null)
        {
            _ownedPlatformEditSnapshot.RestoreTo(SelectedOwnedPlatform.Model);
            SelectedOwnedPlatform.RefreshOverridableFields();
        }
        _ownedPlatformEditSnapshot = null;
        IsOwnedPlatformEditMode = false;
    }

    /// <summary>
    /// Persists the model. As with games, a failed save leaves edit mode on with the snapshot
    /// intact.
    /// </summary>
    private async Task ExecuteSaveOwnedPlatformEditAsync()
    {
        if (SelectedOwnedPlatform == null) return;

        await ((App)System.Windows.Application.Current).PlatformManagementService
            .UpdatePlatformAsync(SelectedOwnedPlatform.Model);

        _ownedPlatformEditSnapshot = null;
        IsOwnedPlatformEditMode = false;
        StatusMessage = $"Saved '{SelectedOwnedPlatform.Name}'";
    }

    private void ExecuteRevertOwnedPlatformField(string? fieldName)
    {
        if (SelectedOwnedPlatform == null || fieldName == null) return;
        if (!AlbeRen.AlbeRenServices.FieldEditing.OwnedPlatformFieldOverrides.TryRevertField(
                SelectedOwnedPlatform.Model, fieldName))
            return;
        SelectedOwnedPlatform.RefreshOverridableFields();
    }

    /// <summary>
    /// Jumps from a platform to its games. It leaves platform view for the last game layout,
    /// filters by PlatformName, opens the panel and runs the filter; other panel filters already
    /// set still apply.
    /// </summary>
    private void ExecuteViewGamesOnPlatform()
    {
        if (SelectedOwnedPlatform == null) return;

        var platformName = SelectedOwnedPlatform.PlatformName;
        IsPlatformViewMode = false;
        FilterPlatform = platformName;
        IsFilterPanelOpen = true;
        _ = ExecuteApplyFilterAsync();
    }

    /// <summary>
    /// Statistics shortcut. Like the handlers below, it sets one panel field without clearing the
    /// rest, so filters accumulate, then runs them unawaited; ExecuteApplyFilterAsync catches its
    /// own errors.
    /// </summary>
    private void ExecuteFilterByPlatform(string? platformName)
    {
        if (string.IsNullOrWhiteSpace(platformName)) return;
        ViewMode = _lastGameViewMode;
        FilterPlatform = platformName;
        IsFilterPanelOpen = true;
        _ = ExecuteApplyFilterAsync();
    }

    private void ExecuteFilterByMediaType(string? mediaTypeLabel)
    {
        // Enum.TryParse without ignoreCase is case-sensitive, so the label must match a MediaType
        // name exactly or nothing happens. The same holds for the other enum shortcuts.
        if (!Enum.TryParse<MediaType>(mediaTypeLabel, out var mediaType)) return;
        ViewMode = _lastGameViewMode;
        FilterMediaType = mediaType;
        IsFilterPanelOpen = true;
        _ = ExecuteApplyFilterAsync();
    }

    private void ExecuteFilterByMediaFormat(string? mediaFormatLabel)
    {
        if (!Enum.TryParse<MediaFormat>(mediaFormatLabel, out var mediaFormat)) return;
        ViewMode = _lastGameViewMode;
        FilterMediaFormat = mediaFormat;
        IsFilterPanelOpen = true;
        _ = ExecuteApplyFilterAsync();
    }

    private void ExecuteFilterByCompleteness(string? completenessLabel)
    {
        if (!Enum.TryParse<GameCompleteness>(completenessLabel, out var completeness)) return;
        ViewMode = _lastGameViewMode;
        FilterCompleteness = completeness;
        IsFilterPanelOpen = true;
        _ = ExecuteApplyFilterAsync();
    }

    private void ExecuteFilterByGenre(string? genre)
    {
        if (string.IsNullOrWhiteSpace(genre)) return;
        ViewMode = _lastGameViewMode;
        FilterGenre = genre;
        IsFilterPanelOpen = true;
        _ = ExecuteApplyFilterAsync();
    }

    private void ExecuteFilterByEdition(string? edition)
    {
        if (string.IsNullOrWhiteSpace(edition)) return;
        ViewMode = _lastGameViewMode;
        FilterEdition = edition;
        IsFilterPanelOpen = true;
        _ = ExecuteApplyFilterAsync();
    }

    private void ExecuteFilterByPlayStatus(string? playStatusLabel)
    {
        if (!Enum.TryParse<PlayStatus>(playStatusLabel, out var playStatus)) return;
        ViewMode = _lastGameViewMode;
        FilterPlayStatus = playStatus;
        IsFilterPanelOpen = true;
        _ = ExecuteApplyFilterAsync();
    }

    private void ExecuteFilterByLoanStatus(string? loanStatusLabel)
    {
        if (!Enum.TryParse<LoanStatus>(loanStatusLabel, out var loanStatus)) return;
        ViewMode = _lastGameViewMode;
        FilterLoanStatus = loanStatus;
        IsFilterPanelOpen = true;
        _ = ExecuteApplyFilterAsync();
    }

    /// <summary>
    /// Turns a decade label into a year range: "1990s" trims to 1990 and filters 1990 to 1999.
    /// "Unknown" and anything that does not parse are ignored.
    /// </summary>
    private void ExecuteFilterByReleaseDecade(string? decadeLabel)
    {
        if (string.IsNullOrWhiteSpace(decadeLabel) || decadeLabel == "Unknown") return;
        if (!int.TryParse(decadeLabel.TrimEnd('s'), out var decadeStart)) return;

        ViewMode = _lastGameViewMode;
        FilterYearFrom = decadeStart.ToString();
        FilterYearTo = (decadeStart + 9).ToString();
        IsFilterPanelOpen = true;
        _ = ExecuteApplyFilterAsync();
    }

    /// <summary>
    /// The picked file is copied in by ImportCustomLogo and the model stores the returned path.
    /// After saving, LogoImage is cleared and the logo loader runs again against the new source.
    /// </summary>
    private async Task ExecuteSetCustomPlatformLogoAsync()
    {
        if (SelectedOwnedPlatform == null) return;

        var dialog = new Microsoft.Win32.OpenFileDialog
        {
            Filter = "Image files (*.jpg;*.jpeg;*.png;*.bmp;*.gif)|*.jpg;*.jpeg;*.png;*.bmp;*.gif|All files (*.*)|*.*",
            Title = "Select Custom Logo"
        };

        if (dialog.ShowDialog() != true) return;

        // Import the logo to the custom logos directory
        var customLogoPath = _coverLoader.ImportCustomLogo(dialog.FileName);

        // Update the platform
        SelectedOwnedPlatform.CustomLogoPath = customLogoPath;
        SelectedOwnedPlatform.UseCustomLogo = true;

        await ((App)System.Windows.Application.Current).PlatformManagementService
                .UpdatePlatformAsync(SelectedOwnedPlatform.Model);

        // Reload the logo to show the new custom logo
        SelectedOwnedPlatform.LogoImage = null;
        await _coverLoader.LoadPlatformLogoAsync(SelectedOwnedPlatform);

        StatusMessage = $"Custom logo set successfully.";
    }

    private async Task ExecuteRemoveCustomPlatformLogoAsync()
    {
        // Clearing the path and flag before saving makes the reload fall back to the IGDB logo.
        if (SelectedOwnedPlatform == null || !SelectedOwnedPlatform.UseCustomLogo) return;

        // Reset to use IGDB logo
        SelectedOwnedPlatform.CustomLogoPath = null;
        SelectedOwnedPlatform.UseCustomLogo = false;

        await ((App)System.Windows.Application.Current).PlatformManagementService
                .UpdatePlatformAsync(SelectedOwnedPlatform.Model);

        // Reload the logo to show the IGDB logo
        SelectedOwnedPlatform.LogoImage = null;
        await _coverLoader.LoadPlatformLogoAsync(SelectedOwnedPlatform);

        StatusMessage = $"Custom logo removed. IGDB logo will be used.";
    }

    /// <summary>
    /// Same import, persist and reload flow as the custom logo, using the console photo import and
    /// loader.
    /// </summary>
    private async Task ExecuteSetConsolePhotoAsync()
    {
        if (SelectedOwnedPlatform == null) return;

        var dialog = new Microsoft.Win32.OpenFileDialog
        {
            Filter = "Image files (*.jpg;*.jpeg;*.png;*.bmp;*.gif)|*.jpg;*.jpeg;*.png;*.bmp;*.gif|All files (*.*)|*.*",
            Title = "Select Console Photo"
        };

        if (dialog.ShowDialog() != true) return;

        // Import the console photo to the platform functional artwork directory
        var consolePhotoPath = _coverLoader.ImportConsolePhoto(dialog.FileName);

        // Update the platform
        SelectedOwnedPlatform.ConsolePhotoPath = consolePhotoPath;
        SelectedOwnedPlatform.UseConsolePhoto = true;

        await ((App)System.Windows.Application.Current).PlatformManagementService
                .UpdatePlatformAsync(SelectedOwnedPlatform.Model);

        // Reload the console photo to show the new image
        await _coverLoader.LoadConsolePhotoAsync(SelectedOwnedPlatform);

        StatusMessage = $"Console photo set successfully.";
    }

    private async Task ExecuteRemoveConsolePhotoAsync()
    {
        // Only acts when a console photo is in use. The reload then shows the logo in its place,
        // as the status text says.
        if (SelectedOwnedPlatform == null || !SelectedOwnedPlatform.UseConsolePhoto) return;

        SelectedOwnedPlatform.ConsolePhotoPath = null;
        SelectedOwnedPlatform.UseConsolePhoto = false;

        await ((App)System.Windows.Application.Current).PlatformManagementService
                .UpdatePlatformAsync(SelectedOwnedPlatform.Model);

        await _coverLoader.LoadConsolePhotoAsync(SelectedOwnedPlatform);

        StatusMessage = "Console photo removed. The logo will be shown instead.";
    }

    private void ExecuteShowHelpTopics()
    {
        AlbeRenWPF.Views.HelpViewerWindow.ShowOrActivate(new HelpViewModel(_helpContentService));
    }

    /// <summary>
    /// Saved settings take effect only after a restart, as the message says. A failure to open the
    /// dialog is logged and shown in a message box.
    /// </summary>
    private void ExecuteShowSettings()
    {
        try
        {
            var dialog = new AlbeRenWPF.Views.SettingsDialog(App.AppsettingsPath)
            {
                Owner = Application.Current.MainWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };

            var result = dialog.ShowDialog();

            if (result == true)
            {
                MessageBox.Show("Settings saved.\n\nPlease restart the application for changes to take effect.",
                    "Settings Updated", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
        catch (Exception ex)
        {
            AlbeRenWPF.Services.UnhandledExceptionHandler.Current.LogOnly(ex);
            MessageBox.Show($"Failed to open settings:\n{ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Cancels only a search that is in flight and not yet cancelled. The running search notices
    /// once its service call returns.
    /// </summary>
    private void ExecuteCancelSearch()
    {
        if (_searchCancellationTokenSource != null && !_searchCancellationTokenSource.Token.IsCancellationRequested)
        {
            _searchCancellationTokenSource.Cancel();
            StatusMessage = "Search cancelled.";
        }
    }

    private async Task ExecuteApplyFilterAsync()
    {
        IsBusy = true;
        StatusMessage = "Applying filter...";

        try
        {
            // Combines the name narrowing with every panel field. Blank text becomes null, and a
            // year box that does not parse as an integer is unset, so "199" bounds at year 199
            // while "abc" sets no bound.
            var filter = new ShelfFilter
            {
                NameContains = _activeShelfNameFilter,
                Genre = string.IsNullOrWhiteSpace(FilterGenre) ? null : FilterGenre,
                PlatformName = string.IsNullOrWhiteSpace(FilterPlatform) ? null : FilterPlatform,
                ReleaseYearFrom = int.TryParse(FilterYearFrom, out var yearFrom) ? yearFrom : null,
                ReleaseYearTo = int.TryParse(FilterYearTo, out var yearTo) ? yearTo : null,
                OwnershipStatus = FilterOwnership,
                LoanStatus = FilterLoanStatus,
                PlayStatus = FilterPlayStatus,
                MediaType = FilterMediaType,
                MediaFormat = FilterMediaFormat,
                Completeness = FilterCompleteness,
                Condition = FilterCondition,
                MinRating = FilterMinRating,
                MaxRating = FilterMaxRating,
                NotesContains = string.IsNullOrWhiteSpace(FilterNotes) ? null : FilterNotes,
                Edition = string.IsNullOrWhiteSpace(FilterEdition) ? null : FilterEdition,
            };

            var games = await _shelfService.GetFilteredAsync(filter);

            ShelfGames.Clear();
            foreach (var game in games)
            {
                var vm = new ShelfGameViewModel(game);
                ShelfGames.Add(vm);
                // Cover loads are fire-and-forget here and not tracked in _lastCoverLoadTask.
                _ = _coverLoader.LoadCoverAsync(vm);
            }

            OnPropertyChanged(nameof(ShelfGameCount));
            ApplySort();
            RegroupGames();
            // With no name narrowing, any filter run counts as active, even one with every field
            // blank. With a name narrowing, it counts only when a panel field is set, so a pure
            // name search does not mark the panel filter as on.
            IsFilterActive = _activeShelfNameFilter == null || HasPanelFilterValues();
            UpdateShelfSearchSummary();
            StatusMessage = $"Filter applied — {ShelfGames.Count} game(s) match";
        }
        catch (Exception ex)
        {
            // Errors are logged and shown, not rethrown, so the command never sees them.
            AlbeRen.AlbeRenWPF.Services.UnhandledExceptionHandler.Current.LogOnly(ex);
            StatusMessage = $"Error applying filter: {ex.Message}";
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// True when any panel field holds a value. "(Any)" options are null, and blank text counts as
    /// empty.
    /// </summary>
    private bool HasPanelFilterValues() =>
        !string.IsNullOrWhiteSpace(FilterGenre) ||
        !string.IsNullOrWhiteSpace(FilterPlatform) ||
        !string.IsNullOrWhiteSpace(FilterYearFrom) ||
        !string.IsNullOrWhiteSpace(FilterYearTo) ||
        FilterOwnership.HasValue ||
        FilterLoanStatus.HasValue ||
        FilterPlayStatus.HasValue ||
        FilterMediaType.HasValue ||
        FilterMediaFormat.HasValue ||
        FilterCompleteness.HasValue ||
        FilterCondition.HasValue ||
        FilterMinRating.HasValue ||
        FilterMaxRating.HasValue ||
        !string.IsNullOrWhiteSpace(FilterNotes) ||
        !string.IsNullOrWhiteSpace(FilterEdition);

    /// <summary>
    /// After the fields are cleared, a plain reload runs through RefreshShelfCommand so errors
    /// reach its OnError. While a name narrowing is in force, the filter is re-run instead so the
    /// narrowing survives.
    /// </summary>
    private void ExecuteClearFilter()
    {
        ResetFilterFields();
        if (_activeShelfNameFilter == null)
            RefreshShelfCommand.Execute(null);
        else
            _ = ExecuteApplyFilterAsync();
    }

    /// <summary>
    /// Opens a top-rated game from statistics. It goes back to the last game layout, clears active
    /// panel filters and reloads so the game can be found, then selects it; if the game is still
    /// absent, the selection is left alone.
    /// </summary>
    private async Task ExecuteViewTopRatedGameAsync(long shelfGameId)
    {
        ViewMode = _lastGameViewMode;
        if (IsFilterActive)
        {
            ResetFilterFields();
            await LoadShelfAsync();
        }
        var game = ShelfGames.FirstOrDefault(g => g.Id == shelfGameId);
        if (game != null)
            SelectedShelfGame = game;
    }

    /// <summary>
    /// Clears every panel field and the active flag, then regroups the current list, which also
    /// drops the selection. It does not reload, so callers reload or re-filter afterwards.
    /// </summary>
    private void ResetFilterFields()
    {
        FilterGenre = string.Empty;
        FilterPlatform = string.Empty;
        FilterYearFrom = string.Empty;
        FilterYearTo = string.Empty;
        FilterOwnership = null;
        FilterLoanStatus = null;
        FilterPlayStatus = null;
        FilterMediaType = null;
        FilterMediaFormat = null;
        FilterCompleteness = null;
        FilterCondition = null;
        FilterMinRating = null;
        FilterMaxRating = null;
        FilterNotes = string.Empty;
        FilterEdition = string.Empty;
        IsFilterActive = false;
        RegroupGames();
    }

    private void ExecuteSetSortField(object? param)
    {
        if (param is not string field)
            return;
        // A non-string parameter is ignored. The setter re-sorts only when the field actually
        // changes.
        SelectedSortField = field;
    }

    /// <summary>
    /// Refreshes the three dropdown sources in turn and swallows any failure. Lists before the
    /// failing call are already refreshed; the one that failed and those after it keep their old
    /// contents.
    /// </summary>
    private async Task LoadFilterOptionsAsync()
    {
        try
        {
            var genres = await _shelfService.GetDistinctGenresAsync();
            GenreOptions.Clear();
            foreach (var g in genres)
                GenreOptions.Add(g);

            var platforms = await _shelfService.GetDistinctPlatformsAsync();
            PlatformOptions.Clear();
            foreach (var p in platforms)
                PlatformOptions.Add(p);

            var editions = await _shelfService.GetDistinctEditionsAsync();
            EditionOptions.Clear();
            foreach (var e in editions)
                EditionOptions.Add(e);
        }
        catch
        {
            // Silently fail when loading filter options
        }
    }

    private async Task ExecuteSetCustomArtworkAsync(object? param)
    {
        // Use parameter if provided, otherwise use SelectedShelfGame
        if (param is ShelfGameViewModel gameViewModel)
        {
            // A passed game becomes the selection first, through the setter, so other selections
            // clear and a pending edit is reverted.
            SelectedShelfGame = gameViewModel;
        }

        if (SelectedShelfGame == null) return;

        var dialog = new Microsoft.Win32.OpenFileDialog
        {
            Filter = "Image files (*.jpg;*.jpeg;*.png;*.bmp;*.gif)|*.jpg;*.jpeg;*.png;*.bmp;*.gif|All files (*.*)|*.*",
            Title = "Select Custom Artwork"
        };

        if (dialog.ShowDialog() != true) return;

        // The chosen image is copied in by ImportCustomCover, and its relative path and flag are
        // stored on the model, persisted, and the cover reloaded. IsBusy resets in finally, and
        // errors propagate to the command's OnError.
        try
        {
            IsBusy = true;
            StatusMessage = "Setting custom artwork...";

            // Import the artwork to the custom gamecovers directory
            var relativePath = _coverLoader.ImportCustomCover(dialog.FileName);

            // Update the item
            SelectedShelfGame.Model.CustomArtworkPath = relativePath;
            SelectedShelfGame.Model.UseCustomArtwork = true;

            // Persist to database
            await _shelfService.UpdateGameAsync(SelectedShelfGame.Model);

            // Reload the cover image
            SelectedShelfGame.CoverImage = null;
            await _coverLoader.LoadCoverAsync(SelectedShelfGame);

            OnPropertyChanged(nameof(SelectedShelfGame));
            StatusMessage = "Custom artwork set successfully.";
        }
        finally
        {
            IsBusy = false;
        }
    }

    private void ExecuteOpenShelfStyleManager()
    {
        // Needs both style services and otherwise returns silently. Each tab's StyleSaved reloads
        // its overrides into the shared static state and refreshes the items on screen, and
        // "Standard" is left out of the edition list regardless of case.
        if (_platformSpineStyleService == null || _editionBadgeStyleService == null)
            return;
        try
        {
            var spinesVm = new PlatformSpinesTabViewModel(_platformSpineStyleService, PlatformOptions);
            spinesVm.StyleSaved += async (_, _) =>
            {
                await LoadSpineStyleOverridesAsync();
            };

            var editionVm = new EditionBadgesTabViewModel(
                _editionBadgeStyleService,
                EditionOptions.Where(e => !e.Equals("Standard", StringComparison.OrdinalIgnoreCase)));
            editionVm.StyleSaved += async (_, _) =>
            {
                await LoadEditionBadgeStyleOverridesAsync();
            };

            var vm = new ShelfStyleManagerViewModel(spinesVm, editionVm);
            var dialog = new AlbeRenWPF.Views.ShelfStyleManagerDialog(vm)
            {
                Owner = System.Windows.Application.Current.MainWindow
            };
            dialog.ShowDialog();
        }
        catch (Exception ex)
        {
            AlbeRenWPF.Services.UnhandledExceptionHandler.Current.LogOnly(ex);
            System.Windows.MessageBox.Show(
                $"Failed to open Shelf Styles: {ex.Message}",
                "AlbeRen — Error",
                System.Windows.MessageBoxButton.OK,
                System.Windows.MessageBoxImage.Error);
        }
    }

    private async Task ExecuteRemoveCustomArtworkAsync(object? param)
    {
        // Use parameter if provided, otherwise use SelectedShelfGame
        if (param is ShelfGameViewModel gameViewModel)
        {
            SelectedShelfGame = gameViewModel;
        }

        // Only acts when custom artwork is on; otherwise it returns before IsBusy is touched.
        if (SelectedShelfGame == null || !SelectedShelfGame.UseCustomArtwork) return;

        try
        {
            IsBusy = true;
            StatusMessage = "Removing custom artwork...";

            // Reset to use IGDB cover
            SelectedShelfGame.Model.CustomArtworkPath = null;
            SelectedShelfGame.Model.UseCustomArtwork = false;

            // Persist to database
            await _shelfService.UpdateGameAsync(SelectedShelfGame.Model);

            // Reload the cover (will use CoverImageId)
            SelectedShelfGame.CoverImage = null;
            await _coverLoader.LoadCoverAsync(SelectedShelfGame);

            OnPropertyChanged(nameof(SelectedShelfGame));
            StatusMessage = "Custom artwork removed. IGDB cover art will be used.";
        }
        finally
        {
            IsBusy = false;
        }
    }

    private void ExecuteViewDetails(object? param)
    {
        // Parameters that are not shelf games are ignored.
        if (param is ShelfGameViewModel gameViewModel)
        {
            SelectedShelfGame = gameViewModel;
            StatusMessage = $"Viewing details for {gameViewModel.Name}";
        }
    }

    private void ExecuteInspectGame(object? param)
    {
        // Expects a (ShelfGameViewModel, Rect) value tuple as the parameter; anything else is
        // ignored.
        if (param is ValueTuple<ShelfGameViewModel, Rect> pair)
        {
            var (game, rect) = pair;
            InspectedGame = game;
            InspectedGameSourceRect = rect;
            IsInspecting = true;
        }
    }

    private void ExecuteDismissInspect()
    {
        IsInspecting = false;
        InspectedGame = null;
    }

    /// <summary>
    /// Custom artwork is tried first through ResolveCustomCoverPath, then the cached IGDB cover
    /// path. The file is opened with the shell's default handler only if it exists on disk;
    /// otherwise the status explains there is nothing to show.
    /// </summary>
    private async Task ExecuteViewArtworkAsync(object? param)
    {
        ShelfGameViewModel? game = null;
        if (param is ShelfGameViewModel gameViewModel)
        {
            game = gameViewModel;
            SelectedShelfGame = gameViewModel;
        }
        else if (SelectedShelfGame != null)
        {
            game = SelectedShelfGame;
        }

        if (game == null) return;

        try
        {
            string? artworkPath = null;

            // Try to get custom artwork path first
            if (game.UseCustomArtwork)
            {
                var customPath = _coverLoader.ResolveCustomCoverPath(game.Model.CustomArtworkPath);
                if (customPath != null)
                    artworkPath = customPath;
            }

            // If no custom artwork or custom artwork path invalid, use IGDB cover
            if (string.IsNullOrEmpty(artworkPath))
            {
                var coverId = game.Model.CoverImageId;
                if (!string.IsNullOrEmpty(coverId))
                    artworkPath = _coverLoader.GetCachedArtworkPath(coverId);
            }

            if (!string.IsNullOrEmpty(artworkPath) && System.IO.File.Exists(artworkPath))
            {
                // Open with Windows default photo viewer
                Process.Start(new ProcessStartInfo
                {
                    FileName = artworkPath,
                    UseShellExecute = true
                });

                StatusMessage = $"Opening artwork for {game.Name}...";
            }
            else
            {
                StatusMessage = "No artwork available to view. Please set custom artwork or try refreshing.";
            }

            await Task.CompletedTask;
        }
        catch (Exception ex)
        {
            AlbeRenWPF.Services.UnhandledExceptionHandler.Current.LogOnly(ex);
            StatusMessage = $"Could not open artwork: {ex.Message}";
        }
    }

    // ── Backup & Restore ─────────────────────────────────────────────────

    private async Task ExecuteExportAsync()
    {
        // The suggested file name ends with today's date in yyyy-MM-dd form. Cancelling the dialog
        // does nothing, and export errors reach the command's OnError.
        var dialog = new Microsoft.Win32.SaveFileDialog
        {
            Title = "Export AlbeRen Backup",
            Filter = "JSON backup (*.json)|*.json",
            DefaultExt = ".json",
            FileName = $"alberen-backup-{DateTime.Now:yyyy-MM-dd}"
        };

        if (dialog.ShowDialog() != true) return;

        await ((App)System.Windows.Application.Current).BackupService.ExportAsync(dialog.FileName);
        StatusMessage = $"Backup exported to: {dialog.FileName}";
    }

    private async Task ExecuteImportAsync()
    {
        var dialog = new Microsoft.Win32.OpenFileDialog
        {
            Title = "Import AlbeRen Backup",
            Filter = "JSON backup (*.json)|*.json",
        };

        if (dialog.ShowDialog() != true) return;

        var app = (App)System.Windows.Application.Current;

        // Detect conflicts first
        var (conflicts, _) = await app.BackupService.GetConflictsAsync(dialog.FileName);

        ImportStrategy strategy;

        // No conflicts means Merge without asking. Otherwise the first 10 conflicts are listed, so
        // 13 conflicts show 10 plus "...and 3 more"; Yes overwrites, No merges, and Cancel stops
        // before anything is imported.
        if (conflicts.Count == 0)
        {
            strategy = ImportStrategy.Merge;
        }
        else
        {
            var conflictList = string.Join("\n", conflicts.Take(10).Select(c =>
                $"  [{(c.IsGame ? "Game" : "Platform")}] {c.Label}"));
            var suffix = conflicts.Count > 10 ? $"\n  ...and {conflicts.Count - 10} more" : string.Empty;

            var choice = System.Windows.MessageBox.Show(
                $"{conflicts.Count} conflict(s) found:\n{conflictList}{suffix}\n\n" +
                "Yes = Overwrite all (replace existing)\nNo = Merge (skip conflicts, add new only)",
                "Import Conflict",
                System.Windows.MessageBoxButton.YesNoCancel,
                System.Windows.MessageBoxImage.Warning);

            if (choice == System.Windows.MessageBoxResult.Cancel) return;
            strategy = choice == System.Windows.MessageBoxResult.Yes
                ? ImportStrategy.Overwrite
                : ImportStrategy.Merge;
        }

        var result = await app.BackupService.ImportAsync(dialog.FileName, strategy);

        // Reload current view
        await LoadShelfAsync();
        // The shelf is always reloaded after an import; the platform list is reloaded only while
        // it is shown.
        if (IsPlatformViewMode) await LoadOwnedPlatformsAsync();

        StatusMessage = $"Import complete. {result}";
    }
}
