/*
 * Lists the platforms the user owns, each with the number of shelf games on it, and saves edits to
 * the selected one. LoadPlatformsAsync fetches the platforms and then the whole shelf. It wraps
 * each platform in an OwnedPlatformViewModel and counts the shelf games whose OwnedPlatformId
 * matches that platform's IgdbPlatformId. The save command is enabled only while a platform is
 * selected, and it passes that platform's Model to the management service.
 */
using System.Collections.ObjectModel;
using AlbeRen.AlbeRenServices;

namespace AlbeRen.AlbeRenWPF.ViewModels;

public class PlatformManagerViewModel : ViewModelBase
{
    private readonly IPlatformManagementService _platformService;
    private readonly IShelfService _shelfService;

    public ObservableCollection<OwnedPlatformViewModel> OwnedPlatforms { get; } = new();

    private OwnedPlatformViewModel? _selectedPlatform;
    public OwnedPlatformViewModel? SelectedPlatform
    {
        get => _selectedPlatform;
        set
        {
            // HasSelection has no backing field, so its change is announced here, and only when
            // the selection really changes.
            if (SetField(ref _selectedPlatform, value)) OnPropertyChanged(nameof(HasSelection));
        }
    }
    public bool HasSelection => _selectedPlatform is not null;

    private string _statusMessage = "";
    public string StatusMessage { get => _statusMessage; set => SetField(ref _statusMessage, value); }

    public AsyncRelayCommand SaveChangesCommand { get; }

    public PlatformManagerViewModel(
        IPlatformManagementService platformService,
        IShelfService shelfService)
    {
        _platformService = platformService;
        _shelfService = shelfService;

        SaveChangesCommand = new AsyncRelayCommand(
            _ => ExecuteSaveChangesAsync(),
            _ => HasSelection);
        // The handler given to OnError writes a failed save's exception message into the status
        // line.
        SaveChangesCommand.OnError = ex => StatusMessage = $"Error: {ex.Message}";
    }

    public async Task LoadPlatformsAsync()
    {
        var platforms = await _platformService.LoadPlatformsAsync();
        // The list is cleared before the shelf is loaded, so if the shelf load throws, the list is
        // left empty.
        OwnedPlatforms.Clear();

        var shelfGames = await _shelfService.LoadShelfAsync();
        foreach (var platform in platforms)
        {
            var vm = new OwnedPlatformViewModel(platform);
            // Each platform scans the whole shelf; for example, a shelf of three games with two on
            // platform 48 gives platform 48 a count of 2.
            vm.GameCount = shelfGames.Count(g => g.OwnedPlatformId == platform.IgdbPlatformId);
            OwnedPlatforms.Add(vm);
        }

        // Selecting the first platform means the editor has content as soon as the load finishes.
        if (OwnedPlatforms.Count > 0) SelectedPlatform = OwnedPlatforms[0];

        StatusMessage = $"{OwnedPlatforms.Count} platform(s) in collection";
    }

    private async Task ExecuteSaveChangesAsync()
    {
        // The selection may be cleared between the CanExecute check and execution.
        // The platform is held here, so a selection change during the save cannot change what
        // the status names.
        var platform = SelectedPlatform;
        if (platform is null) return;
        await _platformService.UpdatePlatformAsync(platform.Model);
        StatusMessage = $"Saved '{platform.Name}'";
    }
}
