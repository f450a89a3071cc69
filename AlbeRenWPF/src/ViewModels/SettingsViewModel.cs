/*
 * Backs a settings dialog that edits the database file location, the artwork cache folder, the
 * IGDB client credentials and the update-check flag, all read and written through
 * ConfigurationPersistenceHelper. The constructor loads the saved values as a baseline and shows
 * absolute forms of both paths in bindable properties. The browse commands fill those properties
 * from pickers, and the test command checks the entered credentials without saving them. OnOkAsync
 * validates the input, can copy the old database to the new place, writes back settings that
 * differ from the baseline and raises DialogClosed with true; cancel raises it with false.
 */
using AlbeRen.AlbeRenServices.Auth;
using AlbeRen.AlbeRenServices.Configuration;
using AlbeRen.AlbeRenWPF;
using AlbeRen.AlbeRenWPF.Services;
using Microsoft.Win32;
using System.IO;
using System.Windows;

namespace AlbeRen.AlbeRenWPF.ViewModels
{
    /// <summary>
    /// ViewModel for the Settings dialog window.
    /// </summary>
    public class SettingsViewModel : ViewModelBase
    {
        private string _dbPath = "";
        private bool _migrateDatabase;
        private string _appsettingsPath;
        /// <summary>
        /// Raw configured database path, with "alberen.db" when none is set; OnOkAsync compares the
        /// new path to it and resolves it again to find the file to copy.
        /// </summary>
        private string _currentDbPath;
        private string _artworkCacheDir = "";
        /// <summary>
        /// Starts as the configured folder name and is then replaced in the constructor by the
        /// absolute form shown in ArtworkCacheDir.
        /// </summary>
        private string _currentArtworkCacheDir;
        private string _clientId = "";
        private string _clientSecret = "";
        private string _currentClientId;
        private string _currentClientSecret;
        private string _credentialTestStatus = "";
        private bool _checkForUpdatesOnLaunch;
        /// <summary>
        /// Baseline for the update flag, so OnOkAsync only passes the flag to the helper when the
        /// checkbox actually changed.
        /// </summary>
        private readonly bool _currentCheckForUpdatesOnLaunch;
        private readonly ICredentialValidationService _credentialValidator;
        /// <summary>
        /// Optional parent for the folder picker; when null, the picker opens without an owner.
        /// </summary>
        private readonly Window? _ownerWindow;

        public string DbPath
        {
            get => _dbPath;
            set => SetField(ref _dbPath, value);
        }

        public bool MigrateDatabase
        {
            get => _migrateDatabase;
            set => SetField(ref _migrateDatabase, value);
        }

        public string ArtworkCacheDir
        {
            get => _artworkCacheDir;
            set => SetField(ref _artworkCacheDir, value);
        }

        public string ClientId
        {
            get => _clientId;
            set => SetField(ref _clientId, value);
        }

        public string ClientSecret
        {
            get => _clientSecret;
            set => SetField(ref _clientSecret, value);
        }

        public string CredentialTestStatus
        {
            get => _credentialTestStatus;
            set => SetField(ref _credentialTestStatus, value);
        }

        public bool CheckForUpdatesOnLaunch
        {
            get => _checkForUpdatesOnLaunch;
            set => SetField(ref _checkForUpdatesOnLaunch, value);
        }

        public RelayCommand BrowseCommand { get; }
        public RelayCommand BrowseArtworkDirCommand { get; }
        public AsyncRelayCommand TestCredentialsCommand { get; }
        public AsyncRelayCommand OkCommand { get; }
        public RelayCommand CancelCommand { get; }

        /// <summary>
        /// Carries true after settings were saved and false on cancel; on a validation or save
        /// failure it is not raised, so the listener is not told to close.
        /// </summary>
        public event Action<bool>? DialogClosed;

