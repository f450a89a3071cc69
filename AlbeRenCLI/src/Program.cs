using System.CommandLine;
using System.CommandLine.Parsing;

using AlbeRen.AlbeRenCLI.Utilities;
using AlbeRen.AlbeRenServices;
using AlbeRen.AlbeRenServices.Configuration;
using AlbeRen.AlbeRenServices.Data;

using IGDB;

using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AlbeRen.AlbeRenCLI;

/// <summary>
/// CLI shell: builds the services and the command tree, then runs a single command from the arguments
/// or an interactive session that reads input lines, resolves them against the command tree and invokes them.
/// Commands delegate to the AlbeRenServices services (GameSearchService, PlatformSearchService, ShelfService, PlatformManagementService).
/// Shelf data is stored in SQLite.
/// </summary>
/// <remarks>
/// Two modes after startup:
/// (1) Command-line mode: arguments are parsed by System.CommandLine normally.
/// (2) Interactive REPL: area navigation, prompt reflects the current area.
/// </remarks>
internal class Program
{
    /// <summary>
    /// Only a failure that escapes RunAsync reaches this catch; command failures are already turned
    /// into exit codes by the parser's exception handler or by the REPL loop.
    /// </summary>
    private static async Task<int> Main(string[] args)
    {
        try
        {
            return await RunAsync(args);
        }
        catch (Exception exception)
        {
            // Top-level guard: anything that escaped startup still produces a friendly message + log entry,
            // instead of a raw stack trace being printed to the console.
            Console.Error.WriteLine(CliErrorHandler.Report(exception));
            return CliErrorHandler.ErrorExitCode;
        }
    }

    private static async Task<int> RunAsync(string[] args)
    {
        // ---- Read IGDB credentials from the configuration ----
        IConfiguration? configuration = AppConfigurationHelper.BuildConfiguration();
        // A null configuration ends startup with exit code 1 before any file or database is
        // touched.
        if (configuration is null)
        {
            return 1;
        }

        // Missing credentials become empty strings so the first-run file and the prompt below get
        // a value instead of null.
        string clientId = AppConfigurationHelper.GetClientId(configuration) ?? "";
        string clientSecret = AppConfigurationHelper.GetClientSecret(configuration) ?? "";

        string appDataPath = AppConfigurationHelper.SharedAppDataPath;
        // The directory must exist before appsettings.json is written below; CreateDirectory does
        // nothing if it is already there.
        Directory.CreateDirectory(appDataPath);
        string appsettingsPath = Path.Combine(appDataPath, "appsettings.json");
        // The artwork cache falls back to an "artwork" folder next to appsettings.json when the
        // configuration gives none; a relative setting lives in that same folder.
        string artworkCacheDir = Path.Combine(appDataPath, AppConfigurationHelper.GetArtworkCacheDir(configuration) ?? "artwork");

        // ---- Resolve the SQLite database path for persistent shelf data ----
        string dbPath = AppConfigurationHelper.ResolveShelfDbPath(AppConfigurationHelper.GetShelfDbFilePath(configuration));

        // First run: write a default appsettings.json with the current values.
        if (!File.Exists(appsettingsPath))
        {
            // Written only when the file is absent, so an existing file keeps its values; the
            // resolved database path and cache folder are saved as they stand.
            JObject defaultSettings = new JObject
            {
                ["IGDB"] = new JObject
                {
                    ["ClientId"] = clientId,
                    ["ClientSecret"] = clientSecret
                },
                ["AlbeRen"] = new JObject
                {
                    ["ShelfDbFile"] = dbPath,
                    ["ArtworkCacheDir"] = artworkCacheDir
                }
            };
            // This must come before the credential prompt, which persists its answers into this
            // same file.
            File.WriteAllText(appsettingsPath, defaultSettings.ToString(Formatting.Indented));
        }

        // No credentials yet: ask for them and persist what was entered.
        if (string.IsNullOrWhiteSpace(clientId) || string.IsNullOrWhiteSpace(clientSecret))
        {
            Console.WriteLine("Welcome to AlbeRen!");
            Console.WriteLine("No IGDB credentials found. Game search requires an IGDB Client ID and Client Secret.");
            Console.WriteLine("You can obtain credentials by registering your own app at dev.twitch.tv.");
            Console.WriteLine();
            Console.Write("Enter your IGDB Client ID (or press Enter to skip): ");
            // ReadLine returns null at end of input; the null-conditional keeps that null so it
            // counts as a skipped answer.
            string? enteredClientId = Console.ReadLine()?.Trim();
            Console.Write("Enter your IGDB Client Secret (or press Enter to skip): ");
            string? enteredClientSecret = Console.ReadLine()?.Trim();

            ConfigurationPersistenceHelper persistenceHelper = new ConfigurationPersistenceHelper(appsettingsPath);
            // Each value is kept and saved on its own, so entering only one leaves the other
            // empty.
            if (!string.IsNullOrWhiteSpace(enteredClientId))
            {
                clientId = enteredClientId;
                persistenceHelper.SetClientId(clientId);
            }
            if (!string.IsNullOrWhiteSpace(enteredClientSecret))
            {
                clientSecret = enteredClientSecret;
                persistenceHelper.SetClientSecret(clientSecret);
            }

            if (!string.IsNullOrWhiteSpace(enteredClientId) || !string.IsNullOrWhiteSpace(enteredClientSecret))
            {
                Console.WriteLine("Credentials saved successfully.");
            }
            else
            {
                Console.WriteLine("Skipped. You can configure credentials later with: config igdb-client-id / config igdb-secret");
            }
            Console.WriteLine();
        }
        
        // ---- Register all commands ----
        IGDBClient igdbClient = new IGDBClient(clientId, clientSecret);
        GameSearchService gameSearchService = new GameSearchService(igdbClient);
        PlatformSearchService platformSearchService = new PlatformSearchService(igdbClient);
        
        // Create database context options
        DbContextOptions<AlbeRenDbContext> options = new DbContextOptionsBuilder<AlbeRenDbContext>()
            .UseSqlite($"Data Source={dbPath}")
            .Options;
        
        AlbeRenDbContext dbContext = new AlbeRenDbContext(options);
        // The schema must be migrated before any repository or service reads the database.
        await SchemaManager.MigrateIfNeededAsync(dbContext);
        
        ShelfRepository shelfRepository = new ShelfRepository(dbContext);
        ShelfService shelfService = new ShelfService(shelfRepository);
        // Both services share one context, so their initialisation runs one after the other rather
        // than in parallel.
        await shelfService.InitializeAsync();
        
        PlatformRepository platformRepository = new PlatformRepository(dbContext);
        PlatformManagementService platformManagementService = new PlatformManagementService(platformRepository);
        await platformManagementService.InitializeAsync();
        
        RootCommand rootCommand = new RootCommand("AlbeRen - your personal Video Game catalog!");
        // This option is only declared so the parser accepts it; the decision to start the REPL is
        // made from the raw arguments below.
        Option<bool> interactiveFlag = new Option<bool>(
            new[] { "--interactive", "-I" },
            description: "Launch in interactive REPL mode.");
        rootCommand.AddOption(interactiveFlag);

        SessionState sessionState = new SessionState();

        CoverArtCacheManager coverArtCache = new CoverArtCacheManager(artworkCacheDir);
        BackupService backupService = new BackupService(shelfRepository, platformRepository);
        StatsService statsService = new StatsService(shelfService);
        CommandHelper.RegisterCommands(rootCommand, gameSearchService, shelfService,platformSearchService, platformManagementService, sessionState, appsettingsPath, coverArtCache, backupService, statsService);

        // ---- Parse and execute command-line arguments ----
        // No arguments means the user invoked the program directly,
        // so we drop into the interactive session.
        // Otherwise, a single .exe invocation does one job and exits.

        bool wantsRepl = args.Length == 0
            || args.Contains("--interactive")
            || args.Contains("-I");

        // One parser serves both modes, so single commands and REPL input get the same help, typo
        // correction and error handling.
        Parser parser = CliErrorHandler.BuildParser(rootCommand);
        
        if (wantsRepl)
        {
            await RunReplAsync(parser, sessionState, rootCommand);
            await coverArtCache.WaitForDownloadsAsync();
            // The REPL always ends with exit code 0, whatever the individual commands returned.
            return 0; // REPL runs until exit, then returns normally.
        }
        else
        {
            // The command's own exit code, or ErrorExitCode from the exception handler, becomes
            // the process exit code. Artwork downloads started in the background (here and in the
            // REPL above) end first, or the exit would cut them off.
            int exitCode = await parser.InvokeAsync(args);
            await coverArtCache.WaitForDownloadsAsync();
            return exitCode;
        }
    }

