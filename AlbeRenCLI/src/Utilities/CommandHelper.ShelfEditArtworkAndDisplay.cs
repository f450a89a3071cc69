/*
 * Builds the shelf "edit" and "artwork" subcommands with System.CommandLine, and prints arrays of
 * games or shelf games either as a summary table or as labeled detail blocks. The edit handler
 * reads all 22 options from the parse result, groups the trivia and cast values into a
 * TriviaCastEdit, and passes everything to ApplyShelfEditsAsync. Each of the four artwork
 * subcommands requires --id and hands off to a matching handler method, sharing the IShelfService
 * and, for set and recache, the CoverArtCacheManager. The display methods branch on OutputFormat,
 * and any other value prints a usage message instead.
 */
using System.CommandLine;
using AlbeRen.AlbeRenServices;
using AlbeRen.AlbeRenServices.FieldEditing;
using AlbeRen.AlbeRenServices.Models;
using IGDB;
using IGDB.Models;

namespace AlbeRen.AlbeRenCLI.Utilities;

public static partial class CommandHelper
{
    /// <summary>
    /// Every option except --id has a nullable or array type, so an omitted flag reaches the
    /// handler as null (or an empty or false value) and can be told apart from a supplied value.
    /// </summary>
    private static Command CreateShelfEditCommand(IShelfService shelfService)
    {
        var editCommand = new Command("edit", "Edit a shelf game's details");

        // Because --id is required, parsing fails and the handler never runs when it is missing.
        var idOption = new Option<long>(
            aliases: new[] { "--id", "-i" },
            description: "Shelf ID of the game to edit (from 'shelf games get' output)")
        { IsRequired = true };

        var ratingOption = new Option<int?>(
            aliases: new[] { "--rating" },
            description: "Your personal rating (1-10)");

        var playStatusOption = new Option<PlayStatus?>(
            aliases: new[] { "--play-status" },
            description: "Play status: NotStarted, InProgress, Completed, Abandoned");

        var notesOption = new Option<string?>(
            aliases: new[] { "--notes", "-n" },
            description: "Personal notes");

        var mediaTypeOption = new Option<MediaType?>(
            aliases: new[] { "--media-type", "-m" },
            description: "Media type: Physical, Digital, Unknown");

        // Accepts CLI-friendly enum member names: Cartridge, GameCard, CD, GdRom,
        // DVD, GameCubeDisc, BluRay, UMD, SDCard, FloppyDisk, CassetteTape, Other.
        var mediaFormatOption = new Option<MediaFormat?>(
            aliases: new[] { "--media-format", "-f" },
            description: "Physical media format: Cartridge, GameCard, CD, GdRom, DVD, GameCubeDisc, BluRay, UMD, SDCard, FloppyDisk, CassetteTape, Other");

        var completenessOption = new Option<GameCompleteness?>(
            aliases: new[] { "--completeness" },
            description: "Physical completeness: FactorySealed, CompleteInBox, GameOnly, GameAndBox, GameAndBooklet, Other");

        var conditionOption = new Option<GameCondition?>(
            aliases: new[] { "--condition" },
            description: "Physical condition: Mint, Good, Fair, Poor");

        var loanStatusOption = new Option<LoanStatus?>(
            aliases: new[] { "--loan-status" },
            description: "Loan status: None, LoanedOut, Borrowed");

        var ownedPlatformIdOption = new Option<long?>(
            aliases: new[] { "--owned-platform-id" },
            description: "IGDB platform ID this copy is owned on (must be one of the game's own Available On platforms)");

        // Collection-fact options, stored on the shelf copy.
        var ownershipOption = new Option<OwnershipStatus?>(
            aliases: new[] { "--ownership", "-w" },
            description: "Ownership status: Owned, Wishlist, Subscription");

        // The date stays a raw string here; nothing in this method parses or checks its format
        // before it goes to ApplyShelfEditsAsync.
        var dateAcquiredOption = new Option<string?>(
            aliases: new[] { "--date-acquired", "-d" },
            description: "Date this copy was acquired (e.g. 2020-11-12)");

        var priceOption = new Option<decimal?>(
            aliases: new[] { "--price", "-p" },
            description: "Amount paid for this copy");

        var editionOption = new Option<string?>(
            aliases: new[] { "--edition", "-e" },
            description: "Edition of this copy (e.g. Collector's, GOTY, Deluxe, Steelbook)");

        // Repeatable metadata-override flags.  Field names must match the
        // AlbeRenServices.FieldEditing.ShelfGameFieldOverrides registry.
        var setOption = new Option<string[]>(
            aliases: new[] { "--set" },
            description: "Set an IGDB-sourced field override as Field=Value (repeatable). Valid fields: " + string.Join(", ", ShelfGameFieldOverrides.FieldNames) + ".")
        { Arity = ArgumentArity.ZeroOrMore };

        // ZeroOrMore arity makes the flag repeatable, and each occurrence adds one element; for
        // example "--reset A --reset B" yields ["A", "B"].
        var resetOption = new Option<string[]>(
            aliases: new[] { "--reset" },
            description: "Revert an IGDB-sourced field back to its IGDB value (repeatable). Same field names as --set.")
        { Arity = ArgumentArity.ZeroOrMore };

        // New trivia texts are collected in the order they appear on the command line.
        var addTriviaOption = new Option<string[]>(
            aliases: new[] { "--add-trivia" },
            description: "Add a trivia / fun fact (repeatable). Local-only; appended after existing trivia.")
        { Arity = ArgumentArity.ZeroOrMore };

        // These numbers are the 1-based positions that DisplayShelfGameDetails prints beside each
        // trivia line (i + 1), so "--remove-trivia 1" refers to the first listed item.
        var removeTriviaOption = new Option<int[]>(
            aliases: new[] { "--remove-trivia" },
            description: "Remove a trivia item by its number as shown in 'shelf games get' (repeatable).")
        { Arity = ArgumentArity.ZeroOrMore };

        // A bare flag parses as true, and an absent flag parses as false.
        var clearTriviaOption = new Option<bool>(
            aliases: new[] { "--clear-trivia" },
            description: "Remove all trivia from this game");

        // Each value is passed through unsplit; the "Actor=Character" form is interpreted
        // downstream of TriviaCastEdit.
        var addCastOption = new Option<string[]>(
            aliases: new[] { "--add-cast" },
            description: "Add a voice actor as \"Actor=Character\" or just \"Actor\" (repeatable). Local-only.")
        { Arity = ArgumentArity.ZeroOrMore };

        // These match the 1-based cast numbers printed by DisplayShelfGameDetails, in the same
        // ordering that GameTriviaCastEditing.OrderedCast produces.
        var removeCastOption = new Option<int[]>(
            aliases: new[] { "--remove-cast" },
            description: "Remove a cast entry by its number as shown in 'shelf games get' (repeatable).")
        { Arity = ArgumentArity.ZeroOrMore };

        var clearCastOption = new Option<bool>(
            aliases: new[] { "--clear-cast" },
            description: "Remove all cast entries from this game");

        // An option that is declared but not added here would be rejected as an unrecognized token
        // when typed on the command line.
        editCommand.AddOption(idOption);
        editCommand.AddOption(ratingOption);
        editCommand.AddOption(playStatusOption);
        editCommand.AddOption(notesOption);
        editCommand.AddOption(mediaTypeOption);
        editCommand.AddOption(mediaFormatOption);
        editCommand.AddOption(completenessOption);
        editCommand.AddOption(conditionOption);
        editCommand.AddOption(loanStatusOption);
        editCommand.AddOption(ownedPlatformIdOption);
        editCommand.AddOption(ownershipOption);
        editCommand.AddOption(dateAcquiredOption);
        editCommand.AddOption(priceOption);
        editCommand.AddOption(editionOption);
        editCommand.AddOption(setOption);
        editCommand.AddOption(resetOption);
        editCommand.AddOption(addTriviaOption);
        editCommand.AddOption(removeTriviaOption);
        editCommand.AddOption(clearTriviaOption);
        editCommand.AddOption(addCastOption);
        editCommand.AddOption(removeCastOption);
        editCommand.AddOption(clearCastOption);

        // The context overload reads all 22 options by hand, because there are far more of them
        // than the typed SetHandler overloads bind.
        editCommand.SetHandler(async (context) =>
        {
            var id = context.ParseResult.GetValueForOption(idOption);
            var rating = context.ParseResult.GetValueForOption(ratingOption);
            var playStatus = context.ParseResult.GetValueForOption(playStatusOption);
            var notes = context.ParseResult.GetValueForOption(notesOption);
            var mediaType = context.ParseResult.GetValueForOption(mediaTypeOption);
            var mediaFormat = context.ParseResult.GetValueForOption(mediaFormatOption);
            var completeness = context.ParseResult.GetValueForOption(completenessOption);
            var condition = context.ParseResult.GetValueForOption(conditionOption);
            var loanStatus = context.ParseResult.GetValueForOption(loanStatusOption);
            var ownedPlatformId = context.ParseResult.GetValueForOption(ownedPlatformIdOption);
            // The null-coalescing keeps setValues non-null, so downstream code can iterate it
            // without null checks when --set is never given.
            var setValues = context.ParseResult.GetValueForOption(setOption) ?? Array.Empty<string>();
            var resetValues = context.ParseResult.GetValueForOption(resetOption) ?? Array.Empty<string>();
            var ownership = context.ParseResult.GetValueForOption(ownershipOption);
            var dateAcquired = context.ParseResult.GetValueForOption(dateAcquiredOption);
            var price = context.ParseResult.GetValueForOption(priceOption);
            var edition = context.ParseResult.GetValueForOption(editionOption);
            // The constructor order is the trivia adds, removals and clear flag, then the cast
            // adds, removals and clear flag; swapping two same-typed arguments would still
            // compile.
            var triviaCast = new TriviaCastEdit(
                context.ParseResult.GetValueForOption(addTriviaOption) ?? Array.Empty<string>(),
                context.ParseResult.GetValueForOption(removeTriviaOption) ?? Array.Empty<int>(),
                context.ParseResult.GetValueForOption(clearTriviaOption),
                context.ParseResult.GetValueForOption(addCastOption) ?? Array.Empty<string>(),
                context.ParseResult.GetValueForOption(removeCastOption) ?? Array.Empty<int>(),
                context.ParseResult.GetValueForOption(clearCastOption));
            // Arguments are passed positionally in the handler's parameter order, which differs
            // from the option declaration order.
            await ApplyShelfEditsAsync(shelfService, id, rating, setValues, resetValues, triviaCast, playStatus, notes, mediaType, mediaFormat, completeness, condition, loanStatus, ownedPlatformId, ownership, dateAcquired, price, edition);
        });

        return editCommand;
    }