        public SettingsViewModel(
            string appsettingsPath,
            Window? ownerWindow = null,
            ICredentialValidationService? credentialValidator = null)
        {
            _appsettingsPath = appsettingsPath;
            _ownerWindow = ownerWindow;
            _credentialValidator = credentialValidator ?? new CredentialValidationService();

            // Get current values from configuration
            var helper = new ConfigurationPersistenceHelper(appsettingsPath);
            _currentDbPath = helper.GetDbPath() ?? "alberen.db";
            _currentArtworkCacheDir = helper.GetArtworkDir() ?? "artwork";
            _currentClientId = helper.GetClientId();
            // The credential and update fields are set directly rather than through the
            // properties, so the edit values start equal to the baseline and count as unchanged.
            _clientId = _currentClientId;
            _currentClientSecret = helper.GetClientSecret();
            _clientSecret = _currentClientSecret;
            _currentCheckForUpdatesOnLaunch = helper.GetCheckForUpdatesOnLaunch();
            _checkForUpdatesOnLaunch = _currentCheckForUpdatesOnLaunch;

            // Resolve relative path to absolute for display
            var resolvedDbPath = Path.IsPathRooted(_currentDbPath)
                ? _currentDbPath
                : Path.Combine(AppContext.BaseDirectory, _currentDbPath);
            // A relative database path is resolved against the application folder, so "alberen.db"
            // shows as the full path of that file next to the executable.
            _dbPath = Path.GetFullPath(resolvedDbPath);

            // Resolve artwork cache directory to absolute for display
            var resolvedArtworkDir = Path.IsPathRooted(_currentArtworkCacheDir)
                ? _currentArtworkCacheDir
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "AlbeRen", _currentArtworkCacheDir);
            // A relative artwork folder is placed under the roaming application data folder, so
            // the default "artwork" shows as ApplicationData\AlbeRen\artwork.
            _artworkCacheDir = Path.GetFullPath(resolvedArtworkDir);
            // OnOkAsync compares against the shown form, so an untouched field is not rewritten.
            _currentArtworkCacheDir = _artworkCacheDir;

            // Initialize commands
            BrowseCommand = new RelayCommand(_ => OnBrowse());
            BrowseArtworkDirCommand = new RelayCommand(_ => OnBrowseArtworkDir());
            // The async handlers run through AsyncRelayCommand, so the credential check and the
            // save can await validation without blocking the dialog.
            TestCredentialsCommand = new AsyncRelayCommand(async _ => await OnTestCredentialsAsync());
            OkCommand = new AsyncRelayCommand(async _ => await OnOkAsync());
            CancelCommand = new RelayCommand(_ => OnCancel());
        }

        private async Task OnTestCredentialsAsync()
        {
            // The status is set before the await so the dialog shows progress while the request
            // runs; the check uses the unsaved values in the text boxes.
            CredentialTestStatus = "Testing...";
            var result = await _credentialValidator.ValidateAsync(ClientId, ClientSecret);
            CredentialTestStatus = result.Success
                ? "✓ Credentials are valid."
                : $"✗ Credentials are invalid: {result.Error}";
        }

        private void OnBrowse()
        {
            // CheckFileExists is off so the user can name a database file that does not exist yet,
            // as the target of a move or a fresh start.
            var dialog = new OpenFileDialog
            {
                Title = "Select Database File Location",
                Filter = "SQLite Database (*.db)|*.db|All Files (*.*)|*.*",
                DefaultExt = ".db",
                FileName = "alberen.db",
                CheckFileExists = false
            };

            if (!string.IsNullOrEmpty(_dbPath))
            {
                var directory = Path.GetDirectoryName(_dbPath);
                // The picker opens in the current file's folder only when that folder exists;
                // otherwise the dialog picks its own start folder.
                if (!string.IsNullOrEmpty(directory) && Directory.Exists(directory))
                {
                    dialog.InitialDirectory = directory;
                }
            }

            if (dialog.ShowDialog() == true)
            {
                DbPath = dialog.FileName;
            }
        }

        private void OnBrowseArtworkDir()
        {
            var dialog = new Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog
            {
                Title = "Select Artwork Cache Directory",
                IsFolderPicker = true,
                InitialDirectory = _artworkCacheDir,
                AllowNonFileSystemItems = false
            };

            var result = _ownerWindow != null
                ? dialog.ShowDialog(_ownerWindow)
                : dialog.ShowDialog();

            if (result == Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialogResult.Ok)
            {
                // The chosen folder is stored as is; tilde expansion and persisting happen later
                // in OnOkAsync.
                ArtworkCacheDir = dialog.FileName;
            }
        }

