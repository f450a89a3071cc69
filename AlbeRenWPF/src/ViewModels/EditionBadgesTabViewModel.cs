using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Media;
using AlbeRen.AlbeRenServices;
using AlbeRen.AlbeRenServices.Models;

namespace AlbeRen.AlbeRenWPF.ViewModels
{
    /// <summary>
    /// Edition Badges tab on Settings. The tab lists the edition values passed in
    /// by the caller; picking one loads any saved override and exposes editable
    /// background / foreground / label fields. Save persists immediately.
    /// Reset restores the default colors and label for the selected edition.
    /// </summary>
    public class EditionBadgesTabViewModel : ViewModelBase
    {
        private readonly IEditionBadgeStyleService _service;

        private string _selectedEdition;
        private string _backgroundHex = "";
        private string _foregroundHex = "";
        private string _label = "";
        private string _statusMessage;

        public EditionBadgesTabViewModel(IEditionBadgeStyleService service, IEnumerable<string> editions)
        {
            // Editions is copied into a new collection, so later changes to the caller's sequence
            // never reach the tab.
            _service = service ?? throw new System.ArgumentNullException(nameof(service));

            Editions = new ObservableCollection<string>(editions);

            SetBackgroundSwatchCommand = new RelayCommand(p => BackgroundHex = (string)p);
            SetForegroundSwatchCommand = new RelayCommand(p => ForegroundHex = (string)p);
            ResetCommand = new RelayCommand(_ =>
            {
                // The guard repeats CanExecute because a command can still be invoked directly
                // even when the UI has disabled it.
                if (!HasSelectedEdition) return;
                // These defaults match the fallbacks used when no override is saved, so Reset
                // shows the same badge a fresh edition would get.
                BackgroundHex = "#FF6B7580";
                ForegroundHex = "#FFFFFFFF";
                Label = SelectedEdition;
            }, _ => HasSelectedEdition);
            SaveCommand = new AsyncRelayCommand(async _ =>
            {
                // Nothing is persisted while either hex fails conversion; the command stays
                // enabled, so the check has to live here.
                if (!HasSelectedEdition || ValidationError != null) return;
                await _service.SaveAsync(new EditionBadgeStyle
                {
                    EditionName = SelectedEdition,
                    BackgroundColorOverride = BackgroundHex,
                    ForegroundColorOverride = ForegroundHex,
                    LabelOverride = string.IsNullOrWhiteSpace(Label) || Label == SelectedEdition ? null : Label
                });
                // The status message and StyleSaved fire only after SaveAsync completes; a
                // throwing save skips both.
                StatusMessage = $"Saved banner style for {SelectedEdition}.";
                StyleSaved?.Invoke(this, System.EventArgs.Empty);
            }, _ => HasSelectedEdition);
        }

        /// <summary>Edition values supplied by the caller.</summary>
        public ObservableCollection<string> Editions { get; }

        public string SelectedEdition
        {
            get => _selectedEdition;
            set
            {
                // Loading runs only on a real change, and it is fire-and-forget; an earlier lookup
                // that finishes after a later one is dropped.
                if (SetField(ref _selectedEdition, value))
                    _ = LoadSelectedEditionStyleAsync();
            }
        }

        /// <summary>Background hex string (e.g. "#FF6B7580"). Empty when no edition is selected.</summary>
        public string BackgroundHex
        {
            get => _backgroundHex;
            // ValidationError is computed, so it must be raised by hand whenever either hex
            // changes or the bound message goes stale.
            set { SetField(ref _backgroundHex, value); OnPropertyChanged(nameof(ValidationError)); }
        }

        /// <summary>Foreground hex string. Empty when no edition is selected.</summary>
        public string ForegroundHex
        {
            get => _foregroundHex;
            set { SetField(ref _foregroundHex, value); OnPropertyChanged(nameof(ValidationError)); }
        }

        public string Label
        {
            get => _label;
            set => SetField(ref _label, value);
        }

        public string StatusMessage
        {
            get => _statusMessage;
            set => SetField(ref _statusMessage, value);
        }

        public bool HasSelectedEdition => !string.IsNullOrEmpty(SelectedEdition);

        /// <summary>Curated color swatches — shared with the Platform Spines tab.</summary>
        public static IReadOnlyList<string> Swatches { get; } = PlatformSpinesTabViewModel.Swatches;

        /// <summary>
        /// Message shown when an entered color fails WPF's Color conversion; Save
        /// is skipped while this is set, so an invalid code is never persisted.
        /// </summary>
        public string ValidationError
        {
            get
            {
                // With no edition selected the hex fields are empty, which would otherwise be
                // reported as invalid.
                if (!HasSelectedEdition) return null;
                if (!IsValidHexColor(BackgroundHex)) return $"'{BackgroundHex}' isn't a valid color (try #RRGGBB).";
                if (!IsValidHexColor(ForegroundHex)) return $"'{ForegroundHex}' isn't a valid color (try #RRGGBB).";
                return null;
            }
        }

        private static bool IsValidHexColor(string hex)
        {
            try
            {
                // Accepts anything WPF's ColorConverter parses, including named colours, not only
                // #RRGGBB or #AARRGGBB.
                ColorConverter.ConvertFromString(hex);
                return true;
            }
            catch (System.FormatException)
            {
                return false;
            }
        }

        public RelayCommand SetBackgroundSwatchCommand { get; }
        public RelayCommand SetForegroundSwatchCommand { get; }
        public RelayCommand ResetCommand { get; }
        public AsyncRelayCommand SaveCommand { get; }

        /// <summary>Raised after a successful save.</summary>
        public event System.EventHandler StyleSaved;

        private async Task LoadSelectedEditionStyleAsync()
        {
            // HasSelectedEdition is derived from SelectedEdition, so its change is announced here
            // for bindings.
            OnPropertyChanged(nameof(HasSelectedEdition));
            StatusMessage = null;
            // Clearing the selection blanks every field rather than keeping the previous edition's
            // values.
            if (!HasSelectedEdition)
            {
                BackgroundHex = "";
                ForegroundHex = "";
                Label = "";
                return;
            }

            var edition = SelectedEdition;
            var existing = await _service.GetByEditionNameAsync(edition);
            // A lookup that a later selection overtook is dropped, so its values never show.
            if (edition != SelectedEdition) return;
            // Each override falls back on its own, so a saved record with only a label still shows
            // default colours.
            BackgroundHex = existing?.BackgroundColorOverride ?? "#FF6B7580";
            ForegroundHex = existing?.ForegroundColorOverride ?? "#FFFFFFFF";
            Label = existing?.LabelOverride ?? SelectedEdition;
        }
    }
}
