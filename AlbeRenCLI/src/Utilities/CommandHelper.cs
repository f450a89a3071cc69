/*
 * Builds the System.CommandLine command tree for the CLI and runs the shared paging loop that
 * search results are shown through. RegisterCommands always attaches 'search' and 'shelf', and
 * attaches 'config', 'export' and 'import' only when a settings path or backup service is
 * supplied. Each Create method declares its options, then sets a handler that reads the parsed
 * values and passes them to a Handle method or a service call. Game and platform searches both go
 * through HandleSearchCommand, which fetches pages lazily through a delegate, caches them, and
 * renders them with DisplayResults. When a SessionState is supplied, the game page on screen is
 * stored in it, and the same SessionState goes to 'shelf games add' together with its --result
 * number.
 */
using System.CommandLine;
using System.CommandLine.Invocation;
using System.CommandLine.NamingConventionBinder;
using AlbeRen.AlbeRenServices;
using AlbeRen.AlbeRenServices.Models;
using IGDB.Models;

namespace AlbeRen.AlbeRenCLI.Utilities
{
    public static partial class CommandHelper
    {
        /// <summary>
        /// Page size used as the default --limit for both search subcommands and for
        /// HandleSearchCommand's limit parameter; shelf get only quotes it in its help text.
        /// </summary>
        private const int DefaultPageSize = 10;
        private const string InitialVersionPlaceholder = "Initial Version";

        /// <summary>
        /// Registers all CLI commands with the root command
        /// </summary>
        public static void RegisterCommands(
            RootCommand rootCommand, 
            IGameSearchService gameSearchService, 
            IShelfService shelfService,
            IPlatformSearchService platformSearchService,
            IPlatformManagementService platformManagementService,
            SessionState? sessionState = null,
            string appsettingsPath = "",
            CoverArtCacheManager? coverArtCacheManager = null,
            IBackupService? backupService = null,
            IStatsService? statsService = null)
        {
            // Register search command
            rootCommand.AddCommand(CreateSearchCommand(gameSearchService, platformSearchService, sessionState));
            
            // Register shelf command
            rootCommand.AddCommand(CreateShelfCommand(gameSearchService, shelfService, platformSearchService, platformManagementService, sessionState, coverArtCacheManager, statsService));
            
            // Register config commands
            if (!string.IsNullOrEmpty(appsettingsPath))
            {
                // An empty path, which is also the parameter default, leaves the config command
                // out of the tree entirely.
                rootCommand.AddCommand(CreateConfigCommand(appsettingsPath));
            }

            // Register backup commands
            if (backupService is not null)
            {
                // Export and import are registered as a pair and only when a backup service was
                // passed in; without one, neither command exists.
                rootCommand.AddCommand(CreateExportCommand(backupService));
                rootCommand.AddCommand(CreateImportCommand(backupService));
            }
        }

        /// <summary>
        /// Builds a summary row array for a game (shared across all commands)
        /// </summary>
        private static string[] BuildGameSummaryRow(Game game, int resultNumber = 0)
        {
            // A game with no first release date shows "N/A" rather than an empty cell.
            var releaseDate = game.FirstReleaseDate?.ToString("yyyy-MM-dd") ?? "N/A";
            // Only the first genre is shown; when the game has no genres this is null, so the
            // returned row can contain a null cell.
            var genre = game.Genres?.Values?.FirstOrDefault()?.Name;
            // Platform names are flattened into one cell; a game with no platform data gets an
            // empty string.
            var platforms = BuildPlatformsString(game.Platforms?.Values);

            // A positive resultNumber gives a six-cell row led by that number; zero or less gives
            // five cells. For example, resultNumber 3 yields ["3", id, name, date, genre,
            // platforms].
            return resultNumber > 0 
                ? new[] { resultNumber.ToString(), game.Id.ToString(), game.Name, releaseDate, genre, platforms }
                : new[] { game.Id.ToString(), game.Name, releaseDate, genre, platforms };
        }

