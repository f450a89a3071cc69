/*
 * Holds part of the CLI's command handling: re-caching a shelf game's cover art, listing or
 * looking up shelf games, the "config" command tree, and the builders for the "platforms" tree
 * down to its add subcommand. Builder methods declare System.CommandLine options and attach
 * handler lambdas. These lambdas either do the work inline or pass the parsed values to a Handle*
 * method, which calls the injected services and prints a ✓ or ✗ line. Failures are reported on the
 * console and the method returns; it does not throw. Config handlers open a fresh
 * ConfigurationPersistenceHelper on appsettingsPath on every invocation, and each change they save
 * prints a restart notice.
 */
using System.CommandLine;
using System.CommandLine.Invocation;
using AlbeRen.AlbeRenServices;
using AlbeRen.AlbeRenServices.Models;
using AlbeRen.AlbeRenCLI;
using AlbeRen.AlbeRenServices.Auth;
using AlbeRen.AlbeRenServices.Configuration;

namespace AlbeRen.AlbeRenCLI.Utilities;

public static partial class CommandHelper
{
    /// <summary>
    /// Runs three checks in order, and each one prints a ✗ line and returns on failure: the entry
    /// must exist, caching must be configured, and the entry must have a cover image id. Because
    /// the shelf is loaded first, an unknown ID is reported even when caching is not configured.
    /// The entry is found by scanning the fully loaded shelf for a matching Id.
    /// </summary>
    public static async Task HandleShelfArtworkRecacheCommand(IShelfService shelfService, CoverArtCacheManager coverArtCacheManager, long id)
    {
        var shelf = await shelfService.LoadShelfAsync();
        // If no entry has this Id, FirstOrDefault yields null, which triggers the not-found
        // message.
        var game = shelf.FirstOrDefault(g => g.Id == id);
        if (game == null) { Console.WriteLine($"✗ No shelf entry found with ID {id}. Use 'shelf get' to see your shelf IDs."); return; }
        if (coverArtCacheManager == null) { Console.WriteLine("✗ Artwork caching is not configured."); return; }
        // IsNullOrWhiteSpace means an id made only of spaces counts as no cover art.
        if (string.IsNullOrWhiteSpace(game.CoverImageId)) { Console.WriteLine($"✗ \"{game.EffectiveName}\" has no IGDB cover art to re-cache."); return; }
        Console.WriteLine($"Re-downloading IGDB cover art for \"{game.EffectiveName}\"...");
        // The manager returns only a bool, so the failure message names both possible causes
        // without telling them apart.
        var ok = await coverArtCacheManager.RecacheCoverArtAsync(game.CoverImageId);
        Console.WriteLine(ok ? "✓ Cover art re-cached." : "✗ Failed to re-cache cover art (network error or the image is no longer available on IGDB).");
    }