    /// <summary>
    /// Remove and show need only the shelf service, while set and recache also receive the
    /// cover-art cache manager.
    /// </summary>
    private static Command CreateShelfArtworkCommand(IShelfService shelfService, CoverArtCacheManager? coverArtCacheManager = null)
    {
        var artworkCommand = new Command("artwork", "Manage custom artwork for shelf games");

        artworkCommand.AddCommand(CreateShelfArtworkSetCommand(shelfService, coverArtCacheManager));
        artworkCommand.AddCommand(CreateShelfArtworkRemoveCommand(shelfService));
        artworkCommand.AddCommand(CreateShelfArtworkShowCommand(shelfService));
        artworkCommand.AddCommand(CreateShelfArtworkRecacheCommand(shelfService, coverArtCacheManager));

        return artworkCommand;
    }

    /// <summary>
    /// Both --id and --path are required, so the handler always gets a shelf ID and a path string.
    /// </summary>
    private static Command CreateShelfArtworkSetCommand(IShelfService shelfService, CoverArtCacheManager coverArtCacheManager)
    {
        var setCommand = new Command("set", "Set custom artwork for a shelf game");

        var idOption = new Option<long>(
            aliases: new[] { "--id", "-i" },
            description: "Shelf ID of the game (from 'shelf get' output)")
        { IsRequired = true };

        var pathOption = new Option<string>(
            aliases: new[] { "--path", "-p" },
            description: "Path to the image file")
        { IsRequired = true };

        setCommand.AddOption(idOption);
        setCommand.AddOption(pathOption);

        // The typed overload binds idOption and pathOption, in that order, to the lambda's (id,
        // path) parameters.
        setCommand.SetHandler(async (long id, string path) =>
        {
            await HandleShelfArtworkSetCommand(shelfService, id, path, coverArtCacheManager);
        }, idOption, pathOption);

        return setCommand;
    }