        /// <summary>
        /// Builds a platforms string from a collection of platforms
        /// </summary>
        private static string BuildPlatformsString(IEnumerable<Platform>? platforms)
        {
            // A null collection gives an empty string, so callers can pass game.Platforms?.Values
            // without checking it first.
            if (platforms is null)
                return "";
            
            var platformNames = platforms.Select(p => p.Name);
            // Names are joined in collection order with " | ", e.g. two platforms give "PC |
            // Switch".
            return string.Join(" | ", platformNames);
        }

        #region Search

        /// <summary>
        /// Creates the 'search' command with subcommands for games and platforms
        /// </summary>
        public static Command CreateSearchCommand(IGameSearchService gameSearchService, IPlatformSearchService platformSearchService, SessionState? sessionState = null)
        {
            // Parent command only; it has no handler of its own, so the work happens in the games
            // and platforms subcommands added below.
            var searchCommand = new Command("search", "Search the Internet Game Database");

            var searchGamesCommand = CreateSearchGamesCommand(gameSearchService, sessionState);
            var searchPlatformsCommand = CreateSearchPlatformsCommand(platformSearchService);

            searchCommand.AddCommand(searchGamesCommand);
            searchCommand.AddCommand(searchPlatformsCommand);

            return searchCommand;
        }

        /// <summary>
        /// Creates the 'search games' subcommand
        /// </summary>
        public static Command CreateSearchGamesCommand(IGameSearchService gameSearchService, SessionState? sessionState = null)
        {
            var command = new Command("games", "Search for games");

            // No default is set, so an omitted --name reads back as null. The handler then turns
            // it into an empty string, which HandleSearchCommand rejects before any request is
            // made.
            var nameOption = new Option<string>(aliases: ["-n", "--name"], description: "Specifies the name of the game to search.");
            var outputOption = new Option<OutputFormat>(aliases: ["-o", "--output"], getDefaultValue: () => OutputFormat.Summary, description: "Specifies the output format.");
            // The help text mentions 500, but this method does not enforce that bound; only values
            // below 1 are rejected, in HandleSearchCommand.
            var limitOption = new Option<int>(aliases: ["-l", "--limit"], getDefaultValue: () => DefaultPageSize, description: "Specifies the maximum number of results to return (up to 500).");

            command.AddOption(nameOption);
            command.AddOption(outputOption);
            command.AddOption(limitOption);

            // The handler reads each option explicitly from the parse result, so option names and
            // C# variable names do not have to match.
            command.SetHandler(async (ctx) =>
            {
                var query = ctx.ParseResult.GetValueForOption(nameOption) ?? string.Empty;
                var output = ctx.ParseResult.GetValueForOption(outputOption);
                var limit = ctx.ParseResult.GetValueForOption(limitOption);

                // The lambda fits the service call to HandleSearchCommand's (query, page size,
                // offset) delegate shape. Its limit and offset are the values the pager supplies
                // for each page, not the outer option value.
                await HandleSearchCommand(
                    (searchQuery, limit, offset) => gameSearchService.SearchGamesByTitleAsync(searchQuery,limit, offset),
                    query,
                    output,
                    limit,
                    sessionState
                );
            });
            return command;
        }