    /// <summary>
    /// Works in one of two modes. A positive id fetches and shows one game and ignores every
    /// filter, sort and limit option. Otherwise the options are turned into a ShelfFilter and the
    /// matching games are shown page by page. The only check made before the mode is chosen is the
    /// limit check.
    /// </summary>
    public static async Task HandleShelfGetCommand(
        IShelfService shelfService,
        string name, OutputFormat output,
        string? genre = null, string? platform = null,
        int? yearFrom = null, int? yearTo = null,
        OwnershipStatus? ownership = null,
        LoanStatus? loanStatus = null,
        PlayStatus? playStatus = null,
        int? minRating = null, int? maxRating = null,
        string? notes = null,
        MediaType? mediaType = null,
        MediaFormat? mediaFormat = null,
        string sortBy = "name", string sortDir = "asc",
        CoverArtCacheManager? coverArtCacheManager = null,
        long id = 0,
        decimal? minPrice = null, decimal? maxPrice = null,
        string? dateAcquiredFromStr = null, string? dateAcquiredToStr = null,
        string? edition = null, GameCompleteness? completeness = null,
        GameCondition? condition = null, int? limit = null)
    {
        // The pattern matches only a limit that has a value below 1, such as 0 or -3. A null limit
        // passes through and later falls back to DefaultPageSize.
        if (limit is < 1)
        {
            Console.WriteLine("--limit must be at least 1.");
            return;
        }

        // The default of 0, or any negative id, counts as "no id given" and selects list mode.
        if (id > 0)
        {
            var game = await shelfService.GetByIdAsync(id);
            if (game == null)
            {
                Console.WriteLine($"No game found on your shelf with ID {id}.");
                return;
            }

            // The single game is wrapped in an array so the list renderer can show it. This path
            // skips the pager.
            DisplayShelfGames(new[] { game }, output, GetConsoleWidth(), coverArtCacheManager);
            return;
        }

        Console.WriteLine("Loading your alberen.");
        Console.WriteLine();

        // Sort names are matched case-insensitively. An unknown or null value falls back to Name.
        // For example, "Rating" maps to UserRating and "title" maps to Name.
        var sortField = sortBy?.ToLowerInvariant() switch
        {
            "release-date" => ShelfSortField.ReleaseDate,
            "date-added" => ShelfSortField.DateAdded,
            "rating" => ShelfSortField.UserRating,
            "genre" => ShelfSortField.Genre,
            "platform" => ShelfSortField.Platform,
            "loan-status" => ShelfSortField.LoanStatus,
            "play-status" => ShelfSortField.PlayStatus,
            "media-type" => ShelfSortField.MediaType,
            "media-format" => ShelfSortField.MediaFormat,
            "completeness" => ShelfSortField.Completeness,
            "condition" => ShelfSortField.Condition,
            "ownership" => ShelfSortField.OwnershipStatus,
            "date-acquired" => ShelfSortField.DateAcquired,
            "price" => ShelfSortField.PurchasePrice,
            "edition" => ShelfSortField.Edition,
            _ => ShelfSortField.Name
        };
        // Only "desc" in any letter case sorts descending. Null, "descending" or any other text
        // sorts ascending.
        var sortDescending = sortDir?.ToLowerInvariant() == "desc";

        // An unparseable date only prints a warning. The bound stays null, so that end of the
        // range is not filtered and the command still runs. Parsing uses the current culture's
        // date formats.
        DateTimeOffset? dateAcquiredFrom = null;
        if (!string.IsNullOrEmpty(dateAcquiredFromStr)) {
            if (DateTimeOffset.TryParse(dateAcquiredFromStr, out var dt)) dateAcquiredFrom = dt;
            else Console.WriteLine($"Invalid date format: {dateAcquiredFromStr}");
        }
        DateTimeOffset? dateAcquiredTo = null;
        if (!string.IsNullOrEmpty(dateAcquiredToStr)) {
            if (DateTimeOffset.TryParse(dateAcquiredToStr, out var dt)) dateAcquiredTo = dt;
            else Console.WriteLine($"Invalid date format: {dateAcquiredToStr}");
        }

        // An empty name is turned into null so it does not count as a filter. The other string
        // options are passed on exactly as received.
        var filter = new ShelfFilter
        {
            NameContains = string.IsNullOrEmpty(name) ? null : name,
            Genre = genre,
            PlatformName = platform,
            ReleaseYearFrom = yearFrom,
            ReleaseYearTo = yearTo,
            OwnershipStatus = ownership,
            LoanStatus = loanStatus,
            PlayStatus = playStatus,
            MinPrice = minPrice,
            MaxPrice = maxPrice,
            DateAcquiredFrom = dateAcquiredFrom,
            DateAcquiredTo = dateAcquiredTo,
            MinRating = minRating,
            MaxRating = maxRating,
            NotesContains = notes,
            MediaType = mediaType,
            MediaFormat = mediaFormat,
            Completeness = completeness,
            Condition = condition,
            Edition = edition,
            SortBy = sortField,
            SortDescending = sortDescending
        };

        // Filtering, sorting and paging are always left to GetFilteredAsync; HasFilters only
        // matters further down, to choose between the "no matches" and "empty shelf" messages.
        var games = await shelfService.GetFilteredAsync(filter);

        // A null result from the service is treated as an empty list, so the checks below still
        // work.
        var filteredGames = games ?? new List<ShelfGame>();
        // The width is read once, so every page is laid out at the same width even if the console
        // is resized while paging.
        var consoleWidth = GetConsoleWidth();

        if (filteredGames.Any())
        {
            // The page size is --limit when it is given and DefaultPageSize otherwise. The final
            // argument tells Pager whether that size came from --limit.
            Pager.Run(
                filteredGames,
                limit ?? DefaultPageSize,
                page => DisplayShelfGames(page, output, consoleWidth, coverArtCacheManager),
                limit.HasValue);
        }
        else if (filter.HasFilters)
        {
            // The filter had criteria but nothing matched, so the shelf itself may not be empty.
            Console.WriteLine("No matches found.");
        }
        else
        {
            // No criteria were set and nothing came back, which is read as an empty shelf.
            Console.WriteLine("Your shelf is empty.  Try adding some games!");
        }
    }