    /// <summary>
    /// A single required --id; the remove handler does the rest.
    /// </summary>
    private static Command CreateShelfArtworkRemoveCommand(IShelfService shelfService)
    {
        var removeCommand = new Command("remove", "Remove custom artwork from a shelf game");

        var idOption = new Option<long>(
            aliases: new[] { "--id", "-i" },
            description: "Shelf ID of the game (from 'shelf get' output)")
        { IsRequired = true };

        removeCommand.AddOption(idOption);

        removeCommand.SetHandler(async (long id) =>
        {
            await HandleShelfArtworkRemoveCommand(shelfService, id);
        }, idOption);

        return removeCommand;
    }

    /// <summary>
    /// Shows the artwork settings for one shelf ID through HandleShelfArtworkShowCommand.
    /// </summary>
    private static Command CreateShelfArtworkShowCommand(IShelfService shelfService)
    {
        var showCommand = new Command("show", "Show current artwork configuration for a shelf game");

        var idOption = new Option<long>(
            aliases: new[] { "--id", "-i" },
            description: "Shelf ID of the game (from 'shelf get' output)")
        { IsRequired = true };

        showCommand.AddOption(idOption);

        showCommand.SetHandler(async (long id) =>
        {
            await HandleShelfArtworkShowCommand(shelfService, id);
        }, idOption);

        return showCommand;
    }

