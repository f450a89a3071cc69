/*
 * Starts the WPF application: finds and loads appsettings.json, asks for IGDB credentials if they
 * are missing, opens the SQLite shelf database, builds the services and main view model behind a
 * splash window, then shows the main window. Configuration loading and service startup are in two
 * separate try blocks. A failure in either goes to the shared fatal handler and ends the process
 * with exit code 1. The global exception handlers are registered first, so every later error
 * reports through UnhandledExceptionHandler.Current.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using AlbeRen.AlbeRenServices;
using AlbeRen.AlbeRenServices.Data;
using AlbeRen.AlbeRenServices.Configuration;
using AlbeRen.AlbeRenServices.Diagnostics;
using AlbeRen.AlbeRenWPF.Services;
using AlbeRen.AlbeRenWPF.ViewModels;
using AlbeRen.AlbeRenWPF.Views;
using IGDB;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;

namespace AlbeRen.AlbeRenWPF;

public partial class App : Application
{
    /// <summary>
    /// Stays empty until a configuration file has been found and parsed.
    /// ConfigurationPersistenceHelper later uses it to write credentials back and to read the
    /// update preference.
    /// </summary>
    public static string AppsettingsPath { get; private set; } = "";
    /// <summary>
    /// These services are null until OnStartup assigns them. If startup fails partway, the ones
    /// after the failing step stay null.
    /// </summary>
    public IGameSearchService GameSearchService { get; private set; } = null!;
    public IPlatformSearchService PlatformSearchService { get; private set; } = null!;
    public IShelfService ShelfService { get; private set; } = null!;
    public IPlatformManagementService PlatformManagementService { get; private set; } = null!;
    public IBackupService BackupService { get; private set; } = null!;
    public IPlatformSpineStyleService PlatformSpineStyleService { get; private set; } = null!;
    public IEditionBadgeStyleService EditionBadgeStyleService { get; private set; } = null!;
    public IHelpContentService HelpContentService { get; private set; } = null!;

    /// <summary>
    /// Because the method is async void, WPF's dispatcher keeps running at the first await, and the
    /// remaining steps run as continuations on the UI thread. Exceptions are kept from escaping by
    /// the two try blocks.
    /// </summary>
    protected override async void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        // UnhandledExceptionHandler.Current must be set here, before the catch blocks below call
        // HandleFatal on it.
        RegisterUnhandledExceptionHandlers();

        IConfiguration configuration;
        try
        {
            string dataDir = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "AlbeRen");
            // CreateDirectory does nothing if the folder already exists.
            Directory.CreateDirectory(dataDir);

            // Search order: %AppData%\AlbeRen, repo root (AlbeRenWPF -> AlbeRenProject),
            // current dir, app base, parent dir, and up two levels (VS/Debug/net10.0-windows/…).
            string? builtRepoRoot = Path.GetFullPath(
                Path.Combine(AppContext.BaseDirectory, "..", "..", ".."));
            // With a base directory of ...\AlbeRenWPF\bin\Debug\net10.0-windows\, builtRepoRoot
            // resolves to ...\AlbeRenWPF. The last two entries then look in its parent and
            // grandparent.
            string[] searchPaths =
            {
                Path.Combine(dataDir, "appsettings.json"),
                Path.Combine(builtRepoRoot, "appsettings.json"),
                Path.Combine(Directory.GetCurrentDirectory(), "appsettings.json"),
                Path.Combine(AppContext.BaseDirectory, "appsettings.json"),
                Path.Combine(builtRepoRoot, "..", "appsettings.json"),
                Path.Combine(builtRepoRoot, "..", "..", "appsettings.json"),
            };

            string? appsettingsPath = null;
            // The first existing file wins, so a copy in %AppData%\AlbeRen overrides every other
            // location.
            foreach (string candidate in searchPaths)
            {
                // GetFullPath collapses the ".." segments, so AppsettingsPath ends up absolute.
                string fullPath = Path.GetFullPath(candidate);
                if (File.Exists(fullPath))
                {
                    appsettingsPath = fullPath;
                    break;
                }
            }

            if (appsettingsPath == null || string.IsNullOrEmpty(appsettingsPath))
            {
                // When no file is found, startup stops here with exit code 1, before any window or
                // service is created.
                MessageBox.Show(
                    "appsettings.json not found.\n\n" +
                    "Looked in:\n" +
                    $"  • {Path.Combine(builtRepoRoot, "appsettings.json")}\n" +
                    $"  • {Directory.GetCurrentDirectory()}\n\n" +
                    "Please copy appsettings.json from AlbeRenCLI to the AlbeRenWPF project root directory.",
                    "AlbeRen — Configuration Error", MessageBoxButton.OK, MessageBoxImage.Error);
                Shutdown(1);
                return;
            }

            // With optional false, a missing or malformed file makes Build throw, and the catch
            // below handles it. With reloadOnChange false, values are read once, so later writes
            // to the file do not change this configuration object.
            IConfigurationBuilder builder = new ConfigurationBuilder()
                .AddJsonFile(appsettingsPath, optional: false, reloadOnChange: false);

            configuration = builder.Build();
            AppsettingsPath = appsettingsPath;
        }
        catch (Exception ex)
        {
            UnhandledExceptionHandler.Current.HandleFatal(ex, "Loading configuration");
            Shutdown(1);
            return;
        }

        // Declared outside the try so the catch block can close the splash if startup fails.
        SplashWindow? splash = null;
        try
        {
            // These defaults apply only when a key is absent from the file.
            string shelfDbFile = configuration["AlbeRen:ShelfDbFile"] ?? "alberen.db";
            string artworkCacheDir = configuration["AlbeRen:ArtworkCacheDir"] ?? "artwork";
            string clientId = configuration["IGDB:ClientId"] ?? "";
            string clientSecret = configuration["IGDB:ClientSecret"] ?? "";

            // Show first-run dialog if credentials are missing
            if (string.IsNullOrWhiteSpace(clientId) || string.IsNullOrWhiteSpace(clientSecret))
            {
                // Under WPF's default OnLastWindowClose, closing the dialog would end the app,
                // because no other window is open yet.
                ShutdownMode = ShutdownMode.OnExplicitShutdown;

                var credentialsDialog = new FirstRunCredentialsDialog();
                bool? result = credentialsDialog.ShowDialog();

                // The entered values are used only if the dialog returns true and both fields are
                // non-blank. Otherwise startup continues with the blank values from the file.
                if (result == true &&
                    !string.IsNullOrWhiteSpace(credentialsDialog.ClientId) &&
                    !string.IsNullOrWhiteSpace(credentialsDialog.ClientSecret))
                {
                    clientId = credentialsDialog.ClientId;
                    clientSecret = credentialsDialog.ClientSecret;

                    // Persist credentials to appsettings.json
                    var persistenceHelper = new ConfigurationPersistenceHelper(AppsettingsPath);
                    persistenceHelper.SetClientId(clientId);
                    persistenceHelper.SetClientSecret(clientSecret);
                }

                ShutdownMode = ShutdownMode.OnMainWindowClose;
            }

            // Keeps the process alive while the splash is the only window and when it closes. The
            // main window takes over shutdown further down.
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
            splash = new SplashWindow();
            splash.Show();

            // Measures how long the splash has been visible, so it can be held open for a minimum
            // time.
            System.Diagnostics.Stopwatch splashClock = System.Diagnostics.Stopwatch.StartNew();
            await ShowSplashStatusAsync(splash, "Opening shelf database…");

            // A relative name is placed under %AppData%\AlbeRen, e.g. "artwork" becomes
            // ...\AppData\Roaming\AlbeRen\artwork. The folder is only created after the database
            // is initialised.
            if (!Path.IsPathRooted(artworkCacheDir))
            {
                artworkCacheDir = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "AlbeRen",
                    artworkCacheDir);
            }

            // One IGDB client is shared by both search services.
            var client = new IGDBClient(clientId, clientSecret);
            GameSearchService = new GameSearchService(client);
            PlatformSearchService = new PlatformSearchService(client);

            // Resolve shelf DB path: rooted -> use directly; relative -> search fallback dirs
            string resolvedDbPath;
            if (Path.IsPathRooted(shelfDbFile))
            {
                resolvedDbPath = shelfDbFile;
            }
            else
            {
                string[] dbSearchDirs =
                {
                    Path.Combine(Directory.GetCurrentDirectory(), shelfDbFile),
                    Path.Combine(AppContext.BaseDirectory, shelfDbFile),
                    Path.Combine(AppContext.BaseDirectory, "..", "..", shelfDbFile),
                };
                // Takes the first candidate that exists. For example, "alberen.db" found in
                // neither the current nor the base directory falls back to
                // BaseDirectory\alberen.db.
                resolvedDbPath = dbSearchDirs.FirstOrDefault(File.Exists)
                    ?? Path.Combine(AppContext.BaseDirectory, shelfDbFile); // last resort — will auto-create
            }

            var options = new DbContextOptionsBuilder<AlbeRenDbContext>()
                .UseSqlite($"Data Source={resolvedDbPath}")
                .Options;

            // A single context is shared by every repository below. The schema migration must
            // finish before any repository or service uses it.
            var dbContext = new AlbeRenDbContext(options);
            await SchemaManager.MigrateIfNeededAsync(dbContext);
            var shelfRepository = new ShelfRepository(dbContext);
            ShelfService = new ShelfService(shelfRepository);

            var platformRepository = new PlatformRepository(dbContext);
            PlatformManagementService = new PlatformManagementService(platformRepository);

            BackupService = new BackupService(shelfRepository, platformRepository);

            var spineStyleRepository = new PlatformSpineStyleRepository(dbContext);
            PlatformSpineStyleService = new PlatformSpineStyleService(spineStyleRepository);

            var editionBadgeStyleRepository = new EditionBadgeStyleRepository(dbContext);
            EditionBadgeStyleService = new EditionBadgeStyleService(editionBadgeStyleRepository);

            // These initialisations run one after another on the migrated database, each awaited
            // before the next.
            await ShelfService.InitializeAsync();
            await PlatformManagementService.InitializeAsync();
            await PlatformSpineStyleService.InitializeAsync();
            await EditionBadgeStyleService.InitializeAsync();

            Directory.CreateDirectory(artworkCacheDir);

            await ShowSplashStatusAsync(splash, "Loading your shelf…");

            var platformThemeService = new PlatformThemeService();
            var statsService = new StatsService(ShelfService);
            HelpContentService = new HelpContentService();

            // The view model starts its loading work itself. OnStartup only waits on the tasks it
            // exposes.
            var vm = new MainViewModel(GameSearchService, ShelfService, artworkCacheDir, configuration,
                PlatformSearchService, platformThemeService, statsService, PlatformSpineStyleService,
                HelpContentService, EditionBadgeStyleService);
            var mainWindow = new MainWindow(vm);

            // Shelf data must be fully loaded before the main window can be shown.
            await vm.InitialShelfLoadTask;

            await ShowSplashStatusAsync(splash, "Loading cover art…");
            // Waits for cover art only up to CoverArtWaitLimit. If the limit wins, art loading
            // keeps running after the splash closes, and its result is not observed here.
            await Task.WhenAny(vm.InitialLoadTask, Task.Delay(SplashScreenTiming.CoverArtWaitLimit));

            // Pads the splash to its minimum display time. If that time has already passed, the
            // remaining span is not positive and no delay happens.
            TimeSpan splashRemaining = SplashScreenTiming.RemainingMinimum(splashClock.Elapsed);
            if (splashRemaining > TimeSpan.Zero)
            {
                await Task.Delay(splashRemaining);
            }

            // MainWindow and OnMainWindowClose are set before the splash closes. That way, closing
            // the splash does not end the app, and closing the main window later does.
            MainWindow = mainWindow;
            ShutdownMode = ShutdownMode.OnMainWindowClose;
            mainWindow.Show();
            mainWindow.Activate();
            splash.Close();
            splash = null;

            // Check for launch update check preference
            var configHelper = new ConfigurationPersistenceHelper(AppsettingsPath);
            bool checkForUpdatesOnLaunch = configHelper.GetCheckForUpdatesOnLaunch();
            if (checkForUpdatesOnLaunch)
            {
                // Fire and forget the update check
                _ = vm.RunLaunchUpdateCheckAsync();
            }
        }
        catch (Exception ex)
        {
            // Closes the splash first so it does not stay on screen behind the error message.
            splash?.Close();
            UnhandledExceptionHandler.Current.HandleFatal(ex, "Startup");
            Shutdown(1);
        }
    }

    /// <summary>
    /// Yielding at Background priority lets the dispatcher render the new status text before the
    /// next startup step continues.
    /// </summary>
    private static async Task ShowSplashStatusAsync(SplashWindow splash, string status)
    {
        splash.SetStatus(status);
        await Dispatcher.Yield(DispatcherPriority.Background);
    }

    private void RegisterUnhandledExceptionHandlers()
    {
        // showDetails is decided once, when the handler is built, and is not re-evaluated for each
        // error.
        UnhandledExceptionHandler.Current = new UnhandledExceptionHandler(
            new ErrorLogger(ErrorLogger.WindowsLogFileName),
            showError: (message, title) => MessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Error),
            showDetails: FriendlyErrorMessage.ShouldShowDetails());

        DispatcherUnhandledException += (_, args) =>
        {
            // Errors on the UI thread are treated as recoverable. Setting Handled keeps the
            // application running.
            UnhandledExceptionHandler.Current.HandleRecoverable(args.Exception, "UI thread");
            args.Handled = true;
        };

        AppDomain.CurrentDomain.UnhandledException += (_, args) =>
        {
            // An exception object that is not an Exception is ignored. This event cannot stop the
            // process from terminating.
            if (args.ExceptionObject is Exception ex)
            {
                UnhandledExceptionHandler.Current.HandleFatal(ex, "Background thread");
            }
        };

        TaskScheduler.UnobservedTaskException += (_, args) =>
        {
            UnhandledExceptionHandler.Current.LogOnly(args.Exception, "Unobserved task");
            // Marking the exception observed stops it from being escalated after it has been
            // logged.
            args.SetObserved();
        };
    }
}