    /// <summary>
    /// Builds "config" with five subcommands: db-path, artwork-dir, igdb-secret, igdb-client-id and
    /// test-credentials. Each handler reads and writes the settings file at appsettingsPath when
    /// the command runs, not when the tree is built.
    /// </summary>
    private static Command CreateConfigCommand(string appsettingsPath)
    {
        var command = new Command("config", "Manage application configuration");

        var dbPathCommand = new Command("db-path", "Manage database file location");
        var showOption = new Option<bool>(new[] { "--show" }, "Show current database path");
        var pathOption = new Option<string>(new[] { "--path", "-p" }, "Set database path");
        var migrateOption = new Option<bool>(new[] { "--migrate", "-m" }, "Copy existing database to new location");

        dbPathCommand.AddOption(showOption);
        dbPathCommand.AddOption(pathOption);
        dbPathCommand.AddOption(migrateOption);

        // Handler arguments are bound by position. The lambda's parameters must stay in the same
        // order as showOption, pathOption and migrateOption listed after it.
        dbPathCommand.SetHandler(
            (bool show, string path, bool migrate) =>
            {
                var helper = new ConfigurationPersistenceHelper(appsettingsPath);

                // --show takes priority. If --show and --path are both given, only the current
                // path is printed and nothing is changed.
                if (show)
                {
                    var currentPath = helper.GetDbPath();
                    // A relative stored path is resolved the way the program opens it, under the
                    // shared app-data folder. For example, "shelf.db" becomes
                    // <AppData>/AlbeRen/shelf.db.
                    var fullPath = Path.GetFullPath(AppConfigurationHelper.ResolveShelfDbPath(currentPath));
                    Console.WriteLine($"Current database location: {fullPath}");
                }
                else if (!string.IsNullOrEmpty(path))
                {
                    // The tilde is expanded before validation, so the check and everything after
                    // it see the real path.
                    var expandedPath = ConfigurationPersistenceHelper.ExpandTildePath(path);
                    var (isValid, message) = ConfigurationPersistenceHelper.ValidatePath(expandedPath);

                    if (!isValid)
                    {
                        Console.WriteLine($"✗ Invalid path: {message}");
                    }
                    else
                    {
                        // The old location is read before the new one is saved, because SetDbPath
                        // below replaces the only record of it.
                        var oldPath = helper.GetDbPath();
                        var oldFullPath = AppConfigurationHelper.ResolveShelfDbPath(oldPath);

                        // A copy happens only when --migrate is set and the old file exists. If
                        // the old file is missing, the copy is skipped without a message and the
                        // new path is still saved.
                        if (migrate && File.Exists(oldFullPath))
                        {
                            try
                            {
                                var newFullPath = AppConfigurationHelper.ResolveShelfDbPath(expandedPath);
                                // With overwrite false, an existing file at the destination
                                // throws, and so does a destination folder that does not exist.
                                // Either way the handler reports a migration failure.
                                File.Copy(oldFullPath, newFullPath, overwrite: false);
                                Console.WriteLine($"✓ Database migrated to: {newFullPath}");
                            }
                            catch (Exception ex)
                            {
                                CliErrorHandler.LogOnly(ex);
                                Console.WriteLine($"✗ Migration failed: {ex.Message}");
                                // Returning here keeps the setting pointing at the old database
                                // whenever the copy fails.
                                return;
                            }
                        }

                        try
                        {
                            // The path is stored as expanded but not made absolute, so a relative
                            // path is resolved under the app-data folder again when it is read
                            // back.
                            helper.SetDbPath(expandedPath);
                            Console.WriteLine($"✓ Database location set to: {expandedPath}");
                            Console.WriteLine("⚠ Restart the application for changes to take effect.");
                        }
                        catch (Exception ex)
                        {
                            CliErrorHandler.LogOnly(ex);
                            Console.WriteLine($"✗ Failed to update configuration: {ex.Message}");
                        }
                    }
                }
                else
                {
                    // Reached only when neither --show nor a non-empty --path was given.
                    Console.WriteLine("Please use --show to view current path or --path to set a new path.");
                }
            },
            showOption, pathOption, migrateOption);

        command.AddCommand(dbPathCommand);

        var artworkDirCommand = new Command("artwork-dir", "Manage artwork cache directory");
        var artworkShowOption = new Option<bool>(new[] { "--show" }, "Show current artwork cache directory");
        var artworkPathOption = new Option<string>(new[] { "--path", "-p" }, "Set artwork cache directory");

        artworkDirCommand.AddOption(artworkShowOption);
        artworkDirCommand.AddOption(artworkPathOption);

        // Unlike db-path, this handler shows the current value whenever --path is missing or
        // empty, so it never prints a usage hint.
        artworkDirCommand.SetHandler(
            (bool show, string path) =>
            {
                var helper = new ConfigurationPersistenceHelper(appsettingsPath);

                if (show || string.IsNullOrEmpty(path))
                {
                    // An unset directory is shown as "artwork". Unlike the database path, a
                    // relative directory is resolved under the user's ApplicationData/AlbeRen
                    // folder, not the base directory.
                    var currentArtworkDir = helper.GetArtworkDir() ?? "artwork";
                    // A rooted value is used as is. For example, "artwork" becomes
                    // <ApplicationData>/AlbeRen/artwork, while "/data/art" stays unchanged.
                    var resolved = Path.IsPathRooted(currentArtworkDir)
                        ? currentArtworkDir
                        : Path.Combine(
                            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                            "AlbeRen", currentArtworkDir);
                    Console.WriteLine($"Current artwork cache directory: {Path.GetFullPath(resolved)}");
                }
                else
                {
                    var expanded = ConfigurationPersistenceHelper.ExpandTildePath(path);
                    var (isValid, message) = ConfigurationPersistenceHelper.ValidatePath(expanded);

                    if (!isValid)
                    {
                        Console.WriteLine($"✗ Invalid path: {message}");
                    }
                    else
                    {
                        try
                        {
                            // Only the setting changes. Files already cached in the old directory
                            // are not moved or copied.
                            helper.SetArtworkDir(expanded);
                            Console.WriteLine($"✓ Artwork cache directory set to: {expanded}");
                            Console.WriteLine("⚠ Restart the application for changes to take effect.");
                        }
                        catch (Exception ex)
                        {
                            CliErrorHandler.LogOnly(ex);
                            Console.WriteLine($"✗ Failed to update configuration: {ex.Message}");
                        }
                    }
                }
            },
            artworkShowOption, artworkPathOption);

        command.AddCommand(artworkDirCommand);

        var igdbSecretCommand = new Command("igdb-secret", "Manage IGDB API client secret");
        var igdbSecretShowOption = new Option<bool>(new[] { "--show" }, "Show current IGDB client secret (masked)");
        var igdbSecretOption = new Option<string>(new[] { "--secret", "-s" }, "Set IGDB client secret");

        igdbSecretCommand.AddOption(igdbSecretShowOption);
        igdbSecretCommand.AddOption(igdbSecretOption);

        // The lambda is async because saving a new secret may first wait for credential
        // validation.
        igdbSecretCommand.SetHandler(
            async (bool show, string secret) =>
            {
                var helper = new ConfigurationPersistenceHelper(appsettingsPath);

                // With no --secret, the stored secret is shown masked, the same as with --show.
                if (show || string.IsNullOrEmpty(secret))
                {
                    var currentSecret = helper.GetClientSecret();
                    if (string.IsNullOrEmpty(currentSecret))
                    {
                        Console.WriteLine("IGDB Client Secret: (not set)");
                    }
                    else
                    {
                        // All but the last four characters are masked. For example, a 10-character
                        // secret shows six asterisks and then its last four characters. A secret
                        // of four characters or fewer is fully masked, but its length still shows.
                        var masked = currentSecret.Length > 4
                            ? new string('*', currentSecret.Length - 4) + currentSecret.Substring(currentSecret.Length - 4)
                            : new string('*', currentSecret.Length);
                        Console.WriteLine($"IGDB Client Secret: {masked}");
                    }
                }
                else
                {
                    // The new secret is checked against the stored client ID only if an ID is
                    // already saved. With no ID saved, the secret is stored without any check.
                    var existingId = helper.GetClientId();
                    if (!string.IsNullOrEmpty(existingId))
                    {
                        var validation = await new CredentialValidationService().ValidateAsync(existingId, secret);
                        // A failed check returns before SetClientSecret, so the stored secret
                        // stays as it was.
                        if (!validation.Success)
                        {
                            Console.WriteLine($"✗ Credentials are invalid: {validation.Error}");
                            return;
                        }
                    }

                    try
                    {
                        helper.SetClientSecret(secret);
                        Console.WriteLine("✓ IGDB Client Secret updated.");
                        Console.WriteLine("⚠ Restart the application for changes to take effect.");
                    }
                    catch (Exception ex)
                    {
                        CliErrorHandler.LogOnly(ex);
                        Console.WriteLine($"✗ Failed to update configuration: {ex.Message}");
                    }
                }
            },
            igdbSecretShowOption, igdbSecretOption);

        command.AddCommand(igdbSecretCommand);

        var igdbClientIdCommand = new Command("igdb-client-id", "Manage IGDB API client ID");
        var igdbClientIdShowOption = new Option<bool>(new[] { "--show" }, "Show current IGDB client ID");
        var igdbClientIdOption = new Option<string>(new[] { "--id", "-i" }, "Set IGDB client ID");

        igdbClientIdCommand.AddOption(igdbClientIdShowOption);
        igdbClientIdCommand.AddOption(igdbClientIdOption);

        igdbClientIdCommand.SetHandler(
            async (bool show, string id) =>
            {
                var helper = new ConfigurationPersistenceHelper(appsettingsPath);

                // The client ID is printed in full. Unlike the secret, it is not masked.
                if (show || string.IsNullOrEmpty(id))
                {
                    var currentId = helper.GetClientId();
                    Console.WriteLine(string.IsNullOrEmpty(currentId)
                        ? "IGDB Client ID: (not set)"
                        : $"IGDB Client ID: {currentId}");
                }
                else
                {
                    // This mirrors the secret handler. The new ID is paired with the stored secret
                    // for validation, and the check is skipped when no secret is stored.
                    var existingSecret = helper.GetClientSecret();
                    if (!string.IsNullOrEmpty(existingSecret))
                    {
                        var validation = await new CredentialValidationService().ValidateAsync(id, existingSecret);
                        if (!validation.Success)
                        {
                            Console.WriteLine($"✗ Credentials are invalid: {validation.Error}");
                            // Returning before SetClientId keeps the previously stored ID when
                            // validation fails.
                            return;
                        }
                    }

                    try
                    {
                        helper.SetClientId(id);
                        Console.WriteLine("✓ IGDB Client ID updated.");
                        Console.WriteLine("⚠ Restart the application for changes to take effect.");
                    }
                    catch (Exception ex)
                    {
                        CliErrorHandler.LogOnly(ex);
                        Console.WriteLine($"✗ Failed to update configuration: {ex.Message}");
                    }
                }
            },
            igdbClientIdShowOption, igdbClientIdOption);

        command.AddCommand(igdbClientIdCommand);

        // This command takes no options and changes nothing. It only reports whether the stored
        // pair passes validation.
        var testCredentialsCommand = new Command("test-credentials", "Validate the current IGDB Client ID/Secret against Twitch");
        testCredentialsCommand.SetHandler(
            async () =>
            {
                var helper = new ConfigurationPersistenceHelper(appsettingsPath);
                var clientId = helper.GetClientId();
                var clientSecret = helper.GetClientSecret();

                var validationService = new CredentialValidationService();
                // The stored values are passed as read, even when empty, so the service decides
                // what a missing ID or secret means.
                var result = await validationService.ValidateAsync(clientId, clientSecret);
                Console.WriteLine(result.Success ? "✓ Credentials are valid." : $"✗ Credentials are invalid: {result.Error}");
            });

        command.AddCommand(testCredentialsCommand);

        return command;
    }