    /// <summary>
    /// Recache takes the cache manager because it re-downloads the IGDB cover rather than changing
    /// the shelf record's custom artwork.
    /// </summary>
    private static Command CreateShelfArtworkRecacheCommand(IShelfService shelfService, CoverArtCacheManager coverArtCacheManager)
    {
        var recacheCommand = new Command("recache", "Force a fresh download of a shelf game's IGDB cover art");

        var idOption = new Option<long>(
            aliases: new[] { "--id", "-i" },
            description: "Shelf ID of the game (from 'shelf get' output)")
        { IsRequired = true };

        recacheCommand.AddOption(idOption);

        recacheCommand.SetHandler(async (long id) =>
        {
            await HandleShelfArtworkRecacheCommand(shelfService, coverArtCacheManager, id);
        }, idOption);

        return recacheCommand;
    }

    /// <summary>
    /// In Details mode each game is printed as a block, optionally headed "[Result n]"; in Summary
    /// mode the games are rendered as one table through TableRenderer.
    /// </summary>
    public static void DisplayGames(Game[] games, OutputFormat output, int consoleWidth = 80, bool showResultNumbers = false)
    {
        if (output == OutputFormat.Details)
        {
            for (int i = 0; i < games.Length; i++)
            {
                if (showResultNumbers)
                {
                    // Numbering is 1-based, so the first game prints "[Result 1]".
                    Console.WriteLine($"[Result {i + 1}]");
                }
                DisplayGameDetails(games[i]);
                // A blank line goes only between blocks; three games produce two blank lines and
                // none after the last.
                if (i < games.Length - 1)
                    Console.WriteLine();
            }
        }
        else if (output == OutputFormat.Summary)
        {
            // The order of these columns must match the cell order that BuildGameSummaryRow
            // returns for the same showResultNumbers value.
            var columns = new List<TableRenderer.Column>();
            if (showResultNumbers)
            {
                // The "#" column is added only when numbering is on, which keeps the header count
                // equal to the row width.
                columns.Add(new TableRenderer.Column("#", RightAlign: true, Priority: 9));
            }
            columns.Add(new TableRenderer.Column("Game ID", RightAlign: true, Priority: 9));
            columns.Add(new TableRenderer.Column("Game Title", RightAlign: false, Priority: 8));
            columns.Add(new TableRenderer.Column("Released On", RightAlign: false, Priority: 6));
            columns.Add(new TableRenderer.Column("Genre", RightAlign: false, Priority: 3));
            columns.Add(new TableRenderer.Column("Platform(s)", RightAlign: false, Priority: 5));
            // Select is lazy, so rows are built while TableRenderer.Write enumerates them, not
            // here.
            IEnumerable<string[]> summaryRows = games.Select((g, i) =>
            {
                // The zero-based Select index becomes 1-based, and 0 is passed when numbering is
                // off and no "#" column exists.
                return BuildGameSummaryRow(g, showResultNumbers ? i + 1 : 0);
            });
            TableRenderer.Write(columns, summaryRows, consoleWidth);
        }
        else
        {
            // Any OutputFormat value other than Details or Summary falls through to this message.
            Console.WriteLine("Invalid output format.  Supported values are:  'summary' or 'details'.");
        }
    }

