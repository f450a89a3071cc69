using IGDB.Models;
using System.Collections.ObjectModel;
using System.Windows;

namespace AlbeRen.AlbeRenWPF.ViewModels
{
    /// <summary>
    /// View model for a platform in the platform picker.
    /// </summary>
    public class PlatformSelectionItem : ViewModelBase
    {
        private string _name = string.Empty;
        private long _id;
        private bool _isSelected;

        public long Id
        {
            get => _id;
            set => SetField(ref _id, value);
        }

        public string Name
        {
            get => _name;
            set => SetField(ref _name, value);
        }

        public bool IsSelected
        {
            get => _isSelected;
            set => SetField(ref _isSelected, value);
        }
    }

    /// <summary>
    /// View model for the platform picker window.
    /// </summary>
    public class PlatformPickerViewModel : ViewModelBase
    {
        private ObservableCollection<PlatformSelectionItem> _platforms = new();
        private bool _dialogResult;

        /// <summary>
        /// Gets or sets the collection of available platforms.
        /// </summary>
        public ObservableCollection<PlatformSelectionItem> Platforms
        {
            get => _platforms;
            set => SetField(ref _platforms, value);
        }

        /// <summary>
        /// Gets or sets the dialog result (true if OK was clicked, false otherwise).
        /// </summary>
        public bool DialogResult
        {
            get => _dialogResult;
            set => SetField(ref _dialogResult, value);
        }

        /// <summary>
        /// Gets the selected platforms.
        /// </summary>
        public IEnumerable<PlatformSelectionItem> SelectedPlatforms =>
            Platforms.Where(p => p.IsSelected);

        /// <summary>
        /// Gets the OK command.
        /// </summary>
        public RelayCommand OkCommand { get; }

        /// <summary>
        /// Gets the Cancel command.
        /// </summary>
        public RelayCommand CancelCommand { get; }

        public PlatformPickerViewModel()
        {
            // The command parameter is ignored, so both commands can bind without a
            // CommandParameter.
            OkCommand = new RelayCommand(_ => ExecuteOk());
            CancelCommand = new RelayCommand(_ => ExecuteCancel());
        }

        public PlatformPickerViewModel(IEnumerable<Platform> platforms) : this()
        {
            InitializePlatforms(platforms);
        }

        /// <summary>
        /// Initializes the platforms collection with the provided platforms.
        /// </summary>
        public void InitializePlatforms(IEnumerable<Platform> platforms)
        {
            Platforms.Clear();
            // Sorting treats a missing name as "Unknown", matching the label shown, and OrderBy
            // keeps equal names in their input order.
            foreach (var platform in platforms.OrderBy(p => p.Name ?? "Unknown"))
            {
                Platforms.Add(new PlatformSelectionItem
                {
                    Id = platform.Id ?? 0,
                    Name = platform.Name ?? "Unknown",
                    IsSelected = false
                });
            }
        }

        /// <summary>
        /// Executes the OK command.
        /// </summary>
        private void ExecuteOk()
        {
            // OK with nothing ticked shows a warning and leaves DialogResult unchanged, so the
            // dialog stays open.
            if (!SelectedPlatforms.Any())
            {
                MessageBox.Show("Please select at least one platform.", "No Platform Selected", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // Setting true only changes the view model; closing the window is left to whatever
            // watches DialogResult.
            DialogResult = true;
        }

        /// <summary>
        /// Executes the Cancel command.
        /// </summary>
        private void ExecuteCancel()
        {
            DialogResult = false;
        }
    }
}