    /// <summary>
    /// Assembles the "platforms" tree from seven subcommand builders. Only the games subcommand
    /// receives shelfService. The add, get, games and logo subcommands share the optional cover-art
    /// manager.
    /// </summary>
    public static Command CreateShelfPlatformsCommand(
        IPlatformSearchService platformSearchService,
        IPlatformManagementService platformManagementService,
        IShelfService shelfService,
        CoverArtCacheManager? coverArtCacheManager = null)
    {
        var command = new Command("platforms", "Manage your owned platforms/consoles");
        command.AddCommand(CreatePlatformsAddCommand(platformSearchService, platformManagementService, coverArtCacheManager));
        command.AddCommand(CreatePlatformsGetCommand(platformManagementService, coverArtCacheManager));
        command.AddCommand(CreatePlatformsRemoveCommand(platformManagementService));
        command.AddCommand(CreatePlatformsEditCommand(platformManagementService));
        command.AddCommand(CreatePlatformsGamesCommand(platformManagementService, shelfService, coverArtCacheManager));
        command.AddCommand(CreatePlatformsRefreshCommand(platformSearchService, platformManagementService));
        command.AddCommand(CreatePlatformsLogoCommand(platformManagementService, coverArtCacheManager));
        return command;
    }

    /// <summary>
    /// A grouping command whose only child is recache.
    /// </summary>
    private static Command CreatePlatformsLogoCommand(
        IPlatformManagementService platformManagementService,
        CoverArtCacheManager? coverArtCacheManager)
    {
        var command = new Command("logo", "Manage the IGDB logo cache for an owned platform");
        command.AddCommand(CreatePlatformsLogoRecacheCommand(platformManagementService, coverArtCacheManager));
        return command;
    }