        /// <summary>
        /// Creates the 'search platforms' subcommand
        /// </summary>
        public static Command CreateSearchPlatformsCommand(IPlatformSearchService platformSearchService)
        {
            var command = new Command("platforms", "Search for platforms");

            var nameOption = new Option<string>(aliases: ["-n", "--name"], description: "Specifies the name of the platform to search.");
            var idOption = new Option<long>(aliases: ["-i", "--id"], description: "Specifies the ID of the platform to search.");
            var limitOption = new Option<int>(aliases: ["-l", "--limit"], getDefaultValue: () => DefaultPageSize, description: "Specifies the maximum number of results to return (up to 500).");
            var outputOption = new Option<OutputFormat>(aliases: ["-o", "--output"], getDefaultValue: () => OutputFormat.Summary, description: "Specifies the output format.");

            command.AddOption(nameOption);
            command.AddOption(idOption);
            command.AddOption(limitOption);
            command.AddOption(outputOption);

            // CommandHandler.Create binds the lambda parameters to options by name (name, id,
            // limit, output against --name, --id, --limit, --output). Renaming a parameter here
            // silently detaches it from its option.
            command.Handler = CommandHandler.Create(async (string name, long id, int limit, OutputFormat output) =>
            {
                // An unset --id binds to 0, so only a positive ID takes this branch. When it does,
                // it takes priority over --name, and --limit is not used.
                if (id > 0)
                {
                    Console.WriteLine($"Searching for platform ID {id}...");
                    Console.WriteLine();

                    await HandleSearchPlatformByIdCommand(platformSearchService, id, output);
                    return;
                }
                
                // No SessionState is passed here, so platform results are never stored for later
                // commands.
                await HandleSearchCommand(
                    (searchQuery, limit, offset) => platformSearchService.SearchPlatformsByNameAsync(searchQuery, limit, offset),
                    name,
                    output,
                    limit
                );
            });
            return command;
        }

        #endregion

        #region Shelf

        /// <summary>
        /// Builds 'shelf' with a 'games' branch and a 'platforms' branch; the services passed in
        /// are handed to whichever subcommands need them.
        /// </summary>
        public static Command CreateShelfCommand(
            IGameSearchService gameSearchService,
            IShelfService shelfService,
            IPlatformSearchService platformSearchService,
            IPlatformManagementService platformManagementService,
            SessionState? sessionState = null,
            CoverArtCacheManager? coverArtCacheManager = null,
            IStatsService? statsService = null)
        {
            var command = new Command("shelf", "Manage your alberen and platform collection");
            
            // Create games subcommand and add CRUD operations
            var shelfGamesCommand = new Command("games", "Manage games on your shelf");
            // Only 'add' receives the SessionState, which lets it resolve --result numbers from
            // the last game search.
            shelfGamesCommand.AddCommand(CreateShelfAddCommand(gameSearchService, shelfService, sessionState, coverArtCacheManager));
            shelfGamesCommand.AddCommand(CreateShelfGetCommand(shelfService, coverArtCacheManager));
            shelfGamesCommand.AddCommand(CreateShelfRemoveCommand(shelfService));
            shelfGamesCommand.AddCommand(CreateShelfEditCommand(shelfService));
            shelfGamesCommand.AddCommand(CreateShelfArtworkCommand(shelfService, coverArtCacheManager));
            // The stats subcommand is registered only when a stats service was supplied.
            if (statsService is not null)
                shelfGamesCommand.AddCommand(StatsCommand.Create(statsService));
            
            command.AddCommand(shelfGamesCommand);

            // Create platforms subcommand and add CRUD operations
            var shelfPlatformsCommand = CreateShelfPlatformsCommand(platformSearchService, platformManagementService, shelfService, coverArtCacheManager);
            command.AddCommand(shelfPlatformsCommand);

            return command;
        }

