/*
 * Edits the spine colours and abbreviation stored for each platform name. Choosing a platform
 * loads its stored style, and any field with no override falls back to a computed default.
 * BackgroundHex, ForegroundHex and Abbreviation are written by that load, by the swatch and reset
 * commands, and by the user. Both hex fields are checked with WPF's ColorConverter. Save writes a
 * PlatformSpineStyle and raises StyleSaved only when that check passes.
 */
using System.Collections.ObjectModel;
using AlbeRen.AlbeRenServices;
using AlbeRen.AlbeRenServices.Models;

namespace AlbeRen.AlbeRenWPF.ViewModels;

public class PlatformSpineStyleManagerViewModel : ViewModelBase
{
    private readonly IPlatformSpineStyleService _service;

    /// <summary>
    /// The ObservableCollection constructor copies the platform names given at construction.
    /// </summary>
    public ObservableCollection<string> Platforms { get; }

    private string? _selectedPlatform;
    public string? SelectedPlatform
    {
        get => _selectedPlatform;
        set
        {
            // Loads only on a real change. The setter does not wait for the load to finish; a load
            // that a later selection overtook is dropped.
            if (SetField(ref _selectedPlatform, value)) _ = LoadSelectedPlatformStyleAsync();
        }
    }

    private string _backgroundHex = "";
    /// <summary>
    /// ValidationError is computed from both hex fields, so each hex setter announces it on every
    /// assignment, even an unchanged one.
    /// </summary>
    public string BackgroundHex { get => _backgroundHex; set { SetField(ref _backgroundHex, value); OnPropertyChanged(nameof(ValidationError)); } }

    private string _foregroundHex = "";
    public string ForegroundHex { get => _foregroundHex; set { SetField(ref _foregroundHex, value); OnPropertyChanged(nameof(ValidationError)); } }

    private string _abbreviation = "";
    /// <summary>
    /// The abbreviation plays no part in validation, so this setter raises no ValidationError
    /// change.
    /// </summary>
    public string Abbreviation { get => _abbreviation; set => SetField(ref _abbreviation, value); }

    private string? _statusMessage;
    public string? StatusMessage { get => _statusMessage; set => SetField(ref _statusMessage, value); }

    /// <summary>
    /// An empty name counts as no selection, just like null.
    /// </summary>
    public bool HasSelectedPlatform => !string.IsNullOrEmpty(SelectedPlatform);

    /// <summary>Inline error, set when BackgroundHex or ForegroundHex can't be parsed as a color.</summary>
    public string? ValidationError
    {
        get
        {
            // With no selection the fields are blank on purpose, so no error is shown.
            if (!HasSelectedPlatform) return null;
            if (!IsValidHexColor(BackgroundHex)) return $"'{BackgroundHex}' isn't a valid color (try #RRGGBB).";
            if (!IsValidHexColor(ForegroundHex)) return $"'{ForegroundHex}' isn't a valid color (try #RRGGBB).";
            return null;
        }
    }

    private static bool IsValidHexColor(string hex)
    {
        // ConvertFromString also accepts named colours and #AARRGGBB, so a value such as "Red"
        // passes and is saved exactly as typed.
        try { System.Windows.Media.ColorConverter.ConvertFromString(hex); return true; }
        catch (FormatException) { return false; }
    }

    public RelayCommand SetBackgroundSwatchCommand { get; }
    public RelayCommand SetForegroundSwatchCommand { get; }
    public RelayCommand ResetCommand { get; }
    public AsyncRelayCommand SaveCommand { get; }

    /// <summary>Raised after a successful save.</summary>
    public event EventHandler? StyleSaved;

    public PlatformSpineStyleManagerViewModel(IPlatformSpineStyleService service, IEnumerable<string> platforms)
    {
        _service = service ?? throw new ArgumentNullException(nameof(service));
        Platforms = new ObservableCollection<string>(platforms);

        // The parameter must be a string, such as an entry of Swatches, because of the cast.
        SetBackgroundSwatchCommand = new RelayCommand(p => BackgroundHex = (string)p!);
        SetForegroundSwatchCommand = new RelayCommand(p => ForegroundHex = (string)p!);

        ResetCommand = new RelayCommand(_ =>
        {
            if (!HasSelectedPlatform) return;
            // Reset ignores any stored style and applies the same defaults the load uses when no
            // override exists.
            BackgroundHex = ShelfGameViewModel.ComputeDefaultBackgroundColor(SelectedPlatform!);
            ForegroundHex = "#FFFFFFFF";
            Abbreviation = ShelfGameViewModel.ComputeDefaultAbbreviation(SelectedPlatform!);
        }, _ => HasSelectedPlatform);

        SaveCommand = new AsyncRelayCommand(async _ =>
        {
            // The command's CanExecute checks only the selection, so with an invalid colour the
            // button stays enabled but this guard makes it do nothing.
            if (!HasSelectedPlatform || ValidationError is not null) return;
            var style = new PlatformSpineStyle
            {
                PlatformName = SelectedPlatform!,
                BackgroundColorOverride = BackgroundHex,
                ForegroundColorOverride = ForegroundHex,
                AbbreviationOverride = string.IsNullOrWhiteSpace(Abbreviation) ? null : Abbreviation,
            };
            await _service.SaveAsync(style);
            StatusMessage = $"Saved spine style for {SelectedPlatform}.";
            // The status and event follow only a completed SaveAsync; if it throws, both are
            // skipped.
            StyleSaved?.Invoke(this, EventArgs.Empty);
        }, _ => HasSelectedPlatform);
    }

    private async Task LoadSelectedPlatformStyleAsync()
    {
        // HasSelectedPlatform has no backing field, and every selection change passes through
        // here, so it is announced here.
        OnPropertyChanged(nameof(HasSelectedPlatform));
        StatusMessage = null;

        if (!HasSelectedPlatform)
        {
            BackgroundHex = ""; ForegroundHex = ""; Abbreviation = "";
            return;
        }

        // The name is captured so it can be compared with the selection after each await.
        var platform = SelectedPlatform!;
        PlatformSpineStyle? style;
        try
        {
            style = await _service.GetByPlatformNameAsync(platform);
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
        // Each field falls back on its own; for example, a stored style with only a background
        // override gets "#FFFFFFFF" and the computed abbreviation.
        BackgroundHex = style?.BackgroundColorOverride ?? ShelfGameViewModel.ComputeDefaultBackgroundColor(SelectedPlatform!);
        ForegroundHex = style?.ForegroundColorOverride ?? "#FFFFFFFF";
        Abbreviation = style?.AbbreviationOverride ?? ShelfGameViewModel.ComputeDefaultAbbreviation(SelectedPlatform!);
    }

    /// <summary>
    /// These are opaque #AARRGGBB strings, passed as parameters to the swatch commands.
    /// </summary>
    public static IReadOnlyList<string> Swatches { get; } = new[]
    {
        "#FF000000", "#FFFFFFFF", "#FF2B2B2B", "#FFE4002B",
        "#FFF7941D", "#FFF2D230", "#FF3FAE49", "#FF00A99D",
        "#FF1857A4", "#FF6B3FA0", "#FFD6336C", "#FF8A5510",
    };
}
