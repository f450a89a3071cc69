using AlbeRen.AlbeRenServices.FieldEditing;
using AlbeRen.AlbeRenServices;
using AlbeRen.AlbeRenServices.Models;
using AlbeRen.AlbeRenWPF.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace AlbeRen.AlbeRenWPF.ViewModels
{
    /// <summary>
    /// Presentation-only wrapper around the domain <see cref="ShelfGame"/> entity. Formatting and
    /// status derivation (dates, ratings, loan status, ownership, play status, edition,
    /// platform display, genre display) live here rather than on the entity — the entity stays
    /// free of presentation concerns.
    /// </summary>
    public class ShelfGameViewModel : ViewModelBase
    {
        /// <summary>
        /// Used when a platform has no recognised theme and the user has set no background
        /// override. ComputeDefaultBackgroundColor treats a blank theme abbreviation as "not
        /// recognised".
        /// </summary>
        private const string FallbackSpineColor = "#FF2B2B2B";
        public const string DefaultSpineForegroundColor = "#FFFFFFFF";
        public const string DefaultEditionBaseColor = "#FF6B7580";
        public const string DefaultEditionForegroundColor = "#FFFFFFFF";

        /// <summary>
        /// One theme service is shared by every instance and by the static Compute* helpers, so
        /// default abbreviations and colours are resolved the same way everywhere.
        /// </summary>
        private static readonly PlatformThemeService PlatformTheme = new PlatformThemeService();

        /// <summary>
        /// User spine style overrides loaded from <c>config.json</c>, keyed by platform name
        /// (case-insensitive, matched exactly). Every <see cref="ShelfGameViewModel"/> instance
        /// reads this one shared table. Replaced wholesale by <see cref="SetSpineStyleOverrides"/>.
        /// </summary>
        private static Dictionary<string, PlatformSpineStyle> _spineStyleOverrides =
            new(StringComparer.OrdinalIgnoreCase);

        public ShelfGameViewModel(ShelfGame model)
        {
            // Every property below reads through Model without null checks, so a null model is
            // rejected here rather than failing later on a binding.
            Model = model ?? throw new ArgumentNullException(nameof(model));
            // Must run after Model is assigned, because loading the trivia and cast rows reads the
            // model's own lists.
            InitializeTriviaCast();
        }

        public ShelfGame Model { get; }

        public long Id => Model.Id;

        public long IgdbId => Model.IgdbId;

        public bool IsCustomGame => Model.IsCustomGame;

        /// <summary>A revert button shows only for a user override on a game that came from IGDB.</summary>
        private bool ShowRevert(bool fieldIsOverridden) => fieldIsOverridden && !Model.IsCustomGame;

        public string OwnedPlatformName
        {
            get => Model.OwnedPlatformName ?? "";
            set { Model.OwnedPlatformName = value; OnPropertyChanged(nameof(OwnedPlatformName)); RefreshPlatformBadge(); }
        }

        public string Name
        {
            get => Model.EffectiveName ?? "(Unknown)";
            set { Model.NameOverride = value; OnPropertyChanged(nameof(Name)); OnPropertyChanged(nameof(IsNameOverridden)); }
        }

        /// <summary>Whether <see cref="Name"/> is a user override rather than IGDB's own name — drives the per-field revert button.</summary>
        public bool IsNameOverridden => ShowRevert(!string.IsNullOrWhiteSpace(Model.NameOverride));

        /// <summary>
        /// Replaces the user spine style overrides (see <see cref="_spineStyleOverrides"/>).
        /// This filters nothing, so an entry with a blank <see cref="PlatformSpineStyle.PlatformName"/>
        /// sits in the dictionary as a dead entry rather than being rejected.
        /// </summary>
        public static void SetSpineStyleOverrides(IEnumerable<PlatformSpineStyle> overrides)
        {
            ArgumentNullException.ThrowIfNull(overrides);
            // ToDictionary throws when two entries share a name that differs only by case, or when
            // a name is null. On a throw, the previous table stays in place because the field is
            // only assigned after the whole dictionary builds.
            _spineStyleOverrides = overrides.ToDictionary(
                o => o.PlatformName,
                o => o,
                StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns the user spine style override (if any) configured for a given platform
        /// name, null when none.
        /// </summary>
        public static PlatformSpineStyle? FindSpineStyleOverride(string? platformName)
            => string.IsNullOrEmpty(platformName)
                ? null
                : _spineStyleOverrides.GetValueOrDefault(platformName);

        private PlatformSpineStyle? ActiveSpineOverride
        {
            get
            {
                // With no owned platform, no override is looked up, so the badge falls back to the
                // computed defaults.
                if (string.IsNullOrEmpty(OwnedPlatformName))
                {
                    return null;
                }

                // Exact case-insensitive match only. A configured "SNES" does not match an owned
                // platform named "Super Nintendo".
                return _spineStyleOverrides.GetValueOrDefault(OwnedPlatformName);
            }
        }

        /// <summary>
        /// The platform's default abbreviation: the platform theme's abbreviation when there is
        /// one, otherwise the first four letters/digits of the platform name, upper-cased.
        /// </summary>
        public static string ComputeDefaultAbbreviation(string platformName)
        {
            // A non-blank theme abbreviation is what marks a platform as recognised.
            // ComputeDefaultBackgroundColor relies on the same test.
            PlatformThemePalette ownState = PlatformTheme.GetPalette(platformName);
            if (!string.IsNullOrWhiteSpace(ownState.Abbreviation))
            {
                return ownState.Abbreviation;
            }
            // Keeps only letters and digits, then upper-cases them. For example, "Game Boy
            // Advance" becomes "GAMEBOYADVANCE", and the next line cuts that to "GAME".
            string stripped = new string(platformName.Where(char.IsLetterOrDigit).ToArray()).ToUpperInvariant();
            // A name with no letters or digits yields "". PlatformBadgeAbbreviation turns that
            // into null, which hides the badge.
            return stripped.Length == 0 ? "" : stripped[..Math.Min(4, stripped.Length)];
        }

        /// <summary>
        /// The platform's default background colour: the platform theme's SecondaryColor when
        /// the theme is recognised, otherwise the fallback grey.
        /// </summary>
        public static string ComputeDefaultBackgroundColor(string platformName)
        {
            PlatformThemePalette ownState = PlatformTheme.GetPalette(platformName);
            // An unrecognised platform gets the fallback grey even if its palette carries a
            // SecondaryColor, so the two defaults always agree on what counts as recognised.
            return string.IsNullOrWhiteSpace(ownState.Abbreviation) ? FallbackSpineColor : ownState.SecondaryColor;
        }

        /// <summary>
        /// The badge's abbreviation: the user <c>config.json</c> abbreviation override wins;
        /// otherwise <see cref="ComputeDefaultAbbreviation"/>; null when that is empty.
        /// </summary>
        public string? PlatformBadgeAbbreviation
        {
            get
            {
                // A whitespace-only override counts as no override, so a blank field in
                // config.json falls through to the computed default.
                string? overrideValue = ActiveSpineOverride?.AbbreviationOverride;
                if (!string.IsNullOrWhiteSpace(overrideValue))
                {
                    return overrideValue;
                }
                string computed = ComputeDefaultAbbreviation(OwnedPlatformName);
                // This returns null rather than "", because HasPlatformBadge tests for null to
                // decide whether the badge shows.
                return computed.Length == 0 ? null : computed;
            }
        }

        /// <summary>
        /// False when no abbreviation resolves — the badge hides entirely
        /// (see <see cref="PlatformBadgeAbbreviation"/> above).
        /// </summary>
        public bool HasPlatformBadge => PlatformBadgeAbbreviation is not null;

        /// <summary>
        /// The rounded-square abbreviation badge colour: the user <c>config.json</c> colour
        /// override always wins; otherwise <see cref="ComputeDefaultBackgroundColor"/>.
        /// </summary>
        public Brush PlatformBadgeBrush
        {
            get
            {
                // The override is looked up again on every read. After SetSpineStyleOverrides, a
                // badge only repaints once RefreshPlatformBadge raises change notifications.
                string? value = ActiveSpineOverride?.BackgroundColorOverride;
                if (string.IsNullOrWhiteSpace(value))
                {
                    value = ComputeDefaultBackgroundColor(OwnedPlatformName);
                }
                // A fresh brush is built on each read. An override string that WPF's
                // ColorConverter cannot parse makes this getter throw.
                return new SolidColorBrush((Color)ColorConverter.ConvertFromString(value));
            }
        }

        /// <summary>
        /// The badge's text colour: the user <c>config.json</c> colour override always wins;
        /// otherwise <see cref="DefaultSpineForegroundColor"/> (white).
        /// </summary>
        public Brush PlatformBadgeForeground
        {
            get
            {
                string? value = ActiveSpineOverride?.ForegroundColorOverride;
                if (string.IsNullOrWhiteSpace(value))
                {
                    value = DefaultSpineForegroundColor;
                }
                // Same parsing rule as the background: the override text must be a colour string
                // that ColorConverter accepts.
                return new SolidColorBrush((Color)ColorConverter.ConvertFromString(value));
            }
        }

        /// <summary>
        /// Re-notifies every property <see cref="PlatformBadgeAbbreviation"/> /
        /// <see cref="PlatformBadgeBrush"/> / <see cref="PlatformBadgeForeground"/> /
        /// <see cref="HasPlatformBadge"/> read, so changing <see cref="OwnedPlatformName"/> keeps
        /// the badge in sync without each caller hand-wiring the full list.
        /// </summary>
        public void RefreshPlatformBadge()
        {
            // These four are everything the badge binds to. A new badge property must be added
            // here, or changing the platform leaves it stale.
            OnPropertyChanged(nameof(HasPlatformBadge));
            OnPropertyChanged(nameof(PlatformBadgeAbbreviation));
            OnPropertyChanged(nameof(PlatformBadgeBrush));
            OnPropertyChanged(nameof(PlatformBadgeForeground));
        }

        /// <summary>
        /// Replaces the user edition style overrides from <c>config.json</c>, same pattern as
        /// <see cref="SetSpineStyleOverrides"/>: no filtering, so a blank
        /// <see cref="EditionBadgeStyle.EditionName"/> becomes a dead dictionary entry.
        /// </summary>
        public static void SetEditionBadgeStyleOverrides(IEnumerable<EditionBadgeStyle> overrides)
        {
            // Same rules as SetSpineStyleOverrides: names differing only by case, or a null name,
            // make ToDictionary throw, and the old table is kept on failure.
            ArgumentNullException.ThrowIfNull(overrides);
            _editionBadgeStyleOverrides = overrides.ToDictionary(
                o => o.EditionName,
                o => o,
                StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// User edition style overrides loaded from <c>config.json</c>, keyed by edition name
        /// (case-insensitive exact match) — the edition twin of <see cref="_spineStyleOverrides"/>.
        /// The "Standard" pseudo-edition never shows a banner at all (see <see cref="HasEdition"/>),
        /// so a "Standard" override entry is effectively dead config.
        /// </summary>
        private static Dictionary<string, EditionBadgeStyle> _editionBadgeStyleOverrides =
            new(StringComparer.OrdinalIgnoreCase);

        /// <summary>The config.json override row matching this game's current edition, or null.</summary>
        private EditionBadgeStyle? ActiveEditionOverride
            => string.IsNullOrEmpty(Edition) ? null : _editionBadgeStyleOverrides.GetValueOrDefault(Edition);

        /// <summary>
        /// Whether an edition banner should show at all: false when there's no edition recorded,
        /// or the edition is the "Standard" pseudo-edition.
        /// </summary>
        public bool HasEdition => !string.IsNullOrWhiteSpace(Edition)
            && !Edition.Equals("Standard", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// The banner's visible label: the config.json override when configured, otherwise the
        /// raw edition string itself.
        /// </summary>
        public string? EditionBannerLabel
            => ActiveEditionOverride?.LabelOverride is { Length: > 0 } labelOverride ? labelOverride : Edition;

        /// <summary>
        /// The banner's text colour: the config.json override when configured, otherwise white.
        /// </summary>
        public Brush EditionBannerForeground
        {
            // Falls back to white when there is no override or the override is blank.
            get
            {
                string? value = ActiveEditionOverride?.ForegroundColorOverride;
                if (string.IsNullOrWhiteSpace(value))
                {
                    value = DefaultEditionForegroundColor;
                }
                // A configured colour that ColorConverter cannot parse makes this getter throw.
                return new SolidColorBrush((Color)ColorConverter.ConvertFromString(value));
            }
        }

        /// <summary>
        /// The banner's background: a horizontal gradient derived from the configured override
        /// colour, or from <see cref="DefaultEditionBaseColor"/> when none — darker at the start
        /// and lighter toward the end, left-to-right. Frozen.
        /// </summary>
        public Brush EditionBannerBrush
        {
            // The banner gradient is computed from a single base colour. Both stops derive from
            // it, so one configured hex controls the whole banner.
            get
            {
                string? configured = ActiveEditionOverride?.BackgroundColorOverride;
                // A blank or whitespace override counts as unset.
                string hex = string.IsNullOrWhiteSpace(configured) ? DefaultEditionBaseColor : configured;

                // Color.FromRgb in the helpers below drops the alpha channel, so any transparency
                // in the configured colour is lost and the banner is always opaque.
                Color baseColor = (Color)ColorConverter.ConvertFromString(hex);
                // With the default #FF6B7580 (107,117,128), the dark start stop is 35% toward
                // black, which is (69,76,83). The light end stop is 45% toward white, which is
                // (173,179,185). The byte casts truncate fractions.
                var brush = new LinearGradientBrush(
                    DarkenTowards(baseColor, 0.35),
                    LightenTowards(baseColor, 0.45),
                    new System.Windows.Point(0, 0),
                    new System.Windows.Point(1, 0));
                // Each read creates a new brush. Freezing makes it immutable, so WPF can skip
                // change tracking on it and it can be shared across threads.
                brush.Freeze();
                return brush;
            }
        }

        /// <summary>
        /// Linearly blends <paramref name="color"/> toward black by <paramref name="amount"/>
        /// (0 = unchanged, 1 = fully black) — small local helper for
        /// <see cref="EditionBannerBrush"/>'s gradient stops.
        /// </summary>
        private static Color DarkenTowards(Color color, double amount) => Color.FromRgb(
            (byte)(color.R * (1 - amount)),
            (byte)(color.G * (1 - amount)),
            (byte)(color.B * (1 - amount)));

        /// <summary>
        /// Mirror of DarkenTowards, blending toward white: amount 0 leaves the colour unchanged and
        /// 1 gives white. For example, channel 128 at amount 0.45 becomes 128 + 127 × 0.45 =
        /// 185.15, which truncates to 185.
        /// </summary>
        private static Color LightenTowards(Color color, double amount) => Color.FromRgb(
            (byte)(color.R + ((255 - color.R) * amount)),
            (byte)(color.G + ((255 - color.G) * amount)),
            (byte)(color.B + ((255 - color.B) * amount)));

        // ----------------------------------------------------------------------------
        // Trivia & Cast (GameTrivia/GameVoiceActor entities). Backs the details panel's
        // editable lists; every row change is synced back to the model.
        // ----------------------------------------------------------------------------
        private bool _loadingTriviaCast;

        /// <summary>
        /// ObservableCollection does not raise these itself. They are re-notified only through
        /// RaiseTriviaCastCountsChanged, so any new change to the row lists must end there.
        /// </summary>
        public bool HasTrivia => TriviaItems.Count > 0;
        public bool HasNoTrivia => TriviaItems.Count == 0;
        public bool HasCast => CastEntries.Count > 0;
        public bool HasNoCast => CastEntries.Count == 0;

        /// <summary>
        /// The row lists are the editing source. The model's trivia and cast are rewritten from
        /// them as a whole on every change.
        /// </summary>
        public ObservableCollection<TriviaItemViewModel> TriviaItems { get; } = [];
        public ObservableCollection<CastEntryViewModel> CastEntries { get; } = [];

        /// <summary>
        /// Add-row commands; created in <see cref="InitializeTriviaCast"/> before the rows load.
        /// </summary>
        public RelayCommand AddTriviaCommand { get; private set; }
        public RelayCommand AddCastCommand { get; private set; }

        private void InitializeTriviaCast()
        {
            // The commands are created before the rows load, so bindings never see them null once
            // construction finishes. Each new row starts empty.
            AddTriviaCommand = new RelayCommand(_ => AddTriviaItem(""));
            AddCastCommand = new RelayCommand(_ => AddCastEntry("", null));
            LoadTriviaCastItems();
        }

        private void LoadTriviaCastItems()
        {
            // The flag stops each AddTriviaItem or AddCastEntry below from syncing. Otherwise the
            // first added row would overwrite the model's lists with a one-row copy while they are
            // still being read.
            _loadingTriviaCast = true;
            try
            {
                // Clearing and refilling rebuilds the rows from the model's current order. The old
                // rows are not unsubscribed here, but the collections no longer hold them.
                TriviaItems.Clear();
                foreach (GameTrivia trivia in GameTriviaCastEditing.OrderedTrivia(Model))
                {
                    AddTriviaItem(trivia.Text);
                }

                CastEntries.Clear();
                foreach (GameVoiceActor cast in GameTriviaCastEditing.OrderedCast(Model))
                {
                    AddCastEntry(cast.ActorName, cast.CharacterName);
                }
            }
            finally
            {
                // This sits in finally so that a failure while loading does not leave syncing
                // switched off for the rest of this instance's life.
                _loadingTriviaCast = false;
            }
            // The counts are raised once after the whole load, instead of once per row.
            RaiseTriviaCastCountsChanged();
        }

        private void AddTriviaItem(string text)
        {
            // The remove command expects the row itself as its parameter. A binding passing
            // anything else fails the cast.
            var item = new TriviaItemViewModel(text, new RelayCommand(p => RemoveTriviaItem((TriviaItemViewModel)p)));
            // Subscribing to each row is what makes an in-place text edit reach the model. A row
            // added without this handler would only sync when it is added or removed.
            item.PropertyChanged += OnTriviaCastRowChanged;
            TriviaItems.Add(item);
            // Skipped while loading. Otherwise the model is rewritten to include the new row.
            SyncTriviaCastToModel();
        }

        private void RemoveTriviaItem(TriviaItemViewModel item)
        {
            // Unsubscribe first, so a removed row can no longer trigger a sync through a late
            // change notification.
            item.PropertyChanged -= OnTriviaCastRowChanged;
            TriviaItems.Remove(item);
            SyncTriviaCastToModel();
        }

        private void AddCastEntry(string actorName, string? characterName)
        {
            // Same parameter rule as trivia rows: the remove command casts its parameter to the
            // cast entry.
            var entry = new CastEntryViewModel(actorName, characterName, new RelayCommand(p => RemoveCastEntry((CastEntryViewModel)p)));
            entry.PropertyChanged += OnTriviaCastRowChanged;
            CastEntries.Add(entry);
            SyncTriviaCastToModel();
        }

        private void RemoveCastEntry(CastEntryViewModel entry)
        {
            entry.PropertyChanged -= OnTriviaCastRowChanged;
            CastEntries.Remove(entry);
            SyncTriviaCastToModel();
        }

        private void OnTriviaCastRowChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e) => SyncTriviaCastToModel();

        /// <summary>
        /// This is the single path from the rows back to the model. Every add, remove or row edit
        /// lands here.
        /// </summary>
        private void SyncTriviaCastToModel()
        {
            // Suppressed only during LoadTriviaCastItems, where the model is already the source.
            if (_loadingTriviaCast)
            {
                return;
            }

            // The model's trivia is replaced wholesale in the collection's current order, so the
            // row order on screen becomes the stored order.
            GameTriviaCastEditing.ReplaceTrivia(Model, TriviaItems.Select(i => i.Text));
            GameTriviaCastEditing.ReplaceCast(Model,
                CastEntries.Select(c => (c.ActorName, string.IsNullOrWhiteSpace(c.CharacterName) ? null : c.CharacterName)));
            RaiseTriviaCastCountsChanged();
        }

        private void RaiseTriviaCastCountsChanged()
        {
            OnPropertyChanged(nameof(HasTrivia));
            OnPropertyChanged(nameof(HasNoTrivia));
            OnPropertyChanged(nameof(HasCast));
            OnPropertyChanged(nameof(HasNoCast));
        }

        /// <summary>
        /// Re-notifies what the edition banner reads, so changing <see cref="Edition"/> — or a
        /// bulk refresh — keeps the banner in sync without each caller hand-wiring the full list.
        /// </summary>
        public void RefreshEditionBadge()
        {
            // Everything the edition banner binds to. A new banner property must be added here, or
            // an edition change leaves it stale.
            OnPropertyChanged(nameof(HasEdition));
            OnPropertyChanged(nameof(EditionBannerLabel));
            OnPropertyChanged(nameof(EditionBannerBrush));
            OnPropertyChanged(nameof(EditionBannerForeground));
        }

        public string Genre
        {
            get => Model.Genre ?? "";
            set { Model.Genre = value; OnPropertyChanged(nameof(Genre)); }
        }

        /// <summary>
        /// A whitespace-only override counts as unset, so clearing the text box reverts the display
        /// to IGDB's summary.
        /// </summary>
        public string Summary
        {
            // The user's summary override when set, otherwise IGDB's own summary.
            get => string.IsNullOrWhiteSpace(Model.SummaryOverride) ? Model.Summary ?? "" : Model.SummaryOverride!;
            set
            {
                Model.SummaryOverride = value;
                OnPropertyChanged(nameof(Summary));
                OnPropertyChanged(nameof(IsSummaryOverridden));
            }
        }

        /// <summary>Whether <see cref="Summary"/> is a user override rather than IGDB's own summary — see <see cref="IsNameOverridden"/>.</summary>
        public bool IsSummaryOverridden => !Model.IsCustomGame && !string.IsNullOrWhiteSpace(Model.SummaryOverride);

        public string IgdbUrl => Model.IgdbUrl ?? "";

        /// <summary>
        /// This is parsed from PlatformsJson on every read. It is not cached, so it always reflects
        /// the current JSON.
        /// </summary>
        public string PlatformsDisplay => ShelfGameMapper.DeserializePlatformsDisplay(Model.PlatformsJson);

        /// <summary>
        /// The setter writes only the override. Setting null clears the override, and the effective
        /// date falls back to the model's own value.
        /// </summary>
        public DateTimeOffset? FirstReleaseDate
        {
            get => Model.EffectiveFirstReleaseDate;
            set
            {
                Model.FirstReleaseDateOverride = value;
                OnPropertyChanged(nameof(FirstReleaseDate));
                OnPropertyChanged(nameof(ReleaseDateDisplay));
                OnPropertyChanged(nameof(IsFirstReleaseDateOverridden));
            }
        }

        public bool IsFirstReleaseDateOverridden => !Model.IsCustomGame && Model.FirstReleaseDateOverride.HasValue;

        /// <summary>
        /// The date is formatted from the offset value as stored, with no conversion to local time.
        /// </summary>
        public string ReleaseDateDisplay => FirstReleaseDate?.ToString("yyyy-MM-dd") ?? "Unknown";

        /// <summary>
        /// Converts to local time before formatting. For example, a date added late in the evening
        /// UTC can show as the next day in zones east of UTC.
        /// </summary>
        public string DateAddedDisplay => Model.DateAdded.LocalDateTime.ToString("yyyy-MM-dd");

        public DateTimeOffset DateAdded => Model.DateAdded;

        public int? UserRating
        {
            get => Model.UserRating;
            set
            {
                Model.UserRating = value;
                OnPropertyChanged(nameof(UserRating));
                OnPropertyChanged(nameof(UserRatingDisplay));
            }
        }

        public LoanStatus LoanStatus
        {
            get => Model.LoanStatus;
            set
            {
                Model.LoanStatus = value;
                OnPropertyChanged(nameof(LoanStatus));
                OnPropertyChanged(nameof(LoanStatusDisplay));
            }
        }

        public PlayStatus PlayStatus
        {
            get => Model.PlayStatus;
            set
            {
                Model.PlayStatus = value;
                OnPropertyChanged(nameof(PlayStatus));
                OnPropertyChanged(nameof(PlayStatusDisplay));
            }
        }

        public OwnershipStatus OwnershipStatus
        {
            get => Model.OwnershipStatus;
            set
            {
                Model.OwnershipStatus = value;
                OnPropertyChanged(nameof(OwnershipStatus));
                OnPropertyChanged(nameof(OwnershipDisplay));
            }
        }

        public DateTimeOffset? DateAcquired
        {
            get => Model.DateAcquired;
            set
            {
                Model.DateAcquired = value;
                OnPropertyChanged(nameof(DateAcquired));
                OnPropertyChanged(nameof(DateAcquiredDisplay));
            }
        }

        /// <summary>
        /// An unset acquisition date shows as empty text rather than "Unknown", unlike
        /// ReleaseDateDisplay.
        /// </summary>
        public string DateAcquiredDisplay => Model.DateAcquired?.ToString("yyyy-MM-dd") ?? "";

        public decimal? PurchasePrice
        {
            get => Model.PurchasePrice;
            set
            {
                Model.PurchasePrice = value;
                OnPropertyChanged(nameof(PurchasePrice));
            }
        }

        private string? _purchasePriceText;

        /// <summary>
        /// Editable text backing for the purchase price. Blank clears
        /// <see cref="ShelfGame.PurchasePrice"/>, parseable text commits it on every change,
        /// and unparseable text is never rejected outright — it is only kept as text.
        /// </summary>
        public string PurchasePriceText
        {
            // Cached text wins over the model value, so text that cannot be parsed, typed
            // mid-edit, stays visible instead of snapping back. RefreshOverridableFields clears
            // the cache.
            get => _purchasePriceText ?? (Model.PurchasePrice?.ToString() ?? "");
            set
            {
                _purchasePriceText = value;
                OnPropertyChanged(nameof(PurchasePriceText));
                if (string.IsNullOrWhiteSpace(value))
                {
                    Model.PurchasePrice = null;
                    OnPropertyChanged(nameof(PurchasePrice));
                }
                else if (decimal.TryParse(value, out decimal parsed))
                {
                    Model.PurchasePrice = parsed;
                    OnPropertyChanged(nameof(PurchasePrice));
                }
                // An unparseable value (e.g. mid-typing) is only remembered in _purchasePriceText —
                // only the parseable subset ever reaches Model.PurchasePrice.
            }
        }

        public string Edition
        {
            get => Model.Edition;
            // A blank edition is stored as "Standard". HasEdition treats that as no edition, so
            // clearing the field hides the banner.
            set { Model.Edition = string.IsNullOrWhiteSpace(value) ? "Standard" : value; OnPropertyChanged(nameof(Edition)); RefreshEditionBadge(); }
        }

        public long OwnedPlatformId
        {
            get => Model.OwnedPlatformId;
            set { Model.OwnedPlatformId = value; OnPropertyChanged(nameof(OwnedPlatformId)); OnPropertyChanged(nameof(OwnedPlatformIdForPicker)); }
        }

        // ComboBox.SelectedValue binds nullable; an id of 0 shows as nothing selected, and a
        // null set just leaves the current value as-is rather than ever persisting a bogus id.
        public long? OwnedPlatformIdForPicker
        {
            // 0 means no platform chosen. The picker sees null so it selects nothing instead of
            // looking for an item with id 0.
            get => Model.OwnedPlatformId == 0 ? null : Model.OwnedPlatformId;
            // A null from the ComboBox is ignored, so clearing the selection never writes 0 or
            // overwrites the stored id.
            set { if (value != null) OwnedPlatformId = value.Value; }
        }

        // Every platform release found on IGDB for this game, computed straight from the
        // persisted PlatformsJson.
        public List<ShelfGameMapper.PlatformEntry> AvailablePlatformEntries => ShelfGameMapper.DeserializePlatformEntries(Model.PlatformsJson);

        /// <summary>Physical/digital/other.</summary>
        public MediaType MediaType
        {
            get => Model.MediaType;
            // Format, completeness and condition displays all depend on the game being Physical,
            // so a media-type change must re-notify them and the format badge too.
            set { Model.MediaType = value; OnPropertyChanged(nameof(MediaType)); OnPropertyChanged(nameof(MediaTypeDisplay)); OnPropertyChanged(nameof(MediaFormatDisplay)); OnPropertyChanged(nameof(CompletenessDisplay)); OnPropertyChanged(nameof(ConditionDisplay)); RefreshMediaFormatBadge(); }
        }

        /// <summary>Physical games only; ignored downstream when <see cref="MediaType"/> is not Physical.</summary>
        public MediaFormat MediaFormat
        {
            get => Model.MediaFormat;
            // The badge is re-evaluated because its icon and colour come from the format name.
            set { Model.MediaFormat = value; OnPropertyChanged(nameof(MediaFormat)); OnPropertyChanged(nameof(MediaFormatDisplay)); RefreshMediaFormatBadge(); }
        }

        public GameCompleteness Completeness
        {
            get => Model.Completeness;
            set { Model.Completeness = value; OnPropertyChanged(nameof(Completeness)); OnPropertyChanged(nameof(CompletenessDisplay)); }
        }

        public GameCondition Condition
        {
            get => Model.Condition;
            set { Model.Condition = value; OnPropertyChanged(nameof(Condition)); OnPropertyChanged(nameof(ConditionDisplay)); }
        }

        private void RefreshMediaFormatBadge()
        {
            // Everything the media-format badge binds to. It is kept together so MediaType and
            // MediaFormat changes refresh the same set.
            OnPropertyChanged(nameof(HasMediaFormatBadge));
            OnPropertyChanged(nameof(MediaFormatBadgeIconSource));
            OnPropertyChanged(nameof(MediaFormatBadgeBrush));
        }

        public string PersonalNotes
        {
            get => Model.PersonalNotes;
            set { Model.PersonalNotes = value; OnPropertyChanged(nameof(PersonalNotes)); }
        }

        public string OwnershipDisplay => Model.OwnershipStatus.ToString();

        public string PlayStatusDisplay => Model.PlayStatus.ToString();

        public string LoanStatusDisplay => Model.LoanStatus.ToString();

        /// <summary>
        /// For example, a rating of 7 shows as "7/10". A null rating shows "Not rated".
        /// </summary>
        public string UserRatingDisplay => Model.UserRating.HasValue ? $"{Model.UserRating}/10" : "Not rated";

        // Empty for an unknown media type/format, and for format/completeness/condition
        // when the game is not a physical one.
        public string MediaTypeDisplay => Model.MediaType != MediaType.Unknown ? Model.MediaType.ToString() : "";
        /// <summary>
        /// Format, completeness and condition are blank for non-physical games even when the model
        /// still holds stale values from an earlier physical setting.
        /// </summary>
        public string MediaFormatDisplay => Model.MediaType == MediaType.Physical && Model.MediaFormat != MediaFormat.Unknown ? Model.MediaFormat.ToString() : "";
        public string CompletenessDisplay => Model.MediaType == MediaType.Physical && Model.Completeness != GameCompleteness.Unknown ? Model.Completeness.ToString() : "";
        public string ConditionDisplay => Model.MediaType == MediaType.Physical && Model.Condition != GameCondition.Unknown ? Model.Condition.ToString() : "";

        /// <summary>
        /// The card's media-format icon/colour — see <see cref="MediaFormatIconHelper"/>
        /// for the resolution. Only physical games get a badge.
        /// </summary>
        private MediaFormatIconHelper.Badge? MediaFormatBadge =>
            Model.MediaType != MediaType.Physical ? null : MediaFormatIconHelper.GetBadge(Model.MediaFormat.ToString());

        /// <summary>False hides the card's media-format badge entirely, same pattern as <see cref="HasPlatformBadge"/>.</summary>
        public bool HasMediaFormatBadge => MediaFormatBadge is not null;

        /// <summary>The badge's icon pack; null when <see cref="HasMediaFormatBadge"/> is false.</summary>
        public string? MediaFormatBadgeIconSource => MediaFormatBadge?.IconPack;

        /// <summary>The badge's fill colour; null when <see cref="HasMediaFormatBadge"/> is false.</summary>
        public Brush? MediaFormatBadgeBrush
        {
            get
            {
                MediaFormatIconHelper.Badge? badge = MediaFormatBadge;
                // The helper's hex colour must be a string that ColorConverter accepts, or this
                // getter throws.
                return badge is null ? null : new SolidColorBrush((Color)ColorConverter.ConvertFromString(badge.ColorHex));
            }
        }

        /// <summary>
        /// The user's genre override when set, otherwise IGDB's genre names comma-joined.
        /// </summary>
        public string AllGenres
        {
            // A whitespace-only override counts as unset. The same rule holds for every string
            // override below, which is why writing a blank value acts as a revert.
            get => string.IsNullOrWhiteSpace(Model.GenresOverride) ? ShelfGameMapper.DeserializeNameListDisplay(Model.GenresJson) : Model.GenresOverride!;
            set { Model.GenresOverride = value; OnPropertyChanged(nameof(AllGenres)); OnPropertyChanged(nameof(IsAllGenresOverridden)); }
        }

        /// <summary>Whether <see cref="AllGenres"/> is a user override rather than IGDB's — see <see cref="IsNameOverridden"/>.</summary>
        public bool IsAllGenresOverridden => !Model.IsCustomGame && !string.IsNullOrWhiteSpace(Model.GenresOverride);

        public string Themes
        {
            get => string.IsNullOrWhiteSpace(Model.ThemesOverride) ? ShelfGameMapper.DeserializeNameListDisplay(Model.ThemesJson) : Model.ThemesOverride!;
            set { Model.ThemesOverride = value; OnPropertyChanged(nameof(Themes)); OnPropertyChanged(nameof(IsThemesOverridden)); }
        }

        /// <summary>Whether <see cref="Themes"/> is a user override rather than IGDB's — see <see cref="IsNameOverridden"/>.</summary>
        public bool IsThemesOverridden => !Model.IsCustomGame && !string.IsNullOrWhiteSpace(Model.ThemesOverride);

        public string GameModes
        {
            get => string.IsNullOrWhiteSpace(Model.GameModesOverride) ? ShelfGameMapper.DeserializeNameListDisplay(Model.GameModesJson) : Model.GameModesOverride!;
            set { Model.GameModesOverride = value; OnPropertyChanged(nameof(GameModes)); OnPropertyChanged(nameof(IsGameModesOverridden)); }
        }

        /// <summary>Whether <see cref="GameModes"/> is a user override rather than IGDB's — see <see cref="IsNameOverridden"/>.</summary>
        public bool IsGameModesOverridden => !Model.IsCustomGame && !string.IsNullOrWhiteSpace(Model.GameModesOverride);

        public string PlayerPerspectives
        {
            get => string.IsNullOrWhiteSpace(Model.PlayerPerspectivesOverride) ? ShelfGameMapper.DeserializeNameListDisplay(Model.PlayerPerspectivesJson) : Model.PlayerPerspectivesOverride!;
            set { Model.PlayerPerspectivesOverride = value; OnPropertyChanged(nameof(PlayerPerspectives)); OnPropertyChanged(nameof(IsPlayerPerspectivesOverridden)); }
        }

        /// <summary>Whether <see cref="PlayerPerspectives"/> is a user override rather than IGDB's — see <see cref="IsNameOverridden"/>.</summary>
        public bool IsPlayerPerspectivesOverridden => !Model.IsCustomGame && !string.IsNullOrWhiteSpace(Model.PlayerPerspectivesOverride);

        // Developer/Publisher: the user's override when set, otherwise IGDB's involved
        // companies filtered to developers/publishers respectively.
        public string Developer
        {
            get => string.IsNullOrWhiteSpace(Model.DeveloperOverride) ? ShelfGameMapper.DeserializeCompaniesDisplay(Model.InvolvedCompaniesJson, developerFilter: true) : Model.DeveloperOverride!;
            set { Model.DeveloperOverride = value; OnPropertyChanged(nameof(Developer)); OnPropertyChanged(nameof(IsDeveloperOverridden)); }
        }

        /// <summary>Whether <see cref="Developer"/> is a user override rather than IGDB's — see <see cref="IsNameOverridden"/>.</summary>
        public bool IsDeveloperOverridden => !Model.IsCustomGame && !string.IsNullOrWhiteSpace(Model.DeveloperOverride);

        public string Publisher
        {
            // The same InvolvedCompaniesJson feeds both Developer and Publisher. Only the
            // isDeveloper flag separates them.
            get => string.IsNullOrWhiteSpace(Model.PublisherOverride) ? ShelfGameMapper.DeserializeCompaniesDisplay(Model.InvolvedCompaniesJson, developerFilter: false) : Model.PublisherOverride!;
            set { Model.PublisherOverride = value; OnPropertyChanged(nameof(Publisher)); OnPropertyChanged(nameof(IsPublisherOverridden)); }
        }

        /// <summary>Whether <see cref="Publisher"/> is a user override rather than IGDB's — see <see cref="IsNameOverridden"/>.</summary>
        public bool IsPublisherOverridden => !Model.IsCustomGame && !string.IsNullOrWhiteSpace(Model.PublisherOverride);

        public double? IgdbRating
        {
            // Only the override is written. Setting null clears it, and the IGDB value shows
            // again.
            get => Model.IgdbRatingOverride ?? Model.IgdbRating;
            set { Model.IgdbRatingOverride = value; OnPropertyChanged(nameof(IgdbRating)); OnPropertyChanged(nameof(IsIgdbRatingOverridden)); }
        }

        /// <summary>Whether <see cref="IgdbRating"/> is a user override rather than IGDB's — see <see cref="IsNameOverridden"/>.</summary>
        public bool IsIgdbRatingOverridden => ShowRevert(Model.IgdbRatingOverride.HasValue);

        public double? AggregatedRating
        {
            get => Model.AggregatedRatingOverride ?? Model.AggregatedRating;
            set { Model.AggregatedRatingOverride = value; OnPropertyChanged(nameof(AggregatedRating)); OnPropertyChanged(nameof(IsAggregatedRatingOverridden)); }
        }

        /// <summary>Whether <see cref="AggregatedRating"/> is a user override rather than IGDB's — see <see cref="IsNameOverridden"/>.</summary>
        public bool IsAggregatedRatingOverridden => ShowRevert(Model.AggregatedRatingOverride.HasValue);

        /// <summary>IGDB <c>category</c> with an editable override.</summary>
        public GameCategory? Category
        {
            // Setting null clears the override and falls back to the IGDB category.
            get => Model.CategoryOverride ?? Model.Category;
            set { Model.CategoryOverride = value; OnPropertyChanged(nameof(Category)); OnPropertyChanged(nameof(IsCategoryOverridden)); OnPropertyChanged(nameof(CategoryDisplay)); }
        }

        /// <summary>Whether <see cref="Category"/> is a user override rather than IGDB's — see <see cref="IsNameOverridden"/>.</summary>
        public bool IsCategoryOverridden => !Model.IsCustomGame && Model.CategoryOverride.HasValue;

        /// <summary>The category name, or "" when there is none.</summary>
        public string CategoryDisplay => Category?.ToString() ?? "";

        public GameReleaseStatus? ReleaseStatus
        {
            get => Model.ReleaseStatusOverride ?? Model.ReleaseStatus;
            set { Model.ReleaseStatusOverride = value; OnPropertyChanged(nameof(ReleaseStatus)); OnPropertyChanged(nameof(IsReleaseStatusOverridden)); OnPropertyChanged(nameof(ReleaseStatusDisplay)); }
        }

        /// <summary>Whether <see cref="ReleaseStatus"/> is a user override — see <see cref="IsNameOverridden"/>.</summary>
        public bool IsReleaseStatusOverridden => !Model.IsCustomGame && Model.ReleaseStatusOverride.HasValue;

        /// <summary>The release status name, or "" when there is none; see <see cref="CategoryDisplay"/>.</summary>
        public string ReleaseStatusDisplay => ReleaseStatus?.ToString() ?? "";

        public string Storyline
        {
            get => string.IsNullOrWhiteSpace(Model.StorylineOverride) ? Model.Storyline ?? "" : Model.StorylineOverride!;
            set { Model.StorylineOverride = value; OnPropertyChanged(nameof(Storyline)); OnPropertyChanged(nameof(IsStorylineOverridden)); }
        }

        /// <summary>Whether <see cref="Storyline"/> is a user override rather than IGDB's — see <see cref="IsNameOverridden"/>.</summary>
        public bool IsStorylineOverridden => !Model.IsCustomGame && !string.IsNullOrWhiteSpace(Model.StorylineOverride);

        /// <summary>
        /// Every franchise name: the user's override when set, otherwise IGDB's franchise
        /// names comma-joined.
        /// </summary>
        public string AllFranchises
        {
            get => string.IsNullOrWhiteSpace(Model.FranchiseOverride) ? ShelfGameMapper.DeserializeNameListDisplay(Model.FranchisesJson) : Model.FranchiseOverride!;
            set { Model.FranchiseOverride = value; OnPropertyChanged(nameof(AllFranchises)); OnPropertyChanged(nameof(IsAllFranchisesOverridden)); }
        }

        /// <summary>Whether <see cref="AllFranchises"/> is a user override rather than IGDB's — see <see cref="IsNameOverridden"/>.</summary>
        public bool IsAllFranchisesOverridden => !Model.IsCustomGame && !string.IsNullOrWhiteSpace(Model.FranchiseOverride);

        /// <summary>The single active franchise name.</summary>
        public string Franchise
        {
            // This single franchise has no override or revert, unlike AllFranchises, and is not
            // tied to FranchisesJson here.
            get => Model.Franchise ?? "";
            set { Model.Franchise = value; OnPropertyChanged(nameof(Franchise)); }
        }

        public string Keywords
        {
            get => string.IsNullOrWhiteSpace(Model.KeywordsOverride) ? ShelfGameMapper.DeserializeNameListDisplay(Model.KeywordsJson) : Model.KeywordsOverride!;
            set { Model.KeywordsOverride = value; OnPropertyChanged(nameof(Keywords)); OnPropertyChanged(nameof(IsKeywordsOverridden)); }
        }

        /// <summary>Whether <see cref="Keywords"/> is a user override rather than IGDB's — see <see cref="IsNameOverridden"/>.</summary>
        public bool IsKeywordsOverridden => !Model.IsCustomGame && !string.IsNullOrWhiteSpace(Model.KeywordsOverride);

        public string AlternativeNames
        {
            get => string.IsNullOrWhiteSpace(Model.AlternativeNamesOverride) ? ShelfGameMapper.DeserializeNameListDisplay(Model.AlternativeNamesJson) : Model.AlternativeNamesOverride!;
            set { Model.AlternativeNamesOverride = value; OnPropertyChanged(nameof(AlternativeNames)); OnPropertyChanged(nameof(IsAlternativeNamesOverridden)); }
        }

        /// <summary>Whether <see cref="AlternativeNames"/> is a user override rather than IGDB's — see <see cref="IsNameOverridden"/>.</summary>
        public bool IsAlternativeNamesOverridden => !Model.IsCustomGame && !string.IsNullOrWhiteSpace(Model.AlternativeNamesOverride);

        public string MultiplayerModes
        {
            get => string.IsNullOrWhiteSpace(Model.MultiplayerModesOverride) ? ShelfGameMapper.DeserializeMultiplayerModesDisplay(Model.MultiplayerModesJson) : Model.MultiplayerModesOverride!;
            set { Model.MultiplayerModesOverride = value; OnPropertyChanged(nameof(MultiplayerModes)); OnPropertyChanged(nameof(IsMultiplayerModesOverridden)); }
        }

        /// <summary>Whether <see cref="MultiplayerModes"/> is a user override rather than IGDB's — see <see cref="IsNameOverridden"/>.</summary>
        public bool IsMultiplayerModesOverridden => !Model.IsCustomGame && !string.IsNullOrWhiteSpace(Model.MultiplayerModesOverride);

        public string AgeRatings
        {
            get => string.IsNullOrWhiteSpace(Model.AgeRatingsOverride) ? ShelfGameMapper.DeserializeAgeRatingsDisplay(Model.AgeRatingsJson) : Model.AgeRatingsOverride!;
            set { Model.AgeRatingsOverride = value; OnPropertyChanged(nameof(AgeRatings)); OnPropertyChanged(nameof(IsAgeRatingsOverridden)); }
        }

        /// <summary>Whether <see cref="AgeRatings"/> is a user override rather than IGDB's — see <see cref="IsNameOverridden"/>.</summary>
        public bool IsAgeRatingsOverridden => !Model.IsCustomGame && !string.IsNullOrWhiteSpace(Model.AgeRatingsOverride);

        public string RelatedTitles
        {
            get => string.IsNullOrWhiteSpace(Model.RelatedTitlesOverride) ? ShelfGameMapper.DeserializeRelatedTitlesDisplay(Model.RelatedTitlesJson) : Model.RelatedTitlesOverride!;
            set { Model.RelatedTitlesOverride = value; OnPropertyChanged(nameof(RelatedTitles)); OnPropertyChanged(nameof(IsRelatedTitlesOverridden)); }
        }

        /// <summary>Whether <see cref="RelatedTitles"/> is a user override rather than IGDB's — see <see cref="IsNameOverridden"/>.</summary>
        public bool IsRelatedTitlesOverridden => !Model.IsCustomGame && !string.IsNullOrWhiteSpace(Model.RelatedTitlesOverride);

        /// <summary>
        /// Raw IGDB screenshot image ids; <see cref="ScreenshotUrls"/> builds URLs from the first four.
        /// </summary>
        public List<string> ScreenshotImageIds => ShelfGameMapper.DeserializeScreenshots(Model.ScreenshotsJson);

        /// <summary>Medium-size URLs for up to four screenshots.</summary>
        public List<string> ScreenshotUrls => ScreenshotImageIds.Take(4).Select(id => $"https://images.igdb.com/igdb/image/upload/t_screenshot_med/{id}.jpg").ToList();

        /// <summary>Raw <c>(VideoId, Name)</c> pairs (see <see cref="ShelfGameMapper.DeserializeVideos"/>).</summary>
        public List<(string VideoId, string Name)> VideoEntries => ShelfGameMapper.DeserializeVideos(Model.VideosJson);

        /// <summary>YouTube watch URLs for <see cref="VideoEntries"/>.</summary>
        public List<string> VideoLinks => VideoEntries.Select(v => $"https://www.youtube.com/watch?v={v.VideoId}").ToList();

        /// <summary>Similar games' names joined for the details panel's read-only info row.</summary>
        public string SimilarGamesDisplay => ShelfGameMapper.DeserializeNameListDisplay(Model.SimilarGamesJson);

        /// <summary>Raw per-release date entry list (see <see cref="ShelfGameMapper.DeserializeReleaseDateEntries"/>).</summary>
        public List<string> ReleaseDateEntries => ShelfGameMapper.DeserializeReleaseDateEntries(Model.ReleaseDatesJson);

        /// <summary>Human-readable release-date list for the details panel's own read-only info row.</summary>
        public string ReleaseDatesDisplay => ShelfGameMapper.DeserializeReleaseDatesDisplay(Model.ReleaseDatesJson);

        private BitmapImage? _coverImage;
        /// <summary>
        /// Starts true, so the card shows its loading state until the cover loader sets this to
        /// false.
        /// </summary>
        private bool _isCoverLoading = true;

        public BitmapImage? CoverImage
        {
            get => _coverImage;
            set
            {
                // HasNoCoverImage has no storage of its own, so it is re-raised alongside
                // CoverImage.
                if (SetField(ref _coverImage, value, nameof(CoverImage)))
                {
                    OnPropertyChanged(nameof(HasNoCoverImage));
                }
            }
        }

        public bool HasNoCoverImage => CoverImage is null;

        public bool IsCoverLoading
        {
            get => _isCoverLoading;
            set => SetField(ref _isCoverLoading, value, nameof(IsCoverLoading));
        }

        public string? CoverImageId => Model.CoverImageId;

        public string? CustomArtworkPath => Model.CustomArtworkPath;

        public bool UseCustomArtwork => Model.UseCustomArtwork;

        /// <summary>
        /// Re-notifies every editable/overridable field and reloads the trivia/cast rows, e.g.
        /// after the underlying model was changed elsewhere.
        /// </summary>
        public void RefreshOverridableFields()
        {
            // This list must mirror every property that reads Model. A field left out here keeps
            // showing its old value after the model changes elsewhere.
            OnPropertyChanged(nameof(Genre));
            OnPropertyChanged(nameof(AllGenres));
            OnPropertyChanged(nameof(IsAllGenresOverridden));
            OnPropertyChanged(nameof(Developer));
            OnPropertyChanged(nameof(IsDeveloperOverridden));
            OnPropertyChanged(nameof(Publisher));
            OnPropertyChanged(nameof(IsPublisherOverridden));
            OnPropertyChanged(nameof(FirstReleaseDate));
            OnPropertyChanged(nameof(ReleaseDateDisplay));
            OnPropertyChanged(nameof(IsFirstReleaseDateOverridden));
            OnPropertyChanged(nameof(Themes));
            OnPropertyChanged(nameof(IsThemesOverridden));
            OnPropertyChanged(nameof(GameModes));
            OnPropertyChanged(nameof(IsGameModesOverridden));
            OnPropertyChanged(nameof(PlayerPerspectives));
            OnPropertyChanged(nameof(IsPlayerPerspectivesOverridden));
            OnPropertyChanged(nameof(Summary));
            OnPropertyChanged(nameof(IsSummaryOverridden));
            OnPropertyChanged(nameof(Name));
            OnPropertyChanged(nameof(IsNameOverridden));
            OnPropertyChanged(nameof(OwnedPlatformId));
            OnPropertyChanged(nameof(OwnedPlatformIdForPicker));
            OnPropertyChanged(nameof(OwnedPlatformName));
            // Raised after OwnedPlatformName, so the badge reads the new platform.
            RefreshPlatformBadge();
            OnPropertyChanged(nameof(MediaType));
            OnPropertyChanged(nameof(MediaTypeDisplay));
            OnPropertyChanged(nameof(MediaFormat));
            OnPropertyChanged(nameof(MediaFormatDisplay));
            // Called after MediaType and MediaFormat are re-notified, matching the order used by
            // their setters.
            RefreshMediaFormatBadge();
            OnPropertyChanged(nameof(Completeness));
            OnPropertyChanged(nameof(CompletenessDisplay));
            OnPropertyChanged(nameof(Condition));
            OnPropertyChanged(nameof(ConditionDisplay));
            OnPropertyChanged(nameof(PlayStatus));
            OnPropertyChanged(nameof(PlayStatusDisplay));
            OnPropertyChanged(nameof(UserRating));
            OnPropertyChanged(nameof(UserRatingDisplay));
            OnPropertyChanged(nameof(LoanStatus));
            OnPropertyChanged(nameof(LoanStatusDisplay));
            OnPropertyChanged(nameof(PersonalNotes));
            OnPropertyChanged(nameof(OwnershipStatus));
            OnPropertyChanged(nameof(OwnershipDisplay));
            OnPropertyChanged(nameof(DateAcquired));
            OnPropertyChanged(nameof(DateAcquiredDisplay));
            // The cached price text is dropped first, so PurchasePriceText is re-read from the
            // model instead of showing leftover typed text.
            _purchasePriceText = null;
            OnPropertyChanged(nameof(PurchasePrice));
            OnPropertyChanged(nameof(PurchasePriceText));
            OnPropertyChanged(nameof(Edition));
            // Raised after Edition, so the banner reads the new edition.
            RefreshEditionBadge();
            OnPropertyChanged(nameof(IgdbRating));
            OnPropertyChanged(nameof(IsIgdbRatingOverridden));
            OnPropertyChanged(nameof(AggregatedRating));
            OnPropertyChanged(nameof(IsAggregatedRatingOverridden));
            OnPropertyChanged(nameof(Category));
            OnPropertyChanged(nameof(IsCategoryOverridden));
            OnPropertyChanged(nameof(CategoryDisplay));
            OnPropertyChanged(nameof(ReleaseStatus));
            OnPropertyChanged(nameof(IsReleaseStatusOverridden));
            OnPropertyChanged(nameof(ReleaseStatusDisplay));
            OnPropertyChanged(nameof(Storyline));
            OnPropertyChanged(nameof(IsStorylineOverridden));
            OnPropertyChanged(nameof(AllFranchises));
            OnPropertyChanged(nameof(IsAllFranchisesOverridden));
            OnPropertyChanged(nameof(Franchise));
            OnPropertyChanged(nameof(Keywords));
            OnPropertyChanged(nameof(IsKeywordsOverridden));
            OnPropertyChanged(nameof(AlternativeNames));
            OnPropertyChanged(nameof(IsAlternativeNamesOverridden));
            OnPropertyChanged(nameof(MultiplayerModes));
            OnPropertyChanged(nameof(IsMultiplayerModesOverridden));
            OnPropertyChanged(nameof(AgeRatings));
            OnPropertyChanged(nameof(IsAgeRatingsOverridden));
            OnPropertyChanged(nameof(RelatedTitles));
            OnPropertyChanged(nameof(IsRelatedTitlesOverridden));
            // The trivia and cast rows are rebuilt from the model last. Loading suppresses
            // syncing, so this rebuild never writes back into the model it is reading.
            LoadTriviaCastItems();
        }
    }
}