    /// <summary>
    /// Interactive REPL mode. Navigate areas, run commands without prefixes.
    /// </summary>
    private static async Task RunReplAsync(Parser parser, SessionState sessionState, Command rootCommand)
    {
        Console.WriteLine("AlbeRen interactive mode. Type 'help' for commands, 'exit' to quit.\n");
        
        while (true)
        {
            Console.Write(ReplAreas.BuildPrompt(sessionState.CurrentArea));
            string? line = Console.ReadLine();
            
            // Null means end of input, for example piped input that has run out, and ends the
            // session like "exit".
            if (line is null)
            {
                break; // EOF
            }
            
            string trimmed = line.Trim();
            if (string.IsNullOrEmpty(trimmed))
            {
                continue;
            }
            
            // Exit words are checked before tokenising, so "exit" never reaches the command tree.
            if (trimmed.Equals("exit", StringComparison.OrdinalIgnoreCase) ||
                trimmed.Equals("quit", StringComparison.OrdinalIgnoreCase))
            {
                Console.WriteLine("Goodbye!");
                break;
            }
            
            string[] tokens = ReplAliases.Normalize(InputTokenizer.Tokenize(trimmed));

            // Tokenising and alias normalisation can yield nothing for a non-empty line, for
            // example one with only separators.
            if (tokens.Length == 0)
            {
                continue;
            }
            
            // The flag would otherwise start nothing new but still be parsed as a root option.
            if (tokens.Contains("--interactive") || tokens.Contains("-I"))
            {
                Console.WriteLine("Already in interactive mode.");
                continue;
            }

            // Navigation and area-relative resolution happen before parsing.
            ReplAreaResolution resolution = ReplAreas.Resolve(rootCommand, sessionState.CurrentArea, tokens);
            if (resolution.Action == ReplAreaAction.Navigate)
            {
                sessionState.SetArea(resolution.Area);
                continue;
            }
            if (resolution.Action == ReplAreaAction.Message)
            {
                Console.WriteLine(resolution.Message);
                continue;
            }
            // Tokens from the resolver already carry the area prefix, so commands can be typed
            // without it.
            tokens = resolution.Tokens;

            try
            {
                // The exit code is ignored here; only the output tells the user how the command
                // went.
                await parser.InvokeAsync(tokens);
            }
            catch (Exception exception)
            {
                // An error must not end the session — report it and wait for the next input.
                Console.Error.WriteLine(CliErrorHandler.Report(exception));
            }
        }
    }
}