        /// <summary>
        /// Handles the main search command logic
        /// </summary>
        public static async Task HandleSearchCommand<T>(
            Func<string, int, int, Task<T[]>> searchFunc,
            string query,
            OutputFormat output,
            int limit = DefaultPageSize,
            SessionState? sessionState = null)
        {
            // Validate search criteria before hitting the network.
            if (string.IsNullOrEmpty(query))
            {
                // Null and empty queries both stop here, before any fetch and before the
                // "Searching" header is printed.
                Console.WriteLine("Please provide a search query.");
                return;
            }

            Console.WriteLine("Searching for '{0}'...", query);
            Console.WriteLine();

            // This check runs after the header, so a --limit of 0 or less still prints "Searching
            // for ..." before the error message.
            if (limit < 1)
            {
                Console.WriteLine("--limit must be at least 1.");
                return;
            }

            // Fetch and page through results on demand. When the console is interactive,
            // the pager prompt lets the user page forward/backward (re-fetching from the
            // IGDB offset as needed); otherwise the first page is printed in full and the
            // process exits.
            var pages = new List<T[]>();
            // Zero-based index of the page on screen. The pages list holds every page fetched so
            // far, in order, so moving back reuses cached data.
            var pageIndex = 0;
            // Becomes true once a fetch returns fewer rows than the limit; from then on no further
            // page exists beyond the last cached one.
            var exhausted = false;

            while (true)
            {
                try
                {
                    // A fetch happens only when the index points one past the cache. The offset is
                    // the number of rows already cached, e.g. with limit 10 the third page is
                    // fetched at offset 20.
                    if (pageIndex == pages.Count)
                    {
                        var fetched = await searchFunc(query, limit, pages.Count * limit);
                        // An empty first page means nothing matched. An empty later page happens
                        // when the previous page was exactly full, e.g. 20 matches with limit 10:
                        // page two is full, Next fetches offset 20, gets nothing, prints "No more
                        // results." and ends.
                        if (fetched.Length == 0)
                        {
                            Console.WriteLine(pages.Count == 0 ? "No results found." : "No more results.");
                            break;
                        }
                        pages.Add(fetched);
                        // A short page is kept and shown, and it marks the end of the results.
                        if (fetched.Length < limit) exhausted = true;
                    }

                    var page = pages[pageIndex];

                    // Store game search results in session for set-game command (if sessionState provided)
                    if (sessionState != null && typeof(T) == typeof(Game))
                    {
                        // Only the page currently displayed is stored, so a --result number on a
                        // later add refers to the rows on the last page shown, not to the whole
                        // search.
                        sessionState.SetGameSearchResults(page as Game[]);
                    }

                    // The second number is the requested page size, not a total match count, which
                    // the loop never learns.
                    Console.WriteLine($"Returning {page.Length} result(s) out of {limit} max results.");
                    DisplayResults(page, output, GetConsoleWidth());

                    // Until a short page arrives there may be more rows, so Next stays available.
                    // After that, Next is offered only while a later cached page exists; e.g. with
                    // pages of 10 and 4 rows, index 1 gives false.
                    var hasMore = exhausted ? pageIndex < pages.Count - 1 : true;
                    // When input is not interactive, only the first page is printed and the loop
                    // ends, so piped output is capped at limit rows. A single page with nothing
                    // after it ends the loop too; a later last page still prompts, to page back.
                    if ((!hasMore && pageIndex == 0) || !Pager.Input.IsInteractive) break;

                    Console.WriteLine();
                    // The total page count is passed only once exhaustion is known; otherwise it
                    // is null. The first flag allows Previous only past page one, and the last
                    // offers Next while another page may exist.
                    var action = Pager.Prompt(pageIndex + 1, exhausted ? pages.Count : (int?)null, pageIndex > 0, hasMore);
                    if (action == PagerAction.Quit) break;
                    // Any action other than Quit or Next steps back one page; the previous page is
                    // already cached, so stepping back needs no fetch.
                    pageIndex += action == PagerAction.Next ? 1 : -1;
                    Console.WriteLine();
                }
                catch (Exception ex)
                {
                    // Failures from the fetch, the session update or rendering are logged and
                    // summarised in one line, and the loop ends. Pages already printed stay on
                    // screen.
                    CliErrorHandler.LogOnly(ex);
                    Console.WriteLine($"An error occurred: {ex.Message}");
                    break;
                }
            }
        }

        /// <summary>
        /// Gets the console window width, falling back to 80 when it can't be determined
        /// (e.g. when output is redirected or the window dimensions are unavailable).
        /// </summary>
        public static int GetConsoleWidth()
        {
            try
            {
                // Console.WindowWidth can throw when no console window is attached, and can report
                // 0. Both cases fall back to 80 columns.
                var width = Console.WindowWidth;
                return width > 0 ? width : 80;
            }
            catch
            {
                return 80;
            }
        }