    /// <summary>
    /// Mirrors DisplayGames for shelf copies, without result numbering, and passes the optional
    /// cache manager down to the details view.
    /// </summary>
    public static void DisplayShelfGames(ShelfGame[] games, OutputFormat output, int consoleWidth = 80, CoverArtCacheManager? coverArtCacheManager = null)
    {
        if (output == OutputFormat.Details)
        {
            foreach (var game in games)
            {
                DisplayShelfGameDetails(game, coverArtCacheManager);
                // Comparing against Last() leaves out the separator after the final block.
                if (game != games.Last())
                    Console.WriteLine();
            }
        }
        else if (output == OutputFormat.Summary)
        {
            // The eight columns correspond one-to-one, in order, to the eight cells that
            // BuildShelfGameSummaryRow returns.
            var columns = new List<TableRenderer.Column>
            {
                new TableRenderer.Column("Shelf ID", RightAlign: true, Priority: 9),
                new TableRenderer.Column("Game Title", RightAlign: false, Priority: 8),
                new TableRenderer.Column("Released On", RightAlign: false, Priority: 6),
                new TableRenderer.Column("Genre", RightAlign: false, Priority: 3),
                // Shelf summary shows the one platform this copy is owned on.
                new TableRenderer.Column("Owned On", RightAlign: false, Priority: 5),
                new TableRenderer.Column("Media Type", RightAlign: false, Priority: 2),
                new TableRenderer.Column("Media Format", RightAlign: false, Priority: 1),
                new TableRenderer.Column("Edition", RightAlign: false, Priority: 4)
            };
            // Each ShelfGame is mapped through the method group to one row.
            var summaryRows = games.Select(BuildShelfGameSummaryRow);
            TableRenderer.Write(columns, summaryRows, consoleWidth);
        }
        else
        {
            Console.WriteLine("Invalid output format.  Supported values are:  'summary' or 'details'.");
        }
    }

    /// <summary>
    /// Builds one summary table row for a shelf game.
    /// </summary>
    private static string[] BuildShelfGameSummaryRow(ShelfGame game)
    {
        // Dates print as yyyy-MM-dd, and a missing effective date shows "N/A".
        var releaseDate = game.EffectiveFirstReleaseDate.HasValue
            ? game.EffectiveFirstReleaseDate.Value.ToString("yyyy-MM-dd")
            : "N/A";

        // A format is shown only for a physical copy with a known format; a Digital copy prints
        // "N/A" whatever MediaFormat holds.
        var mediaFormat = game.MediaType == MediaType.Physical && game.MediaFormat != MediaFormat.Unknown
            ? game.MediaFormat.ToString()
            : "N/A";

        // Missing values become "" for the name, "N/A" for the genre and "Unknown" for the owned
        // platform, while Edition is passed through as stored.
        return new[] { game.Id.ToString(), game.EffectiveName ?? "", releaseDate, game.Genre ?? "N/A", game.OwnedPlatformName ?? "Unknown", game.MediaType.ToString(), mediaFormat, game.Edition };
    }

