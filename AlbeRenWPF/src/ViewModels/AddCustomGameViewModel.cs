/*
 * Collects a manually entered game in a dialog and adds it to the shelf through IShelfService.
 * Name and Platform are required and feed ShelfGameMapper.FromCustom. Each optional field that is
 * non-blank or has a value is then written as a string field override, the trivia and cast rows
 * replace the game's lists, and a picked cover is optionally imported. Save and Save Anyway both
 * go through ExecuteSaveAsync and differ only in the force flag passed to the service. The outcome
 * appears as AddedGameId plus the Saved event, as a ConflictMessage, or as an ErrorMessage.
 * Platform suggestions come from LoadPlatformOptionsAsync, which callers invoke on their own.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using AlbeRen.AlbeRenServices;
using AlbeRen.AlbeRenServices.FieldEditing;
using AlbeRen.AlbeRenServices.Models;

namespace AlbeRen.AlbeRenWPF.ViewModels
{
    /// <summary>Add Custom Game window: Name, Platform, Edition, media type/format, plus
    /// optional metadata applied as field overrides onto the game built by
    /// ShelfGameMapper.FromCustom. Cover image is user-picked since a manual entry has no
    /// IGDB artwork. ErrorMessage surfaces ShelfService.AddCustomGameToShelfAsync's
    /// argument-validation exception.</summary>
    public class AddCustomGameViewModel : ViewModelBase
    {
        private readonly IShelfService _shelfService;
        /// <summary>
        /// Takes the picked file path and returns the path to store on the game. When no importer
        /// is supplied, the picked path is stored unchanged.
        /// </summary>
        private readonly Func<string, string> _importCover;

        public AddCustomGameViewModel(IShelfService shelfService, Func<string, string> importCover = null)
        {
            _shelfService = shelfService ?? throw new ArgumentNullException(nameof(shelfService));
            _importCover = importCover;
            ChooseCoverCommand = new RelayCommand(_ => ExecuteChooseCover());
            SaveCommand = new AsyncRelayCommand(_ => ExecuteSaveAsync(false));
            SaveAnywayCommand = new AsyncRelayCommand(_ => ExecuteSaveAsync(true));
            // Each new trivia row gets its own remove command, which removes whatever row arrives
            // as the command parameter. The view must therefore pass the row itself as that
            // parameter.
            AddTriviaCommand = new RelayCommand(_ =>
                TriviaItems.Add(new TriviaItemViewModel(string.Empty, new RelayCommand(p => TriviaItems.Remove((TriviaItemViewModel)p)))));
            // Cast rows start with an empty actor name and no character, and they are removed the
            // same way as trivia rows.
            AddCastCommand = new RelayCommand(_ =>
                CastEntries.Add(new CastEntryViewModel(string.Empty, null, new RelayCommand(p => CastEntries.Remove((CastEntryViewModel)p)))));
        }

        private string _name = "";
        public string Name { get => _name; set => SetField(ref _name, value); }

        private string _platform = "";
        public string Platform { get => _platform; set => SetField(ref _platform, value); }

        public ObservableCollection<string> PlatformOptions { get; } = new();

        /// <summary>
        /// Clears the list before refilling it, so repeated loads do not duplicate platforms. The
        /// list then matches whatever the service returns, in its order.
        /// </summary>
        public async Task LoadPlatformOptionsAsync()
        {
            var platforms = await _shelfService.GetDistinctPlatformsAsync();
            PlatformOptions.Clear();
            foreach (var platform in platforms) PlatformOptions.Add(platform);
        }

        /// <summary>
        /// These defaults are preselected when the dialog opens, so a game can be saved with only
        /// Name and Platform filled in.
        /// </summary>
        private MediaType _mediaType = MediaType.Physical;
        public MediaType MediaType { get => _mediaType; set => SetField(ref _mediaType, value); }

        private MediaFormat _mediaFormat = MediaFormat.CassetteTape;
        public MediaFormat MediaFormat { get => _mediaFormat; set => SetField(ref _mediaFormat, value); }

        private string _edition = "Standard";
        public string Edition { get => _edition; set => SetField(ref _edition, value); }

        private GameCompleteness _completeness = GameCompleteness.CompleteInBox;
        public GameCompleteness Completeness { get => _completeness; set => SetField(ref _completeness, value); }

        private GameCondition _condition = GameCondition.Good;
        public GameCondition Condition { get => _condition; set => SetField(ref _condition, value); }

        // Optional metadata — all blank by default.
        private string _genres = "";
        /// <summary>
        /// Free-text fields such as this one are handed to the override layer exactly as typed. A
        /// blank value writes no override.
        /// </summary>
        public string Genres { get => _genres; set => SetField(ref _genres, value); }

        private string _developer = "";
        public string Developer { get => _developer; set => SetField(ref _developer, value); }

        private string _publisher = "";
        public string Publisher { get => _publisher; set => SetField(ref _publisher, value); }

        private DateTimeOffset? _firstReleaseDate;
        public DateTimeOffset? FirstReleaseDate { get => _firstReleaseDate; set => SetField(ref _firstReleaseDate, value); }

        private string _themes = "";
        public string Themes { get => _themes; set => SetField(ref _themes, value); }

        private string _gameModes = "";
        public string GameModes { get => _gameModes; set => SetField(ref _gameModes, value); }

        private string _playerPerspectives = "";
        public string PlayerPerspectives { get => _playerPerspectives; set => SetField(ref _playerPerspectives, value); }

        private string _summary = "";
        public string Summary { get => _summary; set => SetField(ref _summary, value); }

        /// <summary>
        /// Ratings stay null until entered, and null means no rating override is written.
        /// </summary>
        private double? _igdbRating;
        public double? IgdbRating { get => _igdbRating; set => SetField(ref _igdbRating, value); }

        private double? _aggregatedRating;
        public double? AggregatedRating { get => _aggregatedRating; set => SetField(ref _aggregatedRating, value); }

        private GameCategory? _category;
        public GameCategory? Category { get => _category; set => SetField(ref _category, value); }

        private GameReleaseStatus? _releaseStatus;
        public GameReleaseStatus? ReleaseStatus { get => _releaseStatus; set => SetField(ref _releaseStatus, value); }

        private string _storyline = "";
        public string Storyline { get => _storyline; set => SetField(ref _storyline, value); }

        private string _franchise = "";
        public string Franchise { get => _franchise; set => SetField(ref _franchise, value); }

        private string _keywords = "";
        public string Keywords { get => _keywords; set => SetField(ref _keywords, value); }

        private string _alternativeNames = "";
        public string AlternativeNames { get => _alternativeNames; set => SetField(ref _alternativeNames, value); }

        private string _multiplayerModes = "";
        public string MultiplayerModes { get => _multiplayerModes; set => SetField(ref _multiplayerModes, value); }

        private string _ageRatings = "";
        public string AgeRatings { get => _ageRatings; set => SetField(ref _ageRatings, value); }

        private string _relatedTitles = "";
        public string RelatedTitles { get => _relatedTitles; set => SetField(ref _relatedTitles, value); }

        public ObservableCollection<TriviaItemViewModel> TriviaItems { get; } = new();

        public RelayCommand AddTriviaCommand { get; }

        public ObservableCollection<CastEntryViewModel> CastEntries { get; } = new();

        public RelayCommand AddCastCommand { get; }

        /// <summary>
        /// Holds the raw path chosen in the file dialog. It is imported, if at all, only during
        /// Save.
        /// </summary>
        private string? _customArtworkPath;
        public string? CustomArtworkPath { get => _customArtworkPath; set => SetField(ref _customArtworkPath, value); }

        private string _errorMessage = "";
        /// <summary>Inline validation/save-error text. Empty until a save fails validation
        /// (blank Name/Platform) or AddCustomGameToShelfAsync rejects a request; cleared at the
        /// start of each Save attempt.</summary>
        public string ErrorMessage
        {
            get => _errorMessage;
            // HasError is derived from the text, so it is notified only when the message actually
            // changes.
            set { if (SetField(ref _errorMessage, value)) OnPropertyChanged(nameof(HasError)); }
        }

        public bool HasError => !string.IsNullOrEmpty(ErrorMessage);

        private string? _conflictMessage;
        /// <summary>Possible-duplicate notice — distinct from ErrorMessage. Empty until a Save
        /// attempt hits a PossibleDuplicateException from ShelfService; cleared at the start of
        /// each Save attempt.</summary>
        public string? ConflictMessage
        {
            get => _conflictMessage;
            set { if (SetField(ref _conflictMessage, value)) OnPropertyChanged(nameof(HasConflict)); }
        }

        public bool HasConflict => !string.IsNullOrEmpty(ConflictMessage);

        /// <summary>Set by both Save paths on a successful add; null while the dialog is
        /// still open.</summary>
        public long? AddedGameId { get; private set; }

        /// <summary>Raised after a successful add, so the dialog closes itself.</summary>
        public event Action? Saved;

        public RelayCommand ChooseCoverCommand { get; }

        public AsyncRelayCommand SaveCommand { get; }

        public AsyncRelayCommand SaveAnywayCommand { get; }

        /// <summary>Assembles the metadata (custom scalars, trivia, cast) onto the
        /// FromCustom-built game and adds it through ShelfService. A possible duplicate keeps
        /// the user's input and surfaces ConflictMessage; force=true (Save Anyway) adds it
        /// regardless. An argument-validation failure surfaces ErrorMessage.</summary>
        private async Task ExecuteSaveAsync(bool force)
        {
            // Both messages are cleared first, so a retry never shows a stale error next to a new
            // outcome.
            ErrorMessage = "";
            ConflictMessage = null;
            // Whitespace-only counts as blank. Name is checked before Platform, so only one
            // required-field error shows at a time.
            if (string.IsNullOrWhiteSpace(Name))
            {
                ErrorMessage = "Name is required.";
                return;
            }
            if (string.IsNullOrWhiteSpace(Platform))
            {
                ErrorMessage = "Platform is required.";
                return;
            }

            // Name and Platform are trimmed before the game is built; the other fields are passed
            // as they stand.
            var game = ShelfGameMapper.FromCustom(
                Name.Trim(), Platform.Trim(), MediaType, MediaFormat, Edition, Completeness, Condition);

            SetIfNotEmpty(game, "Genres", Genres);
            SetIfNotEmpty(game, "Developer", Developer);
            SetIfNotEmpty(game, "Publisher", Publisher);
            // The "O" format writes the round-trip form, including the offset, so the stored
            // override keeps the exact moment and offset that were picked.
            if (FirstReleaseDate.HasValue)
                ShelfGameFieldOverrides.TrySetOverride(game, "FirstReleaseDate", FirstReleaseDate.Value.ToString("O"), out _);
            SetIfNotEmpty(game, "Themes", Themes);
            SetIfNotEmpty(game, "GameModes", GameModes);
            SetIfNotEmpty(game, "PlayerPerspectives", PlayerPerspectives);
            SetIfNotEmpty(game, "Summary", Summary);
            // Nullable values write an override only when set. The return value of TrySetOverride
            // is discarded here, as it is for every override in this method.
            if (IgdbRating.HasValue)
                ShelfGameFieldOverrides.TrySetOverride(game, "IgdbRating", IgdbRating.Value.ToString(), out _);
            if (AggregatedRating.HasValue)
                ShelfGameFieldOverrides.TrySetOverride(game, "AggregatedRating", AggregatedRating.Value.ToString(), out _);
            // Enum values are stored by their member names through ToString.
            if (Category.HasValue)
                ShelfGameFieldOverrides.TrySetOverride(game, "Category", Category.Value.ToString(), out _);
            if (ReleaseStatus.HasValue)
                ShelfGameFieldOverrides.TrySetOverride(game, "ReleaseStatus", ReleaseStatus.Value.ToString(), out _);
            SetIfNotEmpty(game, "Storyline", Storyline);
            SetIfNotEmpty(game, "Franchise", Franchise);
            SetIfNotEmpty(game, "Keywords", Keywords);
            SetIfNotEmpty(game, "AlternativeNames", AlternativeNames);
            SetIfNotEmpty(game, "MultiplayerModes", MultiplayerModes);
            SetIfNotEmpty(game, "AgeRatings", AgeRatings);
            SetIfNotEmpty(game, "RelatedTitles", RelatedTitles);

            // Trivia and cast are replaced wholesale from the current rows, in row order.
            GameTriviaCastEditing.ReplaceTrivia(game, TriviaItems.Select(i => i.Text));
            // A blank character name becomes null, so an actor with no role is stored without an
            // empty character string.
            GameTriviaCastEditing.ReplaceCast(game, CastEntries.Select(c => (c.ActorName, string.IsNullOrWhiteSpace(c.CharacterName) ? null : c.CharacterName)));

            // The custom cover applies only when a non-blank path was picked; otherwise the game
            // keeps whatever FromCustom set.
            if (!string.IsNullOrWhiteSpace(CustomArtworkPath))
            {
                // Import the picked cover when an importer is supplied; otherwise keep the original path.
                game.CustomArtworkPath = _importCover?.Invoke(CustomArtworkPath) ?? CustomArtworkPath;
                // Set together with the path so that this game uses the custom cover.
                game.UseCustomArtwork = true;
            }

            try
            {
                // With force false, the service may raise PossibleDuplicateException. The dialog
                // then stays open with all input intact, and Save Anyway rebuilds the game from
                // the same fields with force true.
                var addedGame = await _shelfService.AddCustomGameToShelfAsync(game, force);
                // The id is set before Saved fires, so a handler that closes the dialog can
                // already read it.
                AddedGameId = addedGame.Id;
                Saved?.Invoke();
            }
            catch (PossibleDuplicateException ex)
            {
                // Appends a retry hint to the service's own message, naming the anyway action.
                ConflictMessage = ex.Message + " Click \"Add Anyway\" to add it anyway.";
            }
            catch (InvalidOperationException ex)
            {
                // The service's message is shown unchanged as the inline error.
                ErrorMessage = ex.Message;
            }
        }

        /// <summary>
        /// Skips null, empty and whitespace-only values. Non-blank values are passed untrimmed.
        /// </summary>
        private void SetIfNotEmpty(AlbeRenServices.Models.ShelfGame game, string fieldName, string value)
        {
            if (!string.IsNullOrWhiteSpace(value))
                ShelfGameFieldOverrides.TrySetOverride(game, fieldName, value, out _);
        }

        private void ExecuteChooseCover()
        {
            // Only a confirmed pick, where ShowDialog returns true, updates the path. Cancelling
            // keeps any earlier choice.
            var dialog = new Microsoft.Win32.OpenFileDialog
            {
                Filter = "Image files (*.jpg;*.jpeg;*.png;*.bmp;*.gif)|*.jpg;*.jpeg;*.png;*.bmp;*.gif"
            };
            if (dialog.ShowDialog() == true)
                CustomArtworkPath = dialog.FileName;
        }
    }
}