        /// <summary>
        /// Displays search results based on the result type
        /// </summary>
        private static void DisplayResults<T>(T[] results, OutputFormat output, int consoleWidth)
        {
            // Results are routed by the static element type; an array of any type other than Game
            // or Platform prints nothing.
            if (typeof(T) == typeof(Game))
            {
                DisplayGames(results as Game[], output, consoleWidth, true);
            }
            else if (typeof(T) == typeof(Platform))
            {
                DisplayPlatforms(results as Platform[], output, consoleWidth);
            }
        }

        /// <summary>
        /// Builds 'shelf games add'. The handler chooses between a manual entry and adding a game
        /// found through a search or IGDB ID, depending on --custom.
        /// </summary>
        private static Command CreateShelfAddCommand(IGameSearchService gameSearchService, IShelfService shelfService, SessionState? sessionState = null, CoverArtCacheManager? coverArtCacheManager = null)
        {
            var addCommand = new Command("add", "Add a game to your shelf");

            var idOption = new Option<long>(aliases: ["-i", "--id"], description: "Specifies the ID of the game to add.");
            // A default of 0 means no result number was given; a positive value is a 1-based
            // position on the last stored search page.
            var resultOption = new Option<int>(aliases: ["-r", "--result"], getDefaultValue: () => 0, description: "Specifies the result number from the most recent search (1-based index).");
            var platformOption = new Option<string>(aliases: ["-p", "--platform"], description: "Specifies the platform name you own the game on (required if the game has multiple platforms, auto-selected if only one).");
            var mediaTypeOption = new Option<string>(aliases: ["-m", "--media-type"], description: "Specifies the media type: physical or digital (default: unknown).");
            var mediaFormatOption = new Option<string>(aliases: ["-f", "--media-format"], description: "Specifies the physical media format: Cartridge, GameCard, CD, GdRom, DVD, GameCubeDisc, BluRay, UMD, SDCard, FloppyDisk, CassetteTape, Other (only meaningful when --media-type is physical).");
            var completenessOption = new Option<string>(name: "--completeness", description: "Specifies how much of the original physical contents you own: FactorySealed, CompleteInBox, GameOnly, GameAndBox, GameAndBooklet, Other (only meaningful when --media-type is physical).");
            var conditionOption = new Option<string>(name: "--condition", description: "Specifies the physical condition of this copy: Mint, Good, Fair, Poor (only meaningful when --media-type is physical).");
            var editionOption = new Option<string>(aliases: ["-e", "--edition"], description: "Specifies the edition of this copy (e.g. Collector's, GOTY, Deluxe, Steelbook). Defaults to 'Standard'.");

            var customOption = new Option<bool>(name: "--custom", description: "Manually add a game with no IGDB backing (Issue #96). Requires --name and --platform; --id/--result are not used.");
            var nameOption = new Option<string>(name: "--name", description: "The game's title. Required with --custom.");
            // ZeroOrMore arity lets --set be repeated, each value in Field=Value form. The valid
            // field names are read from ShelfGameFieldOverrides.FieldNames when the command is
            // built, so the help text follows that list.
            var setOption = new Option<string[]>(
                name: "--set",
                description: "Set an optional field as Field=Value (repeatable, only with --custom). Valid fields: " + string.Join(", ", AlbeRenServices.FieldEditing.ShelfGameFieldOverrides.FieldNames) + ".")
                { Arity = ArgumentArity.ZeroOrMore };
            var forceOption = new Option<bool>(name: "--force", description: "With --custom, proceed even if a game with the same name/platform/media type/edition already exists (custom or IGDB-sourced).");

            addCommand.AddOption(idOption);
            addCommand.AddOption(resultOption);
            addCommand.AddOption(platformOption);
            addCommand.AddOption(mediaTypeOption);
            addCommand.AddOption(mediaFormatOption);
            addCommand.AddOption(completenessOption);
            addCommand.AddOption(conditionOption);
            addCommand.AddOption(editionOption);
            addCommand.AddOption(customOption);
            addCommand.AddOption(nameOption);
            addCommand.AddOption(setOption);
            addCommand.AddOption(forceOption);

            addCommand.SetHandler(async (InvocationContext ctx) =>
            {
                var id = ctx.ParseResult.GetValueForOption(idOption);
                var result = ctx.ParseResult.GetValueForOption(resultOption);
                var platform = ctx.ParseResult.GetValueForOption(platformOption);
                var mediaType = ctx.ParseResult.GetValueForOption(mediaTypeOption);
                var mediaFormat = ctx.ParseResult.GetValueForOption(mediaFormatOption);
                var edition = ctx.ParseResult.GetValueForOption(editionOption);
                var custom = ctx.ParseResult.GetValueForOption(customOption);
                var name = ctx.ParseResult.GetValueForOption(nameOption);
                // An omitted --set is turned into an empty array, so the custom path never
                // receives null overrides.
                var setOverrides = ctx.ParseResult.GetValueForOption(setOption) ?? Array.Empty<string>();
                var forceCreate = ctx.ParseResult.GetValueForOption(forceOption);
                var completeness = ctx.ParseResult.GetValueForOption(completenessOption);
                var condition = ctx.ParseResult.GetValueForOption(conditionOption);

                // With --custom, --id and --result are ignored and the entry is built from --name,
                // --platform, the media options and the --set overrides. --force is passed only on
                // this path.
                if (custom)
                {
                    await AddCustomGameAsync(name, platform, mediaType, mediaFormat, completeness, condition, setOverrides, edition, shelfService, forceCreate);
                }
                else
                {
                    // This path receives the result number, the IGDB ID, the stored search session
                    // and the cover art cache, and resolves the game from them.
                    await AddResultGameToShelf(platform, result, sessionState!, id, gameSearchService, mediaType, mediaFormat, completeness, condition, edition, shelfService, coverArtCacheManager);
                }
            });
            return addCommand;
        }

