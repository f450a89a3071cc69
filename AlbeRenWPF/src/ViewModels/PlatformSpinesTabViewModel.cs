using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Media;
using AlbeRen.AlbeRenServices;
using AlbeRen.AlbeRenServices.Models;

namespace AlbeRen.AlbeRenWPF.ViewModels
{
    /// <summary>
    /// Backs the Settings window's "Platform Spine Styles" tab, which lets the user
    /// customize the spine colors shown on the physical-shelf view for games on each
    /// distinct platform in the library.
    /// </summary>
    public class PlatformSpinesTabViewModel : ViewModelBase
    {
        private readonly IPlatformSpineStyleService _service;

        // Backing fields first to avoid C# 14's implicit-backing-field keyword
        // capture in computed properties.
        private string _backgroundHex = "";
        private string _foregroundHex = "";
        private string _abbreviation = "";

        /// <summary>
        /// Platforms is copied into its own collection, so later changes to the passed sequence are
        /// not seen here.
        /// </summary>
        public PlatformSpinesTabViewModel(IPlatformSpineStyleService service, IEnumerable<string> platforms)
        {
            _service = service ?? throw new ArgumentNullException(nameof(service));
            Platforms = new ObservableCollection<string>(platforms);

            // The swatch buttons pass one of the Swatches strings as the parameter; a null
            // parameter would set the colour to null and make the validity check throw.
            SetBackgroundSwatchCommand = new RelayCommand(p => BackgroundHex = (string)p!);
            SetForegroundSwatchCommand = new RelayCommand(p => ForegroundHex = (string)p!);

            ResetCommand = new RelayCommand(
                _ =>
                {
                    // execute already checks HasSelectedPlatform via CanExecute, but
                    // the compiler doesn't know that — keep the guard for safety.
                    if (!HasSelectedPlatform)
                    {
                        return;
                    }
                    BackgroundHex = ShelfGameViewModel.ComputeDefaultBackgroundColor(SelectedPlatform!);
                    // The default foreground is opaque white, the same value used when loading a
                    // platform with no saved override.
                    ForegroundHex = "#FFFFFFFF";
                    Abbreviation = ShelfGameViewModel.ComputeDefaultAbbreviation(SelectedPlatform!);
                },
                _ => HasSelectedPlatform);

            SaveCommand = new AsyncRelayCommand(
                async _ =>
                {
                    // Save can still run with invalid colours because its CanExecute only checks
                    // the platform, so the validation guard has to live here.
                    if (!HasSelectedPlatform || ValidationError is not null)
                    {
                        return;
                    }
                    await _service.SaveAsync(new PlatformSpineStyle
                    {
                        PlatformName = SelectedPlatform!,
                        BackgroundColorOverride = BackgroundHex,
                        ForegroundColorOverride = ForegroundHex,
                        AbbreviationOverride = string.IsNullOrWhiteSpace(Abbreviation) ? null : Abbreviation,
                    });
                    StatusMessage = $"Saved spine style for {SelectedPlatform}.";
                    // StyleSaved is raised only after SaveAsync completes; if the save throws,
                    // neither the status message nor the event happens.
                    StyleSaved?.Invoke(this, EventArgs.Empty);
                },
                _ => HasSelectedPlatform);
        }

        public ObservableCollection<string> Platforms { get; }

        private string? _selectedPlatform;
        public string? SelectedPlatform
        {
            get => _selectedPlatform;
            set
            {
                if (SetField(ref _selectedPlatform, value))
                {
                    // The load is fire-and-forget, so a quick second selection can start a second
                    // load; an earlier load that finishes last is dropped.
                    _ = LoadSelectedPlatformStyleAsync();
                }
            }
        }

