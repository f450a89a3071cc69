using AlbeRen.AlbeRenServices;
using AlbeRen.AlbeRenServices.Models;
using AlbeRen.AlbeRenServices.Theming;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace AlbeRen.AlbeRenWPF.ViewModels
{
    /// <summary>
    /// View model wrapper for an OwnedPlatform entity.
    /// Provides properties for data binding in the WPF UI.
    /// </summary>
    public class OwnedPlatformViewModel : ViewModelBase
    {
        private readonly OwnedPlatform _model;

        // Version names that duplicate the platform name and add no information.
        private const string InitialVersionPlaceholder = "Initial Version";

        public OwnedPlatformViewModel(OwnedPlatform model)
        {
            _model = model ?? throw new ArgumentNullException(nameof(model));
        }

        /// <summary>
        /// Gets the underlying OwnedPlatform entity.
        /// </summary>
        public OwnedPlatform Model => _model;

        public long Id => _model.Id;

        public long IgdbPlatformId => _model.IgdbPlatformId;

        public string PlatformName => _model.PlatformName ?? "Unknown";

        public string? VersionName => _model.VersionName;

        /// <summary>
        /// The name shown to the user - the IGDB version name when there is
        /// one, falling back to the platform name. IGDB stores a placeholder
        /// version called "Initial Version" when a platform has no real
        /// version; that placeholder duplicates the platform name, so it's
        /// treated the same as having no version at all. The stored
        /// VersionName and PlatformName themselves are left untouched.
        /// </summary>
        public string Name
        {
            get
            {
                var version = VersionName;
                // A whitespace-only version counts as missing, and the placeholder check ignores
                // case, so "initial version" also falls back to PlatformName.
                if (!string.IsNullOrWhiteSpace(version) && !version.Equals(InitialVersionPlaceholder, StringComparison.OrdinalIgnoreCase))
                    return version;
                return PlatformName;
            }
        }

        /// <summary>
        /// Gets or sets a user-specified abbreviation override.
        /// If set, this takes precedence over the IGDB abbreviation.
        /// </summary>
        public string? Abbreviation
        {
            // A blank or whitespace override falls back to the IGDB value, so setting "" or "  "
            // clears the override without storing null.
            get => string.IsNullOrWhiteSpace(_model.AbbreviationOverride) ? _model.Abbreviation : _model.AbbreviationOverride;
            set
            {
                // The raw value is stored as given, whitespace included; the getter is what treats
                // blanks as no override.
                _model.AbbreviationOverride = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsAbbreviationOverridden));
                // DisplayName is built from Abbreviation, so it must be re-announced here or the
                // combined label goes stale.
                OnPropertyChanged(nameof(DisplayName));
            }
        }

        public bool IsAbbreviationOverridden => !string.IsNullOrWhiteSpace(_model.AbbreviationOverride);

        /// <summary>
        /// Alternative name from IGDB, with a user override - an alias
        /// frequently printed on box art.
        /// </summary>
        public string? AlternativeName
        {
            get => string.IsNullOrWhiteSpace(_model.AlternativeNameOverride) ? _model.AlternativeName : _model.AlternativeNameOverride;
            set
            {
                _model.AlternativeNameOverride = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsAlternativeNameOverridden));
            }
        }

        public bool IsAlternativeNameOverridden => !string.IsNullOrWhiteSpace(_model.AlternativeNameOverride);

        /// <summary>
        /// Industry generation number from IGDB, with a user override.
        /// </summary>
        public int? Generation
        {
            // Unlike the string overrides, any non-null value counts, including 0; only null falls
            // back to IGDB.
            get => _model.GenerationOverride ?? _model.Generation;
            set
            {
                _model.GenerationOverride = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsGenerationOverridden));
                // GenerationDisplay reads Generation, so it has to be re-announced along with it.
                OnPropertyChanged(nameof(GenerationDisplay));
            }
        }

        public bool IsGenerationOverridden => _model.GenerationOverride.HasValue;

        /// <summary>
        /// Gets or sets a user-specified summary override.
        /// If set, this takes precedence over the IGDB summary.
        /// </summary>
        public string? Summary
        {
            get => string.IsNullOrWhiteSpace(_model.SummaryOverride) ? _model.Summary : _model.SummaryOverride;
            set
            {
                _model.SummaryOverride = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsSummaryOverridden));
            }
        }

        public bool IsSummaryOverridden => !string.IsNullOrWhiteSpace(_model.SummaryOverride);

        /// <summary>
        /// Gets the link to this platform on IGDB (opened in the browser).
        /// </summary>
        public string? IgdbUrl => _model.IgdbUrl;

        /// <summary>
        /// Gets the logo image id on the IGDB image CDN.
        /// </summary>
        public string? LogoImageId => _model.LogoImageId;

        // --- IGDB data effective getters/setters (user override takes precedence) ---

        /// <summary>Platform category (console/handheld/computer/etc). User override takes precedence over IGDB.</summary>
        public PlatformCategory? Category
        {
            // Any non-null category override wins, and setting null restores the IGDB category.
            get => _model.CategoryOverride ?? _model.Category;
            set
            {
                _model.CategoryOverride = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsCategoryOverridden));
                OnPropertyChanged(nameof(CategoryDisplay));
            }
        }
        public bool IsCategoryOverridden => _model.CategoryOverride.HasValue;
        public string CategoryDisplay => Category?.ToString() ?? "";

        /// <summary>Platform family. User override takes precedence over IGDB.</summary>
        public string? PlatformFamily
        {
            get => string.IsNullOrWhiteSpace(_model.PlatformFamilyOverride) ? _model.PlatformFamily : _model.PlatformFamilyOverride;
            set
            {
                _model.PlatformFamilyOverride = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsPlatformFamilyOverridden));
            }
        }
        public bool IsPlatformFamilyOverridden => !string.IsNullOrWhiteSpace(_model.PlatformFamilyOverride);

        /// <summary>
        /// Websites view (comma-separated URLs). User override takes precedence over IGDB.
        /// </summary>
        public string? Websites
        {
            // The IGDB side is stored as JSON and flattened for display; the override is plain
            // text and is shown as entered.
            get => string.IsNullOrWhiteSpace(_model.WebsitesOverride) ? OwnedPlatformMapper.DeserializeWebsitesDisplay(_model.WebsitesJson) : _model.WebsitesOverride;
            set
            {
                _model.WebsitesOverride = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsWebsitesOverridden));
            }
        }
        public bool IsWebsitesOverridden => !string.IsNullOrWhiteSpace(_model.WebsitesOverride);

        /// <summary>CPU spec. User override takes precedence over IGDB.</summary>
        public string? Cpu
        {
            get => string.IsNullOrWhiteSpace(_model.CpuOverride) ? _model.Cpu : _model.CpuOverride;
            set
            {
                _model.CpuOverride = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsCpuOverridden));
            }
        }
        public bool IsCpuOverridden => !string.IsNullOrWhiteSpace(_model.CpuOverride);

        /// <summary>Graphics processing unit spec. User override takes precedence over IGDB.</summary>
        public string? Graphics
        {
            get => string.IsNullOrWhiteSpace(_model.GraphicsOverride) ? _model.Graphics : _model.GraphicsOverride;
            set
            {
                _model.GraphicsOverride = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsGraphicsOverridden));
            }
        }
        public bool IsGraphicsOverridden => !string.IsNullOrWhiteSpace(_model.GraphicsOverride);

        /// <summary>Memory spec. User override takes precedence over IGDB.</summary>
        public string? Memory
        {
            get => string.IsNullOrWhiteSpace(_model.MemoryOverride) ? _model.Memory : _model.MemoryOverride;
            set
            {
                _model.MemoryOverride = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsMemoryOverridden));
            }
        }
        public bool IsMemoryOverridden => !string.IsNullOrWhiteSpace(_model.MemoryOverride);

        /// <summary>Storage spec. User override takes precedence over IGDB.</summary>
        public string? Storage
        {
            get => string.IsNullOrWhiteSpace(_model.StorageOverride) ? _model.Storage : _model.StorageOverride;
            set
            {
                _model.StorageOverride = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsStorageOverridden));
            }
        }
        public bool IsStorageOverridden => !string.IsNullOrWhiteSpace(_model.StorageOverride);

        /// <summary>Operating system. User override takes precedence over IGDB.</summary>
        public string? Os
        {
            get => string.IsNullOrWhiteSpace(_model.OsOverride) ? _model.Os : _model.OsOverride;
            set
            {
                _model.OsOverride = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsOsOverridden));
            }
        }
        public bool IsOsOverridden => !string.IsNullOrWhiteSpace(_model.OsOverride);

        /// <summary>Video output format. User override takes precedence over IGDB.</summary>
        public string? Output
        {
            get => string.IsNullOrWhiteSpace(_model.OutputOverride) ? _model.Output : _model.OutputOverride;
            set
            {
                _model.OutputOverride = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsOutputOverridden));
            }
        }
        public bool IsOutputOverridden => !string.IsNullOrWhiteSpace(_model.OutputOverride);

        /// <summary>Screen resolutions supported. User override takes precedence over IGDB.</summary>
        public string? Resolutions
        {
            get => string.IsNullOrWhiteSpace(_model.ResolutionsOverride) ? _model.Resolutions : _model.ResolutionsOverride;
            set
            {
                _model.ResolutionsOverride = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsResolutionsOverridden));
            }
        }
        public bool IsResolutionsOverridden => !string.IsNullOrWhiteSpace(_model.ResolutionsOverride);

        /// <summary>Audio output format. User override takes precedence over IGDB.</summary>
        public string? Sound
        {
            get => string.IsNullOrWhiteSpace(_model.SoundOverride) ? _model.Sound : _model.SoundOverride;
            set
            {
                _model.SoundOverride = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsSoundOverridden));
            }
        }
        public bool IsSoundOverridden => !string.IsNullOrWhiteSpace(_model.SoundOverride);

        /// <summary>Storage medium. User override takes precedence over IGDB.</summary>
        public string? Media
        {
            get => string.IsNullOrWhiteSpace(_model.MediaOverride) ? _model.Media : _model.MediaOverride;
            set
            {
                _model.MediaOverride = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsMediaOverridden));
            }
        }
        public bool IsMediaOverridden => !string.IsNullOrWhiteSpace(_model.MediaOverride);

        /// <summary>Connectivity capabilities. User override takes precedence over IGDB.</summary>
        public string? Connectivity
        {
            get => string.IsNullOrWhiteSpace(_model.ConnectivityOverride) ? _model.Connectivity : _model.ConnectivityOverride;
            set
            {
                _model.ConnectivityOverride = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsConnectivityOverridden));
            }
        }
        public bool IsConnectivityOverridden => !string.IsNullOrWhiteSpace(_model.ConnectivityOverride);

        /// <summary>Primary manufacturer. User override takes precedence over IGDB.</summary>
        public string? MainManufacturer
        {
            get => string.IsNullOrWhiteSpace(_model.MainManufacturerOverride) ? _model.MainManufacturer : _model.MainManufacturerOverride;
            set
            {
                _model.MainManufacturerOverride = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsMainManufacturerOverridden));
            }
        }
        public bool IsMainManufacturerOverridden => !string.IsNullOrWhiteSpace(_model.MainManufacturerOverride);

        /// <summary>
        /// Companies view (comma-separated company names). User override takes precedence over IGDB.
        /// </summary>
        public string? Companies
        {
            // Same split as Websites: the IGDB list comes from CompaniesJson, while the override
            // is free text.
            get => string.IsNullOrWhiteSpace(_model.CompaniesOverride) ? OwnedPlatformMapper.DeserializeCompaniesListDisplay(_model.CompaniesJson) : _model.CompaniesOverride;
            set
            {
                _model.CompaniesOverride = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsCompaniesOverridden));
            }
        }
        public bool IsCompaniesOverridden => !string.IsNullOrWhiteSpace(_model.CompaniesOverride);

        /// <summary>
        /// IGDB logo URL (composed from the image id), for the details viewer.
        /// </summary>
        public string? LogoUrl => string.IsNullOrEmpty(_model.LogoImageId)
            ? null
            : $"https://images.igdb.com/igdb/image/upload/t_logo_med/{_model.LogoImageId}.png";

        private BitmapImage? _logoImage;

        /// <summary>
        /// Downloaded IGDB logo bitmap for UI rendering (null if not loaded or no image id).
        /// Setting it also classifies the logo (see ShowLogoWordmark).
        /// </summary>
        public BitmapImage? LogoImage
        {
            get => _logoImage;
            set
            {
                // Assigning the same bitmap again is a no-op, so the logo is not reclassified
                // needlessly.
                if (!SetField(ref _logoImage, value))
                    return;

                // The classification is cached in _isBoxedLogo because ShowLogoWordmark and
                // ShowLogoImage are read on every binding pass.
                _isBoxedLogo = Services.PlatformImageAnalyzer.IsBoxedLogo(value);
                OnPropertyChanged(nameof(ShowLogoWordmark));
                OnPropertyChanged(nameof(ShowLogoImage));
            }
        }

        private BitmapImage? _consolePhotoImage;

        // Dominant color sampled from the console photo, used to tint the backdrop.
        private BackdropColor? _sampledPhotoColor;

        /// <summary>
        /// Loaded console photo bitmap. Setting it samples the photo's dominant color
        /// and rebuilds the backdrop.
        /// </summary>
        public BitmapImage? ConsolePhotoImage
        {
            get => _consolePhotoImage;
            set
            {
                // Assigning the same bitmap again returns early, so the photo is not resampled and
                // the backdrop is not rebuilt.
                if (!SetField(ref _consolePhotoImage, value))
                    return;

                // The sampled color is kept even if UseConsolePhoto is off; Backdrop only uses it
                // when HasConsolePhoto is true.
                _sampledPhotoColor = Services.PlatformImageAnalyzer.DominantColor(value);
                OnPropertyChanged(nameof(HasConsolePhoto));
                OnPropertyChanged(nameof(NoConsolePhoto));
                // This must follow the sampling above, because the rebuilt backdrop reads
                // _sampledPhotoColor.
                RefreshBackdrop();
            }
        }

        public string? ConsolePhotoPath
        {
            get => _model.ConsolePhotoPath;
            set
            {
                _model.ConsolePhotoPath = value;
                OnPropertyChanged();
            }
        }

        public bool UseConsolePhoto
        {
            get => _model.UseConsolePhoto;
            set
            {
                // HasConsolePhoto depends on this flag, but the cached backdrop is not reset here;
                // call RefreshBackdrop if the photo tint must follow the toggle.
                _model.UseConsolePhoto = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(HasConsolePhoto));
                OnPropertyChanged(nameof(NoConsolePhoto));
            }
        }

        /// <summary>
        /// The photo only counts when both the user choice is on and a bitmap has actually loaded.
        /// </summary>
        public bool HasConsolePhoto => UseConsolePhoto && ConsolePhotoImage != null;
        public bool NoConsolePhoto => !HasConsolePhoto;

        /// <summary>
        /// True when the analyzer classifies the logo as a boxed emblem. Such a logo
        /// is shown as a styled initials wordmark instead of the image; the wordmark
        /// is also used when there's no logo at all.
        /// </summary>
        private bool _isBoxedLogo;

        /// <summary>
        /// The wordmark shows when there is no logo bitmap or the logo is boxed, and ShowLogoImage
        /// is always its exact inverse.
        /// </summary>
        public bool ShowLogoWordmark => _isBoxedLogo || LogoImage == null;
        public bool ShowLogoImage => !ShowLogoWordmark;

        // --- Public gallery page ---

        /// <summary>
        /// Tooltip/caption shown under a console cube on the public gallery page -
        /// the platform's abbreviation plus condition (e.g. "SNES · Mint"). Only the
        /// condition is shown when there's no abbreviation.
        /// </summary>
        public string GalleryCaption
        {
            get
            {
                var parts = new List<string>();
                if (!string.IsNullOrWhiteSpace(Abbreviation))
                    parts.Add(Abbreviation!);
                // The condition is always present, so the caption is never empty even without an
                // abbreviation.
                parts.Add(Condition.ToString());
                return string.Join(" · ", parts);
            }
        }

        // Cached because a display reads the backdrop several times (each getter below),
        // and sampling/hashing isn't free. Reset whenever its inputs change
        // (ConsolePhotoImage / RefreshBackdrop).
        private PlatformBackdrop? _backdrop;

        private PlatformBackdrop Backdrop
        {
            get
            {
                // The resolver sees the photo color only while HasConsolePhoto is true; otherwise
                // the backdrop comes from the name and any spine style override alone.
                _backdrop ??= PlatformBackdropResolver.Resolve(
                    Name,
                    ShelfGameViewModel.FindSpineStyleOverride(Name),
                    HasConsolePhoto ? _sampledPhotoColor : null);
                return _backdrop;
            }
        }

        /// <summary>
        /// Radial-gradient backdrop for the public gallery page (and shelf spines),
        /// built from the resolved spotlight, base and edge colors.
        /// </summary>
        public Brush BackdropBrush
        {
            get
            {
                var backdrop = Backdrop;
                // Origin and center sit above the middle (y 0.38) so the spotlight falls toward
                // the top, and a radius of 0.95 lets the edge color reach the corners.
                var brush = new RadialGradientBrush
                {
                    GradientOrigin = new Point(0.5, 0.38),
                    Center = new Point(0.5, 0.38),
                    RadiusX = 0.95,
                    RadiusY = 0.95
                };
                brush.GradientStops.Add(new GradientStop(ToColor(backdrop.Spotlight), 0.0));
                // The base color peaks at 0.52, roughly halfway from spotlight to edge.
                brush.GradientStops.Add(new GradientStop(ToColor(backdrop.Base), 0.52));
                brush.GradientStops.Add(new GradientStop(ToColor(backdrop.Edge), 1.0));
                // The brush is frozen so it is read-only and can be shared by bindings without
                // tracking changes.
                brush.Freeze();
                return brush;
            }
        }

        /// <summary>
        /// Foreground text brush picked to read against BackdropBrush.
        /// </summary>
        public Brush BackdropTextBrush
        {
            get
            {
                // The text color follows the backdrop's own light-text preference, so the two
                // always come from the same resolved backdrop.
                var brush = new SolidColorBrush(Backdrop.PrefersLightText
                    ? Colors.White
                    : Color.FromRgb(35, 50, 65));
                brush.Freeze();
                return brush;
            }
        }

        public void RefreshBackdrop()
        {
            // The cache is cleared before notifying, so the brush getters rebuild from current
            // inputs when the UI re-reads them.
            _backdrop = null;
            OnPropertyChanged(nameof(BackdropBrush));
            OnPropertyChanged(nameof(BackdropTextBrush));
        }

        private static Color ToColor(BackdropColor c) => Color.FromRgb(c.RByte, c.GByte, c.BByte);

        public string? CustomLogoPath
        {
            get => _model.CustomLogoPath;
            set
            {
                _model.CustomLogoPath = value;
                OnPropertyChanged();
            }
        }

        public bool UseCustomLogo
        {
            get => _model.UseCustomLogo;
            set
            {
                _model.UseCustomLogo = value;
                OnPropertyChanged();
            }
        }

        public PlatformCondition Condition
        {
            get => _model.Condition;
            set
            {
                _model.Condition = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(GalleryCaption));
            }
        }

        public DateTimeOffset? AcquisitionDate
        {
            get => _model.AcquisitionDate;
            set
            {
                _model.AcquisitionDate = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(AcquisitionDateDisplay));
            }
        }

        public string AcquisitionDateDisplay => _model.AcquisitionDate?.ToString("yyyy-MM-dd") ?? "";

        public PlatformOwnershipStatus OwnershipStatus
        {
            get => _model.OwnershipStatus;
            set
            {
                _model.OwnershipStatus = value;
                OnPropertyChanged();
            }
        }

        public decimal? PurchasePrice
        {
            get => _model.PurchasePrice;
            set
            {
                _model.PurchasePrice = value;
                OnPropertyChanged();
            }
        }

        private string? _purchasePriceText;
        public string PurchasePriceText
        {
            // Raw user text is kept even when it fails to parse, so the box keeps showing what was
            // typed; if there is no text, the model price is shown.
            get => _purchasePriceText ?? (_model.PurchasePrice?.ToString() ?? "");
            set
            {
                _purchasePriceText = value;
                OnPropertyChanged();
                // Blank input clears the price; unparsable input leaves the previous model price
                // in place.
                if (string.IsNullOrWhiteSpace(value))
                {
                    _model.PurchasePrice = null;
                    OnPropertyChanged(nameof(PurchasePrice));
                }
                else if (decimal.TryParse(value, out var price))
                {
                    _model.PurchasePrice = price;
                    OnPropertyChanged(nameof(PurchasePrice));
                }
            }
        }

        public string Edition
        {
            get => _model.Edition;
            set
            {
                // Blank input is stored as "Standard", so Edition is never saved empty through
                // this setter.
                _model.Edition = string.IsNullOrWhiteSpace(value) ? "Standard" : value;
                OnPropertyChanged();
            }
        }

        public string? FirmwareVersion
        {
            get => _model.FirmwareVersion;
            set
            {
                _model.FirmwareVersion = value;
                OnPropertyChanged();
            }
        }

        public string? StorageLocation
        {
            get => _model.StorageLocation;
            set
            {
                _model.StorageLocation = value;
                OnPropertyChanged();
            }
        }

        public string? PersonalNotes
        {
            get => _model.PersonalNotes;
            set
            {
                _model.PersonalNotes = value;
                OnPropertyChanged();
            }
        }

        public DateTimeOffset DateAdded => _model.DateAdded;

        public string DateAddedDisplay => _model.DateAdded.ToString("yyyy-MM-dd");

        private int _gameCount;
        /// <summary>
        /// Count of games in this owned platform's collection.
        /// </summary>
        public int GameCount
        {
            get => _gameCount;
            set => SetField(ref _gameCount, value);
        }

        /// <summary>
        /// Display string for generation. Returns empty string if null.
        /// </summary>
        public string GenerationDisplay => Generation.HasValue ? $"Gen {Generation}" : "";

        /// <summary>
        /// Display string combining PlatformName and Abbreviation.
        /// E.g., "PlayStation 5 (PS5)", or just the platform name when there's no abbreviation.
        /// </summary>
        public string? DisplayName
        {
            get
            {
                // Only null drops the brackets. An empty IGDB abbreviation gives "Name ()", and a
                // blank override falls back to the IGDB abbreviation.
                return Abbreviation is null
                    ? PlatformName
                    : PlatformName + " (" + Abbreviation + ")";
            }
        }

        /// <summary>
        /// Notifies the UI that the editable overridable fields must be refreshed after
        /// loading the mapped values from the underlying model.
        /// </summary>
        public void RefreshOverridableFields()
        {
            OnPropertyChanged(nameof(Abbreviation));
            OnPropertyChanged(nameof(IsAbbreviationOverridden));
            OnPropertyChanged(nameof(DisplayName));
            OnPropertyChanged(nameof(AlternativeName));
            OnPropertyChanged(nameof(IsAlternativeNameOverridden));
            OnPropertyChanged(nameof(Generation));
            OnPropertyChanged(nameof(IsGenerationOverridden));
            OnPropertyChanged(nameof(GenerationDisplay));
            OnPropertyChanged(nameof(Summary));
            OnPropertyChanged(nameof(IsSummaryOverridden));
            OnPropertyChanged(nameof(Condition));
            OnPropertyChanged(nameof(AcquisitionDate));
            OnPropertyChanged(nameof(AcquisitionDateDisplay));
            OnPropertyChanged(nameof(FirmwareVersion));
            OnPropertyChanged(nameof(StorageLocation));
            OnPropertyChanged(nameof(PersonalNotes));
            OnPropertyChanged(nameof(OwnershipStatus));
            // Cached typed text is dropped first, so PurchasePriceText shows the reloaded model
            // price instead of stale input.
            _purchasePriceText = null;
            OnPropertyChanged(nameof(PurchasePrice));
            OnPropertyChanged(nameof(PurchasePriceText));
            OnPropertyChanged(nameof(Edition));
            // IGDB data effective getters/setters
            OnPropertyChanged(nameof(Category));
            OnPropertyChanged(nameof(IsCategoryOverridden));
            OnPropertyChanged(nameof(CategoryDisplay));
            OnPropertyChanged(nameof(PlatformFamily));
            OnPropertyChanged(nameof(IsPlatformFamilyOverridden));
            OnPropertyChanged(nameof(Websites));
            OnPropertyChanged(nameof(IsWebsitesOverridden));
            OnPropertyChanged(nameof(Cpu));
            OnPropertyChanged(nameof(IsCpuOverridden));
            OnPropertyChanged(nameof(Graphics));
            OnPropertyChanged(nameof(IsGraphicsOverridden));
            OnPropertyChanged(nameof(Memory));
            OnPropertyChanged(nameof(IsMemoryOverridden));
            OnPropertyChanged(nameof(Storage));
            OnPropertyChanged(nameof(IsStorageOverridden));
            OnPropertyChanged(nameof(Os));
            OnPropertyChanged(nameof(IsOsOverridden));
            OnPropertyChanged(nameof(Output));
            OnPropertyChanged(nameof(IsOutputOverridden));
            OnPropertyChanged(nameof(Resolutions));
            OnPropertyChanged(nameof(IsResolutionsOverridden));
            OnPropertyChanged(nameof(Sound));
            OnPropertyChanged(nameof(IsSoundOverridden));
            OnPropertyChanged(nameof(Media));
            OnPropertyChanged(nameof(IsMediaOverridden));
            OnPropertyChanged(nameof(Connectivity));
            OnPropertyChanged(nameof(IsConnectivityOverridden));
            OnPropertyChanged(nameof(MainManufacturer));
            OnPropertyChanged(nameof(IsMainManufacturerOverridden));
            OnPropertyChanged(nameof(Companies));
            OnPropertyChanged(nameof(IsCompaniesOverridden));
        }
    }
}