        private async Task OnOkAsync()
        {
            // Validate db path is not empty
            if (string.IsNullOrEmpty(_dbPath))
            {
                MessageBox.Show("Database path cannot be empty.", "Validation Error",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Expand tilde paths before validation and migration
            var expandedPath = ConfigurationPersistenceHelper.ExpandTildePath(_dbPath);

            // Validate path
            var (isValid, validationError) = ConfigurationPersistenceHelper.ValidatePath(expandedPath);
            if (!isValid)
            {
                MessageBox.Show($"Invalid path:\n{validationError}", "Validation Error",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Validate credentials if they were changed
            if (_clientId != _currentClientId || _clientSecret != _currentClientSecret)
            {
                if (!string.IsNullOrEmpty(_clientId) || !string.IsNullOrEmpty(_clientSecret))
                {
                    CredentialTestStatus = "Validating...";
                    var credResult = await _credentialValidator.ValidateAsync(_clientId, _clientSecret);
                    if (!credResult.Success)
                    {
                        CredentialTestStatus = $"✗ Credentials are invalid: {credResult.Error}";
                        MessageBox.Show($"IGDB credentials are invalid:\n{credResult.Error}",
                            "Validation Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                        // Returning here leaves every setting unwritten and the dialog open, with
                        // the error shown both in the status line and in a message box.
                        return;
                    }
                    CredentialTestStatus = "✓ Credentials are valid.";
                }
            }

            try
            {
                // Update configuration files
                var helper = new ConfigurationPersistenceHelper(_appsettingsPath);

                // Handle migration if requested
                if (MigrateDatabase && expandedPath != _currentDbPath)
                {
                    // Perform copy first (safer approach)
                    var currentDbFullPath = Path.IsPathRooted(_currentDbPath)
                        ? _currentDbPath
                        : Path.Combine(AppContext.BaseDirectory, _currentDbPath);

                    // If the old database file is missing, nothing is copied and the new path is
                    // still saved.
                    if (File.Exists(currentDbFullPath))
                    {
                        try
                        {
                            var newDbFullPath = Path.IsPathRooted(expandedPath)
                                ? expandedPath
                                : Path.Combine(AppContext.BaseDirectory, expandedPath);

                            // Create directory if needed
                            var newDir = Path.GetDirectoryName(newDbFullPath);
                            if (!string.IsNullOrEmpty(newDir) && !Directory.Exists(newDir))
                            {
                                Directory.CreateDirectory(newDir);
                            }

                            // The comparison ignores case, so two spellings of the same Windows
                            // path are treated as one file and not copied.
                            if (!string.Equals(Path.GetFullPath(currentDbFullPath), Path.GetFullPath(newDbFullPath), StringComparison.OrdinalIgnoreCase))
                            {
                                // With overwrite off, an existing file at the target makes
                                // File.Copy throw; the catch below then shows the error and
                                // returns before any setting is written.
                                File.Copy(currentDbFullPath, newDbFullPath, overwrite: false);
                            }
                        }
                        catch (Exception ex)
                        {
                            UnhandledExceptionHandler.Current.LogOnly(ex);
                            MessageBox.Show($"Migration failed:\n{ex.Message}", "Migration Error",
                                MessageBoxButton.OK, MessageBoxImage.Error);
                            return;
                        }
                    }
                }

                // The database path is passed to the helper on every successful OK, even when
                // unchanged, so it ends up as the expanded absolute form.
                helper.SetDbPath(expandedPath);

                // Handle artwork cache directory change
                if (!string.IsNullOrEmpty(_artworkCacheDir) && _artworkCacheDir != _currentArtworkCacheDir)
                {
                    var expandedArtworkDir = ConfigurationPersistenceHelper.ExpandTildePath(_artworkCacheDir);
                    helper.SetArtworkDir(expandedArtworkDir);
                }

                // Save credentials if they were changed
                if (_clientId != _currentClientId)
                {
                    helper.SetClientId(_clientId);
                }
                if (_clientSecret != _currentClientSecret)
                {
                    helper.SetClientSecret(_clientSecret);
                }

                // Save check for updates setting if changed
                if (_checkForUpdatesOnLaunch != _currentCheckForUpdatesOnLaunch)
                {
                    helper.SetCheckForUpdatesOnLaunch(_checkForUpdatesOnLaunch);
                }

                // Close dialog with success
                DialogClosed?.Invoke(true);
            }
            catch (Exception ex)
            {
                UnhandledExceptionHandler.Current.LogOnly(ex);
                MessageBox.Show($"Failed to save settings:\n{ex.Message}", "Error",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void OnCancel()
        {
            // Close dialog without saving
            DialogClosed?.Invoke(false);
        }
    }
}