        private async Task LoadSelectedPlatformStyleAsync()
        {
            // HasSelectedPlatform is computed from SelectedPlatform, so it has to be announced by
            // hand whenever the selection changes.
            OnPropertyChanged(nameof(HasSelectedPlatform));
            StatusMessage = null;
            if (!HasSelectedPlatform)
            {
                // Clearing to empty strings is fine here because ValidationError returns null
                // while nothing is selected.
                BackgroundHex = "";
                ForegroundHex = "";
                Abbreviation = "";
                return;
            }

            var platform = SelectedPlatform!;
            PlatformSpineStyle? existing;
            try
            {
                existing = await _service.GetByPlatformNameAsync(platform);
            }
            catch (Exception ex)
            {
                // A failed lookup blanks the fields, which blocks Save until colours are chosen,
                // instead of leaving the previous platform's values to be saved under this one.
                if (platform != SelectedPlatform) return;
                BackgroundHex = ""; ForegroundHex = ""; Abbreviation = "";
                StatusMessage = $"Couldn't load the spine style for {platform}: {ex.Message}";
                return;
            }
            // A lookup that a later selection overtook is dropped, so its values never show.
            if (platform != SelectedPlatform) return;
            // Each field falls back on its own, so a saved style with only some overrides still
            // shows defaults for the others.
            BackgroundHex = existing?.BackgroundColorOverride ?? ShelfGameViewModel.ComputeDefaultBackgroundColor(SelectedPlatform!);
            ForegroundHex = existing?.ForegroundColorOverride ?? "#FFFFFFFF";
            Abbreviation = existing?.AbbreviationOverride ?? ShelfGameViewModel.ComputeDefaultAbbreviation(SelectedPlatform!);
        }

        public string BackgroundHex
        {
            get => _backgroundHex;
            set
            {
                SetField(ref _backgroundHex, value);
                // ValidationError is derived, so it is re-announced on every assignment, even when
                // SetField reports no change.
                OnPropertyChanged(nameof(ValidationError));
            }
        }

        public string ForegroundHex
        {
            get => _foregroundHex;
            set
            {
                SetField(ref _foregroundHex, value);
                OnPropertyChanged(nameof(ValidationError));
            }
        }

        public string Abbreviation
        {
            get => _abbreviation;
            set => SetField(ref _abbreviation, value);
        }

        private string? _statusMessage;
        public string? StatusMessage
        {
            get => _statusMessage;
            set => SetField(ref _statusMessage, value);
        }

        public bool HasSelectedPlatform => !string.IsNullOrEmpty(SelectedPlatform);

        /// <summary>
        /// Null when colors are valid (or no platform is selected). Checked before
        /// saving.
        /// </summary>
        public string? ValidationError
        {
            get
            {
                if (!HasSelectedPlatform)
                {
                    return null;
                }
                if (!IsValidHexColor(BackgroundHex))
                {
                    return $"'{BackgroundHex}' isn't a valid color (try #RRGGBB).";
                }
                if (!IsValidHexColor(ForegroundHex))
                {
                    return $"'{ForegroundHex}' isn't a valid color (try #RRGGBB).";
                }
                return null;
            }
        }

        private static bool IsValidHexColor(string hex)
        {
            try
            {
                // ConvertFromString accepts named colours and #RGB, #ARGB, #RRGGBB and #AARRGGBB,
                // so "Red" or "#F00" count as valid too.
                ColorConverter.ConvertFromString(hex);
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        // Small set of common presets for one-click convenience buttons in the UI.
        public static IReadOnlyList<string> Swatches { get; } = new[]
        {
            "#FF000000", // black
            "#FFFFFFFF", // white
            "#FF2B2B2B", // dark grey
            "#FFE4002B", // red
            "#FFF7941D", // orange
            "#FFF2D230", // yellow
            "#FF3FAE49", // green
            "#FF00A99D", // teal
            "#FF1857A4", // blue
            "#FF6B3FA0", // purple
            "#FFD6336C", // pink
            "#FF8A5510", // brown
        };

        public RelayCommand SetBackgroundSwatchCommand { get; }
        public RelayCommand SetForegroundSwatchCommand { get; }
        public RelayCommand ResetCommand { get; }
        public AsyncRelayCommand SaveCommand { get; }

        public event EventHandler? StyleSaved;
    }
}