    private static Command CreatePlatformsLogoRecacheCommand(
        IPlatformManagementService platformManagementService,
        CoverArtCacheManager? coverArtCacheManager)
    {
        var command = new Command("recache", "Force a fresh download of an owned platform's IGDB logo");
        // IsRequired makes parsing fail before the handler runs when --id is missing, so the
        // handler always receives a parsed value.
        var idOption = new Option<long>(new[] { "--id", "-i" }, "Platform collection ID (from 'platforms get' output)") { IsRequired = true };
        command.AddOption(idOption);

        command.SetHandler(async (long id) =>
        {
            await HandlePlatformsLogoRecacheCommand(platformManagementService, coverArtCacheManager, id);
        }, idOption);

        return command;
    }

    /// <summary>
    /// Mirrors the shelf cover-art re-cache but looks up a platform by its collection ID. Checks
    /// run in order: the platform must exist, caching must be configured, and a logo image id must
    /// be present. Each failure prints a ✗ line and returns.
    /// </summary>
    public static async Task HandlePlatformsLogoRecacheCommand(
        IPlatformManagementService platformManagementService,
        CoverArtCacheManager? coverArtCacheManager,
        long id)
    {
        var platform = await platformManagementService.GetByIdAsync(id);
        if (platform == null)
        {
            Console.WriteLine($"✗ Platform with ID {id} not found in your collection.");
            return;
        }

        if (coverArtCacheManager == null)
        {
            Console.WriteLine("✗ Artwork caching is not configured.");
            return;
        }

        // A logo id made only of spaces is treated as no logo.
        if (string.IsNullOrWhiteSpace(platform.LogoImageId))
        {
            Console.WriteLine($"✗ \"{DisplayName(platform)}\" has no IGDB logo to re-cache.");
            return;
        }

        Console.WriteLine($"Re-downloading IGDB logo for \"{DisplayName(platform)}\"...");
        // Only a bool comes back, so a network failure and a vanished image produce the same
        // message.
        var ok = await coverArtCacheManager.RecachePlatformLogoAsync(platform.LogoImageId);
        Console.WriteLine(ok
            ? "✓ Logo re-cached."
            : "✗ Failed to re-cache logo (network error or the image is no longer available on IGDB).");
    }