        /// <summary>
        /// Creates the shelf get command with all filtering options
        /// </summary>
        private static Command CreateShelfGetCommand(IShelfService shelfService, CoverArtCacheManager? coverArtCacheManager = null)
        {
            // Builds 'shelf games get', which passes every filter, sort and page option straight
            // to HandleShelfGetCommand in one call.
            var getCommand = new Command("get", "Get games from your shelf");
            
            // Basic filters
            var nameOption = new Option<string>(aliases: ["-n", "--name"], description: "Specifies the name of the game to return.");
            var idOption = new Option<long>(aliases: ["-i", "--id"], description: "Specifies the shelf ID of the game to return (from 'shelf games get' output).");
            var outputOption = new Option<OutputFormat>(aliases: ["-o", "--output"], getDefaultValue: () => OutputFormat.Summary, description: "Specifies the output format.");
            
            // Advanced filters
            var genreOption = new Option<string>(aliases: ["-g", "--genre"], description: "Filter by genre (substring match).");
            var platformOption = new Option<string>(aliases: ["-p", "--platform"], description: "Filter by platform name (substring match).");
            // Range and enum filters use nullable types, so an omitted option reads as null and
            // can be told apart from an explicit 0 or first enum value.
            var yearFromOption = new Option<int?>(name: "--year-from", description: "Filter by minimum release year (inclusive).");
            var yearToOption = new Option<int?>(name: "--year-to", description: "Filter by maximum release year (inclusive).");
            var ownershipOption = new Option<OwnershipStatus?>(aliases: ["-w", "--ownership"], description: "Filter by ownership status (Owned, Wishlist, Subscription).");
            var loanStatusOption = new Option<LoanStatus?>(name: "--loan-status", description: "Filter by loan status (None, LoanedOut, Borrowed).");
            var playStatusOption = new Option<PlayStatus?>(name: "--play-status", description: "Filter by play status (NotStarted, InProgress, Completed, Abandoned).");
            var minRatingOption = new Option<int?>(name: "--min-rating", description: "Filter by minimum user rating (1-10).");
            var maxRatingOption = new Option<int?>(name: "--max-rating", description: "Filter by maximum user rating (1-10).");
            var notesOption = new Option<string>(aliases: ["-N", "--notes"], description: "Filter by personal notes (substring match).");
            var mediaTypeOption = new Option<MediaType?>(aliases: ["-m", "--media-type"], description: "Filter by media type (Physical, Digital).");
            var mediaFormatOption = new Option<MediaFormat?>(aliases: ["-f", "--media-format"], description: "Filter by physical media format (Cartridge, GameCard, CD, GdRom, DVD, GameCubeDisc, BluRay, UMD, SDCard, FloppyDisk, CassetteTape, Other).");
            var completenessOption = new Option<GameCompleteness?>(name: "--completeness", description: "Filter by physical completeness (FactorySealed, CompleteInBox, GameOnly, GameAndBox, GameAndBooklet, Other).");
            var conditionOption = new Option<GameCondition?>(name: "--condition", description: "Filter by physical condition (Mint, Good, Fair, Poor).");
            var minPriceOption = new Option<decimal?>(name: "--min-price", description: "Filter by minimum purchase price (inclusive).");
            var maxPriceOption = new Option<decimal?>(name: "--max-price", description: "Filter by maximum purchase price (inclusive).");
            // Acquisition dates are kept as raw strings here; this method does not parse or
            // validate them.
            var dateAcquiredFromOption = new Option<string>(name: "--date-acquired-from", description: "Filter by minimum date acquired, inclusive (e.g. 2020-11-12).");
            var dateAcquiredToOption = new Option<string>(name: "--date-acquired-to", description: "Filter by maximum date acquired, inclusive (e.g. 2020-11-12).");
            var editionOption = new Option<string>(aliases: ["-e", "--edition"], description: "Filter by edition (substring match, e.g. \"Collector's\").");

            // Sorting options
            var sortByOption = new Option<string>(aliases: ["-s", "--sort-by"], getDefaultValue: () => "name", description: "Sort field: name, release-date, date-added, rating, genre, platform, loan-status, play-status, media-type, media-format, completeness, condition, ownership, date-acquired, price, edition (default: name).");
            var sortDirOption = new Option<string>(name: "--sort-dir", getDefaultValue: () => "asc", description: "Sort direction: asc, desc (default: asc).");

            // Result options
            var limitOption = new Option<int?>(aliases: ["-l", "--limit"], description: $"Number of games per page (default: {DefaultPageSize}). Output is shown a page at a time in a terminal; when piped, --limit caps the output.");

            getCommand.AddOption(nameOption);
            getCommand.AddOption(idOption);
            getCommand.AddOption(outputOption);
            getCommand.AddOption(genreOption);
            getCommand.AddOption(platformOption);
            getCommand.AddOption(yearFromOption);
            getCommand.AddOption(yearToOption);
            getCommand.AddOption(ownershipOption);
            getCommand.AddOption(loanStatusOption);
            getCommand.AddOption(playStatusOption);
            getCommand.AddOption(minRatingOption);
            getCommand.AddOption(maxRatingOption);
            getCommand.AddOption(notesOption);
            getCommand.AddOption(mediaTypeOption);
            getCommand.AddOption(mediaFormatOption);
            getCommand.AddOption(completenessOption);
            getCommand.AddOption(conditionOption);
            getCommand.AddOption(minPriceOption);
            getCommand.AddOption(maxPriceOption);
            getCommand.AddOption(dateAcquiredFromOption);
            getCommand.AddOption(dateAcquiredToOption);
            getCommand.AddOption(editionOption);
            getCommand.AddOption(sortByOption);
            getCommand.AddOption(sortDirOption);
            getCommand.AddOption(limitOption);

            getCommand.SetHandler(async (InvocationContext ctx) =>
            {
                var name = ctx.ParseResult.GetValueForOption(nameOption);
                var id = ctx.ParseResult.GetValueForOption(idOption);
                var output = ctx.ParseResult.GetValueForOption(outputOption);
                var genre = ctx.ParseResult.GetValueForOption(genreOption);
                var platform = ctx.ParseResult.GetValueForOption(platformOption);
                var yearFrom = ctx.ParseResult.GetValueForOption(yearFromOption);
                var yearTo = ctx.ParseResult.GetValueForOption(yearToOption);
                var ownership = ctx.ParseResult.GetValueForOption(ownershipOption);
                var loanStatus = ctx.ParseResult.GetValueForOption(loanStatusOption);
                var playStatus = ctx.ParseResult.GetValueForOption(playStatusOption);
                var minRating = ctx.ParseResult.GetValueForOption(minRatingOption);
                var maxRating = ctx.ParseResult.GetValueForOption(maxRatingOption);
                var notes = ctx.ParseResult.GetValueForOption(notesOption);
                var mediaType = ctx.ParseResult.GetValueForOption(mediaTypeOption);
                var mediaFormat = ctx.ParseResult.GetValueForOption(mediaFormatOption);
                var completeness = ctx.ParseResult.GetValueForOption(completenessOption);
                var condition = ctx.ParseResult.GetValueForOption(conditionOption);
                var minPrice = ctx.ParseResult.GetValueForOption(minPriceOption);
                var maxPrice = ctx.ParseResult.GetValueForOption(maxPriceOption);
                var dateAcquiredFrom = ctx.ParseResult.GetValueForOption(dateAcquiredFromOption);
                var dateAcquiredTo = ctx.ParseResult.GetValueForOption(dateAcquiredToOption);
                var edition = ctx.ParseResult.GetValueForOption(editionOption);
                var sortBy = ctx.ParseResult.GetValueForOption(sortByOption);
                var sortDir = ctx.ParseResult.GetValueForOption(sortDirOption);
                var limit = ctx.ParseResult.GetValueForOption(limitOption);

                // Arguments are positional, and their order follows HandleShelfGetCommand's
                // signature, not the order the options were declared in (the cover art cache and
                // id sit mid-list, completeness and condition near the end). A new filter has to
                // be slotted to match that signature.
                await HandleShelfGetCommand(
                    shelfService, 
                    name, 
                    output, 
                    genre, 
                    platform, 
                    yearFrom, 
                    yearTo, 
                    ownership, 
                    loanStatus,
                    playStatus,
                    minRating,
                    maxRating,
                    notes,
                    mediaType,
                    mediaFormat,
                    sortBy,
                    sortDir,
                    coverArtCacheManager,
                    id,
                    minPrice,
                    maxPrice,
                    dateAcquiredFrom,
                    dateAcquiredTo,
                    edition,
                    completeness,
                    condition,
                    limit);
            });
            return getCommand;
        }

        /// <summary>
        /// Builds 'shelf games remove', which takes only a shelf ID.
        /// </summary>
        private static Command CreateShelfRemoveCommand(IShelfService shelfService)
        {
            var removeCommand = new Command("remove", "Removes a game from your shelf");

            // The ID is the shelf entry ID shown by the get command, not an IGDB game ID.
            var idOption = new Option<long>(aliases: ["-i", "--id"], description: "Specifies the shelf ID of the game to remove (from 'shelf get' output).");
            removeCommand.AddOption(idOption);

            // The lambda parameter name 'id' binds it to --id by name; when the option is omitted
            // the handler receives 0.
            removeCommand.Handler = CommandHandler.Create(async (long id) => await HandleShelfRemoveCommand(shelfService, id));
            return removeCommand;
        }

        #endregion
    }
}
