/*
 * Shows build, runtime and data-folder facts for the About section and runs a manual update check
 * whose outcome decides which update actions are enabled. The constructor reads the stored
 * last-check time and the launch-check preference from the optional settings helper, then wires
 * each command to the dialog host. CheckForUpdatesAsync moves UpdateState through Checking to
 * UpToDate, Available or Failed. It stores the result that the Download and What's New commands
 * later read, and it saves the check time only when the check did not fail. The UpdateState setter
 * sends change notifications for every derived Is* flag and for AvailableText.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using AlbeRen.AlbeRenServices.Configuration;
using AlbeRen.AlbeRenServices.Updates;

namespace AlbeRen.AlbeRenWPF.ViewModels
{
    /// <summary>Backs the About section of the Settings window: version, runtime, data
    /// location, credential state, and the on-demand Check for Updates flow. Shell/dialog-free
    /// for testability.</summary>
    public class AboutViewModel : ViewModelBase
    {
        /// <summary>
        /// Idle holds until the first manual check and Checking blocks a second check from
        /// starting. The other three states are mapped from the service's status.
        /// </summary>
        public enum UpdateCheckState { Idle, Checking, UpToDate, Available, Failed }

        private readonly IUpdateCheckService _updateCheckService;
        private readonly ConfigurationPersistenceHelper _settings;
        private readonly IAboutDialogHost _host;
        /// <summary>
        /// The clock is injected so that LastCheckedText and the recorded check time can be
        /// controlled from tests.
        /// </summary>
        private readonly Func<DateTime> _utcNow;

        private UpdateCheckState _updateState = UpdateCheckState.Idle;
        /// <summary>
        /// Null until the first check completes. The Download and What's New actions read it only
        /// while IsAvailable is true, and that state is set only after this field is assigned.
        /// </summary>
        private UpdateCheckResult _lastResult;
        private DateTime? _lastCheckedUtc;
        private bool _checkOnLaunch;

        public AboutViewModel(
            IUpdateCheckService updateCheckService,
            ConfigurationPersistenceHelper settings,
            IAboutDialogHost host,
            string version,
            string dataFolder,
            bool credentialsConfigured,
            Func<DateTime> utcNow = null)
        {
            _updateCheckService = updateCheckService ?? throw new ArgumentNullException(nameof(updateCheckService));
            // The settings helper may be null. Every use goes through ?., so with no helper
            // nothing is read or written.
            _settings = settings;
            _host = host ?? throw new ArgumentNullException(nameof(host));
            _utcNow = utcNow ?? (() => DateTime.UtcNow);

            Version = version;
            DataFolder = dataFolder;
            // Only a label reaches the UI and DetailsText. The constructor receives the credential
            // state as a bool, never the credential values.
            IgdbCredentials = credentialsConfigured ? "Saved" : "Not set up — add them in Settings";
            _lastCheckedUtc = _settings?.GetLastUpdateCheckUtc();
            // With no settings helper, or with a null stored preference, the launch check defaults
            // to on.
            _checkOnLaunch = _settings?.GetCheckForUpdatesOnLaunch() ?? true;

            CheckForUpdatesCommand = new AsyncRelayCommand(_ => CheckForUpdatesAsync());
            // Both actions can run only in the Available state. CheckForUpdatesAsync reaches that
            // state only after it stores a result with a non-null Manifest.
            DownloadCommand = new RelayCommand(
                _ => _host.OpenUrl(_lastResult.DownloadPageUrl),
                _ => IsAvailable);
            WhatsNewCommand = new RelayCommand(
                _ => _host.ShowReleaseNotes(_lastResult.Manifest, _lastResult.DownloadPageUrl),
                _ => IsAvailable);
            CopyDetailsCommand = new RelayCommand(_ => _host.CopyText(DetailsText));
            OpenLogFolderCommand = new RelayCommand(_ => _host.OpenLogFolder());
        }

        public string Runtime { get; } = RuntimeInformation.FrameworkDescription;

        public string OperatingSystem { get; } = RuntimeInformation.OSDescription;

        public string Version { get; }

        public string DataFolder { get; }

        public string IgdbCredentials { get; }

        /// <summary>Plain text for Copy details and issue reports — contains no secret values,
        /// just the IGDB credentials state label.</summary>
        public string DetailsText
        {
            get
            {
                string nl = System.Environment.NewLine;
                return string.Join(nl,
                    "AlbeRen for Windows",
                    "Version: " + Version,
                    "Runtime: " + Runtime,
                    "Operating system: " + OperatingSystem,
                    "Settings and data: " + DataFolder,
                    "IGDB credentials: " + IgdbCredentials);
            }
        }

        public AsyncRelayCommand CheckForUpdatesCommand { get; }

        public RelayCommand DownloadCommand { get; }

        public RelayCommand WhatsNewCommand { get; }

        public RelayCommand CopyDetailsCommand { get; }

        public RelayCommand OpenLogFolderCommand { get; }

        public UpdateCheckState UpdateState
        {
            get => _updateState;
            private set
            {
                // SetField returns false for an unchanged value, so assigning the same state again
                // sends no derived notifications.
                if (!SetField(ref _updateState, value)) return;
                OnPropertyChanged(nameof(IsIdle));
                OnPropertyChanged(nameof(IsChecking));
                OnPropertyChanged(nameof(IsNotChecking));
                OnPropertyChanged(nameof(IsUpToDate));
                OnPropertyChanged(nameof(IsAvailable));
                OnPropertyChanged(nameof(IsFailed));
                OnPropertyChanged(nameof(AvailableText));
            }
        }

        public bool IsIdle => _updateState == UpdateCheckState.Idle;

        public bool IsChecking => _updateState == UpdateCheckState.Checking;

        public bool IsNotChecking => !IsChecking;

        public bool IsUpToDate => _updateState == UpdateCheckState.UpToDate;

        public bool IsAvailable => _updateState == UpdateCheckState.Available;

        public bool IsFailed => _updateState == UpdateCheckState.Failed;

        /// <summary>
        /// With LatestVersion "2.1" this reads "Version 2.1 is available."; outside the Available
        /// state it is empty.
        /// </summary>
        public string AvailableText => IsAvailable ? "Version " + _lastResult?.LatestVersion + " is available." : "";

        /// <summary>Human last-checked line, today/yesterday/date-at-time phrasing.
        /// Computed at read time against the injected clock.</summary>
        public string LastCheckedText => FormatLastChecked(_lastCheckedUtc, _utcNow().ToLocalTime());

        public bool CheckOnLaunch
        {
            get => _checkOnLaunch;
            set
            {
                // The preference is written only on a real change. A failing write is swallowed,
                // so the toggle still keeps the new value in memory.
                if (!SetField(ref _checkOnLaunch, value)) return;
                try
                {
                    _settings?.SetCheckForUpdatesOnLaunch(value);
                }
                catch
                {
                }
            }
        }

        /// <summary>Manual check: ignores the request while a check is already running, sets
        /// the Checking state, records the last-checked time unless the check failed, then
        /// settles into UpToDate/Available/Failed.</summary>
        public async Task CheckForUpdatesAsync()
        {
            // A repeated click while a check is in flight is ignored rather than starting a second
            // request.
            if (IsChecking) return;
            UpdateState = UpdateCheckState.Checking;

            UpdateCheckResult result = await _updateCheckService.CheckForUpdateAsync(Version);
            _lastResult = result;

            // A failed check leaves the stored last-checked time alone, in memory and in settings.
            // The text therefore keeps showing the last check that did not fail.
            if (result.Status != UpdateCheckStatus.Failed)
            {
                _lastCheckedUtc = _utcNow();
                try
                {
                    _settings?.SetLastUpdateCheckUtc(_lastCheckedUtc.Value);
                }
                catch
                {
                }
                // LastCheckedText is computed on read, so the view must be told explicitly when
                // the stored time changes.
                OnPropertyChanged(nameof(LastCheckedText));
            }

            // UpdateAvailable without a manifest maps to Failed, because the Available actions
            // need the manifest. Any other unlisted status also maps to Failed.
            UpdateState = result.Status switch
            {
                UpdateCheckStatus.UpdateAvailable when result.Manifest != null => UpdateCheckState.Available,
                UpdateCheckStatus.UpToDate => UpdateCheckState.UpToDate,
                _ => UpdateCheckState.Failed
            };

            // DownloadCommand's CanExecute depends on IsAvailable, so it must re-query once the
            // new state is set.
            DownloadCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Compares calendar dates in local time, not elapsed hours. A check at 23:30 on the day
        /// before nowLocal shows "yesterday at" plus the short time, even if only an hour has
        /// passed. A check two days back shows the short date and time.
        /// </summary>
        public static string FormatLastChecked(DateTime? lastCheckedUtc, DateTime nowLocal)
        {
            if (lastCheckedUtc == null)
            {
                return "Not checked yet.";
            }
            DateTime local = lastCheckedUtc.Value.ToLocalTime();
            System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
            // Only the date part of now is used, so the today and yesterday boundaries fall at
            // local midnight.
            DateTime nowDate = nowLocal.Date;
            if (local.Date == nowDate)
            {
                return "Last checked: today at " + local.ToString("t", culture);
            }
            if (local.Date == nowDate.AddDays(-1))
            {
                return "Last checked: yesterday at " + local.ToString("t", culture);
            }
            return "Last checked: " + local.ToString("d", culture) + " at " + local.ToString("t", culture);
        }
    }
}