    /// <summary>
    /// Declares ten options for adding a platform. Only --id is required. When left out,
    /// --version-id defaults to 0, --condition to "Unknown" and --ownership to "Owned".
    /// </summary>
    private static Command CreatePlatformsAddCommand(IPlatformSearchService platformSearchService, IPlatformManagementService platformManagementService, CoverArtCacheManager? coverArtCacheManager = null)
    {
        var command = new Command("add", "Add a platform/console to your collection");
        var idOption = new Option<long>(new[] { "--id", "-i" }, "IGDB platform ID (use 'search platforms' to find IDs)") { IsRequired = true };
        // The default factory supplies 0 whenever the flag is left out.
        var versionIdOption = new Option<long>(new[] { "--version-id", "-v" }, () => 0, "IGDB platform version ID (omit for platforms with no versions; use 'search platforms' to find IDs)");
        var conditionOption = new Option<string>(new[] { "--condition", "-c" }, () => "Unknown", "Condition: Mint, Good, Fair, Poor, Unknown");
        var acquiredOption = new Option<string>(new[] { "--acquired", "-a" }, "Acquisition date (e.g. 2020-11-12)");
        var firmwareOption = new Option<string>(new[] { "--firmware", "-f" }, "Firmware/software version");
        var locationOption = new Option<string>(new[] { "--location", "-l" }, "Storage location (e.g. Living Room, Storage)");
        var notesOption = new Option<string>(new[] { "--notes", "-n" }, "Personal notes");
        var ownershipOption = new Option<string>(new[] { "--ownership", "-w" }, () => "Owned", "Ownership status: Owned, Wishlist");
        // A nullable decimal, so leaving out --price yields null rather than 0.
        var priceOption = new Option<decimal?>(new[] { "--price", "-p" }, "Amount paid for this platform");
        var editionOption = new Option<string?>(new[] { "--edition", "-e" }, "Edition of this platform (e.g. Digital Edition, Pro). Defaults to 'Standard'.");
        command.AddOption(idOption);
        command.AddOption(versionIdOption);
        command.AddOption(conditionOption);
        command.AddOption(acquiredOption);
        command.AddOption(firmwareOption);
        command.AddOption(locationOption);
        command.AddOption(notesOption);
        command.AddOption(ownershipOption);
        command.AddOption(priceOption);
        command.AddOption(editionOption);
        // Values are read one by one from the parse result through InvocationContext instead of
        // being bound by position. They must then be passed in the order of
        // HandlePlatformsAddCommand's parameters, where versionId comes after edition.
        command.SetHandler(async (InvocationContext ctx) =>
        {
            var id = ctx.ParseResult.GetValueForOption(idOption);
            var versionId = ctx.ParseResult.GetValueForOption(versionIdOption);
            // The ?? fallbacks repeat the option defaults, so a null here still becomes "Unknown"
            // and, below, "Owned". Condition and ownership are passed on as unparsed strings.
            var condition = ctx.ParseResult.GetValueForOption(conditionOption) ?? "Unknown";
            var acquired = ctx.ParseResult.GetValueForOption(acquiredOption);
            var firmware = ctx.ParseResult.GetValueForOption(firmwareOption);
            var location = ctx.ParseResult.GetValueForOption(locationOption);
            var notes = ctx.ParseResult.GetValueForOption(notesOption);
            var ownership = ctx.ParseResult.GetValueForOption(ownershipOption) ?? "Owned";
            var price = ctx.ParseResult.GetValueForOption(priceOption);
            var edition = ctx.ParseResult.GetValueForOption(editionOption);
            await HandlePlatformsAddCommand(platformSearchService, platformManagementService, id, condition, acquired, firmware, location, notes, ownership, price, edition, versionId, coverArtCacheManager);
        });
        return command;
    }
}