    /// <summary>
    /// Each line pads its label to 20 characters with left alignment, so every " : " separator
    /// lines up in the same column.
    /// </summary>
    private static void DisplayShelfGameDetails(ShelfGame game, CoverArtCacheManager? coverArtCacheManager = null)
    {
        var releaseDate = game.EffectiveFirstReleaseDate.HasValue
            ? game.EffectiveFirstReleaseDate.Value.ToString("yyyy-MM-dd")
            : "N/A";
        // The cache manager's resolved path is used first; if there is no manager or it returns
        // null, the IGDB CoverBig URL is built from CoverImageId, with "https:" prefixed to the
        // helper's result, and with no cover id the value is "N/A".
        var artworkUrl = coverArtCacheManager?.ResolveDisplayCoverPath(
                game.CustomArtworkPath, game.UseCustomArtwork, game.CoverImageId)
            ?? (!string.IsNullOrEmpty(game.CoverImageId)
                ? "https:" + ImageHelper.GetImageUrl(game.CoverImageId, ImageSize.CoverBig)
                : "N/A");
        // The platforms list comes from the stored JSON, so it shows every platform the game is
        // available on, not only the one this copy is owned on.
        var availableOn = ShelfGameMapper.DeserializePlatformsDisplay(game.PlatformsJson);
        // Effective display values, including any --set/--reset overrides.
        var genres = ShelfGameFieldOverrides.GetEffectiveGenresDisplay(game);
        // The developer, like the other effective values below, takes ShelfGameFieldOverrides
        // overrides into account, and empty results are printed as "N/A".
        var developer = ShelfGameFieldOverrides.GetEffectiveDeveloperDisplay(game);
        var publisher = ShelfGameFieldOverrides.GetEffectivePublisherDisplay(game);
        var themes = ShelfGameFieldOverrides.GetEffectiveThemesDisplay(game);
        var gameModes = ShelfGameFieldOverrides.GetEffectiveGameModesDisplay(game);
        var playerPerspectives = ShelfGameFieldOverrides.GetEffectivePlayerPerspectivesDisplay(game);
        var videos = ShelfGameMapper.DeserializeVideos(game.VideosJson);
        // Only the count of screenshots is printed, never their contents.
        var screenshotCount = ShelfGameMapper.DeserializeScreenshots(game.ScreenshotsJson).Count;
        var similarGames = ShelfGameMapper.DeserializeNameListDisplay(game.SimilarGamesJson);
        var releaseDates = ShelfGameMapper.DeserializeReleaseDateEntries(game.ReleaseDatesJson);

        Console.WriteLine($"{"Shelf ID",-20} : {game.Id}");
        Console.WriteLine($"{"IGDB ID",-20} : {game.IgdbId}");
        Console.WriteLine($"{"Name",-20} : {ShelfGameFieldOverrides.GetEffectiveName(game)}");
        Console.WriteLine($"{"Released On",-20} : {releaseDate}");
        Console.WriteLine($"{"Artwork link",-20} : {artworkUrl}");
        // Genres is the only field here that falls back to the raw Genre column instead of "N/A"
        // when the effective display is empty.
        Console.WriteLine($"{"Genres",-20} : {(string.IsNullOrEmpty(genres) ? game.Genre : genres)}");
        Console.WriteLine($"{"Developer",-20} : {(string.IsNullOrEmpty(developer) ? "N/A" : developer)}");
        Console.WriteLine($"{"Publisher",-20} : {(string.IsNullOrEmpty(publisher) ? "N/A" : publisher)}");
        // Owned On shows the single platform of this copy, matching the summary column.
        Console.WriteLine($"{"Owned On",-20} : {game.OwnedPlatformName ?? "Unknown"}");
        Console.WriteLine($"{"Media Type",-20} : {game.MediaType}");
        // Media Format matters only for physical copies.
        if (game.MediaType == MediaType.Physical && game.MediaFormat != MediaFormat.Unknown)
        {
            Console.WriteLine($"{"Media Format",-20} : {game.MediaFormat}");
        }
        // Completeness and condition, like Media Format above, are only
        // meaningful for physical copies and are shown in details only.
        if (game.MediaType == MediaType.Physical && game.Completeness != GameCompleteness.Unknown)
        {
            Console.WriteLine($"{"Completeness",-20} : {game.Completeness}");
        }
        if (game.MediaType == MediaType.Physical && game.Condition != GameCondition.Unknown)
        {
            Console.WriteLine($"{"Condition",-20} : {game.Condition}");
        }
        Console.WriteLine($"{"Available On",-20} : {availableOn}");
        Console.WriteLine($"{"Themes",-20} : {(string.IsNullOrEmpty(themes) ? "N/A" : themes)}");
        Console.WriteLine($"{"Game Modes",-20} : {(string.IsNullOrEmpty(gameModes) ? "N/A" : gameModes)}");
        Console.WriteLine($"{"Perspectives",-20} : {(string.IsNullOrEmpty(playerPerspectives) ? "N/A" : playerPerspectives)}");
        Console.WriteLine($"{"Summary",-20} : {ShelfGameFieldOverrides.GetEffectiveSummary(game)}");
        // A rating of 7 prints as "7/10", and no rating prints "N/A".
        Console.WriteLine($"{"Rating",-20} : {(game.UserRating.HasValue ? $"{game.UserRating}/10" : "N/A")}");
        Console.WriteLine($"{"Play Status",-20} : {game.PlayStatus}");
        Console.WriteLine($"{"Ownership",-20} : {game.OwnershipStatus}");
        Console.WriteLine($"{"Date Acquired",-20} : {(game.DateAcquired.HasValue ? game.DateAcquired.Value.ToString("yyyy-MM-dd") : "N/A")}");
        // The "C" format uses the current culture's currency symbol and decimal rules.
        Console.WriteLine($"{"Purchase Price",-20} : {(game.PurchasePrice.HasValue ? game.PurchasePrice.Value.ToString("C") : "N/A")}");
        Console.WriteLine($"{"Edition",-20} : {game.Edition}");
        Console.WriteLine($"{"Screenshots",-20} : {screenshotCount} available");
        // Item1 of each video entry is placed into a YouTube watch URL, and several videos are
        // joined with ", ".
        Console.WriteLine($"{"Videos",-20} : {(videos.Count > 0 ? string.Join(", ", videos.Select(v => $"https://youtube.com/watch?v={v.Item1}")) : "N/A")}");
        Console.WriteLine($"{"Similar Games",-20} : {(string.IsNullOrEmpty(similarGames) ? "N/A" : similarGames)}");
        // Release Dates: deserialized from what the IGDB sync stored.
        if (releaseDates.Count == 0)
        {
            // With no stored release dates the label gets an inline "N/A" rather than an empty
            // list.
            Console.WriteLine($"{"Release Dates",-20} : N/A");
        }
        else
        {
            Console.WriteLine($"{"Release Dates",-20} :");
            foreach (var entry in releaseDates)
            {
                // Twenty blank characters plus three spaces make 23 columns, the same width as a
                // padded label plus " : ", so each entry lines up under the values.
                Console.WriteLine($"{"",20}   {entry}");
            }
        }
        Console.WriteLine($"{"IGDB URL",-20} : {game.IgdbUrl}");

        // Trivia and cast may be empty (for example for shelf games fetched
        // before that data was captured), in which case N/A is shown.
        var trivia = GameTriviaCastEditing.OrderedTrivia(game);
        // Items are numbered from 1 in OrderedTrivia order, and these are the numbers
        // --remove-trivia expects.
        if (trivia.Count == 0)
        {
            Console.WriteLine($"{"Trivia",-20} : N/A");
        }
        else
        {
            Console.WriteLine($"{"Trivia",-20} :");
            for (var i = 0; i < trivia.Count; i++)
            {
                Console.WriteLine($"{"",20}   {i + 1}. {trivia[i].Text}");
            }
        }

        // Cast entries use the same 1-based numbering as trivia, and these are the numbers
        // --remove-cast refers to.
        var cast = GameTriviaCastEditing.OrderedCast(game);
        if (cast.Count == 0)
        {
            Console.WriteLine($"{"Cast",-20} : N/A");
        }
        else
        {
            Console.WriteLine($"{"Cast",-20} :");
            for (var i = 0; i < cast.Count; i++)
            {
                var entry = cast[i];
                // An entry with a character prints as "Actor as Character", and one without prints
                // only the actor's name.
                var line = string.IsNullOrEmpty(entry.CharacterName)
                    ? entry.ActorName
                    : $"{entry.ActorName} as {entry.CharacterName}";
                Console.WriteLine($"{"",20}   {i + 1}. {line}");
            }
        }
    }
}
