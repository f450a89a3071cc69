/*
 * Builds the System.CommandLine subcommands for owned platforms (get, remove, edit, games,
 * refresh) and for shelf export and import. Each command's handler reads its parsed option values
 * and passes them to a private handler or straight to a service, then writes the results to the
 * console. Listing has two paths: a direct ID lookup, or a PlatformFilter sent to
 * GetFilteredAsync, with the results shown a page at a time through Pager. Import picks a strategy
 * from text; the prompt strategy first scans the backup for conflicts and then runs a single merge
 * or overwrite import.
 */
using System.CommandLine;
using System.CommandLine.NamingConventionBinder;
using AlbeRen.AlbeRenServices;
using AlbeRen.AlbeRenServices.FieldEditing;
using AlbeRen.AlbeRenServices.Models;

namespace AlbeRen.AlbeRenCLI.Utilities;

public static partial class CommandHelper
{
    /// <summary>
    /// Creates the 'platforms get' subcommand to show owned platforms with optional search and display options.
    /// </summary>
    /// <param name="platformManagementService">The service for managing owned platforms.</param>
    /// <param name="coverArtCacheManager">Optional cover art cache manager for detailed display.</param>
    /// <returns>A Command instance configured for listing platforms.</returns>
    private static Command CreatePlatformsGetCommand(IPlatformManagementService platformManagementService, CoverArtCacheManager? coverArtCacheManager = null)
    {
        var getCommand = new Command("get", "Get your owned platforms/consoles");
        var nameOption = new Option<string?>(["--name", "-n"], "Filter by platform name (substring match)");
        // A long option defaults to 0 when it is absent, so the handler uses id > 0 to tell
        // whether --id was given.
        var idOption = new Option<long>(["--id", "-i"], "Specifies the platform collection ID of the owned platform to return (from 'shelf platforms get' output)");
        var outputOption = new Option<OutputFormat>(new[] { "--output", "-o" }, () => OutputFormat.Summary, "Output format: summary or details");
        var conditionOption = new Option<string?>(["--condition", "-c"], "Filter by condition");
        var locationOption = new Option<string?>(["--location", "-l"], "Filter by storage location");
        var ownershipOption = new Option<string?>(["--ownership", "-w"], "Filter by ownership status: Owned, Wishlist");
        var minPriceOption = new Option<decimal?>(["--min-price"], "Filter by minimum purchase price (inclusive)");
        var maxPriceOption = new Option<decimal?>(["--max-price"], "Filter by maximum purchase price (inclusive)");
        var acquiredFromOption = new Option<string?>(["--acquired-from"], "Filter by minimum acquisition date, inclusive (e.g. 2020-11-12)");
        var acquiredToOption = new Option<string?>(["--acquired-to"], "Filter by maximum acquisition date, inclusive (e.g. 2020-11-12)");
        // The default values are used when --sort-by or --sort-dir is omitted; the handler also
        // applies the same values with ?? as a fallback.
        var sortByOption = new Option<string>(new[] { "--sort-by", "-s" }, () => "name", "Sort by: name, acquired, condition, location, added, ownership, price");
        var sortDirOption = new Option<string>(new[] { "--sort-dir", "-d" }, () => "asc", "Sort direction: asc or desc");
        // The limit is nullable so the handler can tell an explicit --limit from the default page
        // size; this drives capWhenNotInteractive below.
        var limitOption = new Option<int?>(["--limit", "-L"], $"Number of platforms per page (default: {DefaultPageSize}). Output is shown a page at a time in a terminal; when piped, --limit caps the output.");

        getCommand.AddOption(nameOption);
        getCommand.AddOption(idOption);
        getCommand.AddOption(outputOption);
        getCommand.AddOption(conditionOption);
        getCommand.AddOption(locationOption);
        getCommand.AddOption(ownershipOption);
        getCommand.AddOption(minPriceOption);
        getCommand.AddOption(maxPriceOption);
        getCommand.AddOption(acquiredFromOption);
        getCommand.AddOption(acquiredToOption);
        getCommand.AddOption(sortByOption);
        getCommand.AddOption(sortDirOption);
        getCommand.AddOption(limitOption);

        // The context-based handler reads every option from the parse result, which allows more
        // options than the typed SetHandler overloads take.
        getCommand.SetHandler(async (ctx) =>
        {
            string? name = ctx.ParseResult.GetValueForOption(nameOption);
            long id = ctx.ParseResult.GetValueForOption(idOption);
            OutputFormat output = ctx.ParseResult.GetValueForOption(outputOption);
            string? condition = ctx.ParseResult.GetValueForOption(conditionOption);
            string? location = ctx.ParseResult.GetValueForOption(locationOption);
            string? ownership = ctx.ParseResult.GetValueForOption(ownershipOption);
            decimal? minPrice = ctx.ParseResult.GetValueForOption(minPriceOption);
            decimal? maxPrice = ctx.ParseResult.GetValueForOption(maxPriceOption);
            string? acquiredFrom = ctx.ParseResult.GetValueForOption(acquiredFromOption);
            string? acquiredTo = ctx.ParseResult.GetValueForOption(acquiredToOption);
            string sortBy = ctx.ParseResult.GetValueForOption(sortByOption) ?? "name";
            string sortDir = ctx.ParseResult.GetValueForOption(sortDirOption) ?? "asc";
            int? limit = ctx.ParseResult.GetValueForOption(limitOption);
            await HandlePlatformsListCommand(platformManagementService, output, condition, location, sortBy, sortDir, coverArtCacheManager, name, id, ownership, minPrice, maxPrice, acquiredFrom, acquiredTo, limit);
        });

        return getCommand;
    }
    private static async Task HandlePlatformsListCommand(
		IPlatformManagementService platformManagementService,
        OutputFormat output,
        string? conditionStr,
        string? location,
        string sortBy,
        string sortDir,
        CoverArtCacheManager? coverArtCacheManager = null,
		string? name = null,
		long id = 0,
		string? ownershipStr = null,
		decimal? minPrice = null,
		decimal? maxPrice = null,
		string? acquiredFromStr = null,
		string? acquiredToStr = null,
		int? limit = null)
	{
		// The property pattern matches only non-null values below 1, so an absent --limit passes;
		// for example, --limit 0 prints the message and returns before any service call.
		if (limit is < 1)
		{
			Console.WriteLine("--limit must be at least 1.");
			return;
		}

		// An ID lookup ignores every filter, the sort options and --limit; it shows one platform,
		// or a not-found message.
		if (id > 0)
		{
			// Single-platform lookup by collection ID — bypasses filters entirely
			var platform = await platformManagementService.GetByIdAsync(id);
			if (platform == null)
			{
				Console.WriteLine($"No platform found in your collection with ID {id}.");
				return;
			}
			if (output == OutputFormat.Details)
			{
				DisplayOwnedPlatformDetails(platform, coverArtCacheManager);
			}
			else
			{
				// The single platform is wrapped in a list so it uses the same table layout as a
				// filtered listing.
				DisplayOwnedPlatformsSummary(new List<OwnedPlatform> { platform });
			}
			return;
		}

		// SortDescending is true only when the text equals "desc" in any letter case, so "DESC"
		// sorts descending while any other text, such as "down", sorts ascending.
		var filter = new PlatformFilter
		{
			NameContains = name,
			StorageLocation = location,
			MinPrice = minPrice,
			MaxPrice = maxPrice,
			SortDescending = sortDir.Equals("desc", StringComparison.OrdinalIgnoreCase)
		};

		// TryParse ignores case, so "mint" matches a member such as Mint. Text that does not parse
		// leaves Condition unset, so the results are not filtered by condition. Numeric text is
		// also accepted by Enum.TryParse.
		if (!string.IsNullOrEmpty(conditionStr) && Enum.TryParse<PlatformCondition>(conditionStr, true, out var cond))
			filter.Condition = cond;

		// Ownership follows the same rule as condition: a case-insensitive match sets the filter,
		// and anything else applies no ownership filter.
		if (!string.IsNullOrEmpty(ownershipStr) && Enum.TryParse<PlatformOwnershipStatus>(ownershipStr, true, out var ownership))
			filter.OwnershipStatus = ownership;

		if (!string.IsNullOrEmpty(acquiredFromStr))
		{
			// The parse uses the current culture. An unparseable date prints a message, and the
			// listing still runs without that lower bound.
			if (DateTimeOffset.TryParse(acquiredFromStr, out var dateFrom))
				filter.AcquisitionDateFrom = dateFrom;
			else
				Console.WriteLine("Invalid date format: " + acquiredFromStr);
		}
		if (!string.IsNullOrEmpty(acquiredToStr))
		{
			// Same handling as the lower bound: a bad upper date is reported and dropped, and the
			// query goes ahead.
			if (DateTimeOffset.TryParse(acquiredToStr, out var dateTo))
				filter.AcquisitionDateTo = dateTo;
			else
				Console.WriteLine("Invalid date format: " + acquiredToStr);
		}

		// The sort key is lowercased before matching, so "Price" selects PurchasePrice, and any
		// unrecognised key, including "name", falls back to Name.
		filter.SortBy = sortBy.ToLowerInvariant() switch
		{
			"acquired"   => PlatformSortField.AcquisitionDate,
			"condition"  => PlatformSortField.Condition,
			"location"   => PlatformSortField.StorageLocation,
			"added"      => PlatformSortField.DateAdded,
			"ownership"  => PlatformSortField.OwnershipStatus,
			"price"      => PlatformSortField.PurchasePrice,
			_            => PlatformSortField.Name,
		};

		var platforms = await platformManagementService.GetFilteredAsync(filter);

		// An empty result prints the same message whether the collection is empty or the filters
		// matched nothing.
		if (platforms.Count == 0)
		{
			Console.WriteLine("No platforms in your collection.");
			return;
		}

		Console.WriteLine($"Found {platforms.Count} platform(s):\n");

		// capWhenNotInteractive tells the pager whether --limit was typed; per the option help, an
		// explicit value caps piped output, while the default page size only sets terminal page
		// length.
		Pager.Run(platforms, limit ?? DefaultPageSize, page =>
		{
			// Details output prints a full block per platform, while summary output renders the
			// whole page as one table.
			if (output == OutputFormat.Details)
			{
				foreach (var platform in page)
				{
					DisplayOwnedPlatformDetails(platform, coverArtCacheManager);
					// The blank line is written only between detail blocks, not after the last
					// platform on a page.
					if (platform != page.Last())
					{
						Console.WriteLine();
					}
				}
			}
			else
			{
				// ToList is needed because the summary method takes a List rather than a sequence.
				DisplayOwnedPlatformsSummary(page.ToList());
			}
		}, capWhenNotInteractive: limit.HasValue);
	}

    /// <summary>
    /// Creates the 'platforms remove' subcommand to remove a platform from the user's collection.
    /// </summary>
    /// <param name="platformManagementService">The service for managing owned platforms.</param>
    /// <returns>A Command instance configured for removing platforms.</returns>
    private static Command CreatePlatformsRemoveCommand(IPlatformManagementService platformManagementService)
    {
        var removeCommand = new Command("remove", "Remove a platform/console from your collection");
        // IsRequired makes the parser reject a missing --id before the handler runs, so the
        // handler never sees the default 0 from an omitted option.
        var idOption = new Option<long>(new[] { "--id", "-i" }, "Platform collection ID (from 'platforms list')")
        {
            IsRequired = true
        };
        removeCommand.AddOption(idOption);

        // The typed SetHandler overload binds the lambda's parameter to idOption, which is passed
        // as the trailing argument.
        removeCommand.SetHandler(async (long id) =>
        {
            bool success = await platformManagementService.RemovePlatformAsync(id);
            // RemovePlatformAsync reports failure through its return value, and that result is
            // shown as a not-found message.
            if (success)
            {
                Console.WriteLine("Platform removed from your collection.");
            }
            else
            {
                Console.WriteLine($"Platform with ID {id} not found in your collection.");
            }
        }, idOption);

        return removeCommand;
    }

    /// <summary>
    /// Creates the 'platforms edit' subcommand to edit an owned platform's details.
    /// </summary>
    /// <param name="platformManagementService">The service for managing owned platforms.</param>
    /// <returns>A Command instance configured for editing platforms.</returns>
    private static Command CreatePlatformsEditCommand(IPlatformManagementService platformManagementService)
    {
        var editCommand = new Command("edit", "Edit an owned platform's details");
        var idOption = new Option<long>(new[] { "--id", "-i" }, "Platform collection ID")
        {
            IsRequired = true
        };
        var conditionOption = new Option<string?>(new[] { "--condition", "-c" }, "Condition: Mint, Good, Fair, Poor, Unknown");
        var acquiredOption = new Option<string?>(new[] { "--acquired", "-a" }, "Acquisition date (e.g. 2020-11-12)");
        var firmwareOption = new Option<string?>(new[] { "--firmware", "-f" }, "Firmware/software version");
        var locationOption = new Option<string?>(new[] { "--location", "-l" }, "Storage location");
        var notesOption = new Option<string?>(new[] { "--notes", "-n" }, "Personal notes");
        var ownershipOption = new Option<string?>(new[] { "--ownership", "-w" }, "Ownership status: Owned, Wishlist");
        var priceOption = new Option<decimal?>(new[] { "--price", "-p" }, "Amount paid for this platform");
        var editionOption = new Option<string?>(new[] { "--edition", "-e" }, "Edition of this platform (e.g. Digital Edition, Pro)");
        // ZeroOrMore arity lets --set be given several times, each token written as Field=Value.
        // The help text lists the valid field names from OwnedPlatformFieldOverrides.FieldNames.
        var setOption = new Option<string[]>(new[] { "--set" }, $"Set an IGDB-sourced field override as Field=Value (repeatable). Valid fields: {string.Join(", ", OwnedPlatformFieldOverrides.FieldNames)}.")
        {
            Arity = ArgumentArity.ZeroOrMore
        };
        // --reset also repeats and takes bare field names, which use the same names as --set.
        var resetOption = new Option<string[]>(new[] { "--reset" }, "Revert an IGDB-sourced field back to its IGDB value (repeatable). Same field names as --set.")
        {
            Arity = ArgumentArity.ZeroOrMore
        };

        editCommand.AddOption(idOption);
        editCommand.AddOption(conditionOption);
        editCommand.AddOption(acquiredOption);
        editCommand.AddOption(firmwareOption);
        editCommand.AddOption(locationOption);
        editCommand.AddOption(notesOption);
        editCommand.AddOption(ownershipOption);
        editCommand.AddOption(priceOption);
        editCommand.AddOption(editionOption);
        editCommand.AddOption(setOption);
        editCommand.AddOption(resetOption);

        editCommand.SetHandler(async (ctx) =>
        {
            long id = ctx.ParseResult.GetValueForOption(idOption);
            string? condition = ctx.ParseResult.GetValueForOption(conditionOption);
            string? acquired = ctx.ParseResult.GetValueForOption(acquiredOption);
            string? firmware = ctx.ParseResult.GetValueForOption(firmwareOption);
            string? location = ctx.ParseResult.GetValueForOption(locationOption);
            string? notes = ctx.ParseResult.GetValueForOption(notesOption);
            string? ownership = ctx.ParseResult.GetValueForOption(ownershipOption);
            decimal? price = ctx.ParseResult.GetValueForOption(priceOption);
            string? edition = ctx.ParseResult.GetValueForOption(editionOption);
            // An absent --set or --reset becomes an empty array, so UpdateOwnedPlatformAsync
            // always gets non-null arrays. Scalar options that were not given arrive as null.
            string[] setTokens = ctx.ParseResult.GetValueForOption(setOption) ?? Array.Empty<string>();
            string[] resetFields = ctx.ParseResult.GetValueForOption(resetOption) ?? Array.Empty<string>();
            await UpdateOwnedPlatformAsync(platformManagementService, id, setTokens, resetFields, condition, acquired, firmware, location, notes, ownership, price, edition);
        });

        return editCommand;
    }

    /// <summary>
    /// Creates the 'platforms games' subcommand showing shelf games running on an owned platform.
    /// </summary>
    /// <param name="platformManagementService">Used to resolve the platform ID to its name.</param>
    /// <param name="shelfService">Used to filter shelf games by platform name.</param>
    /// <param name="coverArtCacheManager">Optional cover art cache manager for detailed display.</param>
    /// <returns>A Command instance configured for listing games on a platform.</returns>
    private static Command CreatePlatformsGamesCommand(IPlatformManagementService platformManagementService, IShelfService shelfService, CoverArtCacheManager? coverArtCacheManager = null)
    {
        var gamesCommand = new Command("games", "Show games owned on a specific platform");
        var idOption = new Option<long>(new[] { "--id", "-i" }, "Platform collection ID")
        {
            IsRequired = true
        };
        var outputOption = new Option<OutputFormat>(new[] { "--output", "-o" }, () => OutputFormat.Summary, "Output format: summary or details");
        gamesCommand.AddOption(idOption);
        gamesCommand.AddOption(outputOption);

        gamesCommand.SetHandler(async (long id, OutputFormat output) =>
        {
            // The collection ID is first resolved to the owned platform, because the shelf is
            // filtered by platform name rather than by ID.
            var platform = await platformManagementService.GetByIdAsync(id);
            if (platform == null)
            {
                Console.WriteLine($"Platform with ID {id} not found in your collection.");
                return;
            }

            // Games are matched on the owned platform's PlatformName, so the result depends on the
            // shelf entries storing that same name.
            var filter = new ShelfFilter { PlatformName = platform.PlatformName };
            var games = await shelfService.GetFilteredAsync(filter);

            if (games.Count == 0)
            {
                Console.WriteLine($"No games on your shelf for '{platform.PlatformName}'.");
                return;
            }

            Console.WriteLine($"Games on '{platform.PlatformName}' ({games.Count}):\n");
            // The width is fixed at 80 columns here rather than taken from GetConsoleWidth.
            DisplayShelfGames(games.ToArray(), output, consoleWidth: 80, coverArtCacheManager: coverArtCacheManager);
        }, idOption, outputOption);

        return gamesCommand;
    }

    /// <summary>
    /// Creates the 'platforms refresh' subcommand to re-fetch IGDB metadata for all owned platforms.
    /// </summary>
    /// <param name="platformSearchService">The service for searching platforms on IGDB.</param>
    /// <param name="platformManagementService">The service for managing owned platforms.</param>
    /// <returns>A Command instance configured for refreshing platform metadata.</returns>
    private static Command CreatePlatformsRefreshCommand(IPlatformSearchService platformSearchService, IPlatformManagementService platformManagementService)
    {
        var refreshCommand = new Command("refresh", "Re-fetch IGDB metadata for all owned platforms (fixes missing fields)");

        refreshCommand.SetHandler(async () =>
        {
            // All owned platforms are loaded without filtering, so every entry is refreshed in
            // turn.
            var platforms = await platformManagementService.LoadPlatformsAsync();

            if (platforms.Count == 0)
            {
                Console.WriteLine("No platforms in your collection.");
                return;
            }

            Console.WriteLine($"Refreshing IGDB metadata for {platforms.Count} platform(s)...\n");

            int updated = 0;
            int failed = 0;

            // Platforms are refreshed one after another, each with its own IGDB lookup by
            // IgdbPlatformId followed by a metadata update.
            foreach (var owned in platforms)
            {
                // The try block covers each platform separately, so one failed lookup or update is
                // counted and the loop goes on to the next platform.
                try
                {
                    var fresh = await platformSearchService.SearchPlatformByIdAsync(owned.IgdbPlatformId);
                    await platformManagementService.RefreshPlatformMetadataAsync(owned, fresh);
                    // When PlatformName is null, the line shows the IGDB ID instead.
                    Console.WriteLine($"  Updated: {owned.PlatformName ?? $"ID {owned.IgdbPlatformId}"}");
                    updated++;
                }
                catch (Exception ex)
                {
                    // The full exception is logged, and the console shows only its message
                    // alongside the IGDB ID.
                    CliErrorHandler.LogOnly(ex);
                    Console.WriteLine($"  Failed:  IGDB ID {owned.IgdbPlatformId} — {ex.Message}");
                    failed++;
                }
            }

            // The two counts always add up to the number loaded; for example, 5 platforms with one
            // throwing prints "4 updated, 1 failed".
            Console.WriteLine($"\nDone. {updated} updated, {failed} failed.");
        });

        return refreshCommand;
    }

    /// <summary>
    /// Creates the 'export' subcommand for exporting the shelf to a JSON backup file.
    /// </summary>
    /// <param name="backupService">The service for backup and restore operations.</param>
    /// <returns>A Command instance configured for exporting data.</returns>
    private static Command CreateExportCommand(IBackupService backupService)
    {
        var exportCommand = new Command("export", "Export your shelf and platforms to a JSON backup file");
        var outputOption = new Option<string>(
            new[] { "--output", "-o" },
            "Path to the output JSON file (e.g. backup.json)")
        {
            // The output path is required, so the handler always gets a value from the parser.
            IsRequired = true
        };
        exportCommand.AddOption(outputOption);

        exportCommand.SetHandler(async (string output) =>
        {
            await HandleExportCommand(backupService, output);
        }, outputOption);

        return exportCommand;
    }

    /// <summary>
    /// Creates the 'import' subcommand for importing a JSON backup file into the shelf.
    /// </summary>
    /// <param name="backupService">The service for backup and restore operations.</param>
    /// <returns>A Command instance configured for importing data.</returns>
    private static Command CreateImportCommand(IBackupService backupService)
    {
        var importCommand = new Command("import", "Import a JSON backup file into your shelf");
        var inputOption = new Option<string>(
            new[] { "--input", "-i" },
            "Path to the backup JSON file")
        {
            IsRequired = true
        };
        // Merge is the default strategy when --strategy is omitted.
        var strategyOption = new Option<string>(
            new[] { "--strategy", "-s" },
            getDefaultValue: () => "merge",
            "Conflict resolution: overwrite (replace all), merge (add new only), prompt (ask per conflict)");
        importCommand.AddOption(inputOption);
        importCommand.AddOption(strategyOption);

        importCommand.SetHandler(async (string input, string strategy) =>
        {
            await HandleImportCommand(backupService, input, strategy);
        }, inputOption, strategyOption);

        return importCommand;
    }

    private static async Task HandleExportCommand(
        IBackupService backupService,
        string outputPath)
    {
        try
        {
            // GetFullPath resolves a relative path against the current directory, so the user sees
            // where the file will be written.
            Console.WriteLine($"Exporting shelf to: {Path.GetFullPath(outputPath)}");
            await backupService.ExportAsync(outputPath);
            Console.WriteLine("Export complete.");
        }
        catch (Exception ex)
        {
            CliErrorHandler.LogOnly(ex);
            Console.WriteLine($"Export failed: {ex.Message}");
        }
    }

    private static async Task HandleImportCommand(
        IBackupService backupService,
        string inputPath,
        string strategyStr)
    {
        try
        {
            // A missing file is reported before any strategy handling or confirmation prompt.
            if (!File.Exists(inputPath))
            {
                Console.WriteLine($"File not found: {inputPath}");
                return;
            }

            // Matching ignores case, and any unrecognised text falls back to Merge, so "Replace"
            // or a typo imports as a merge.
            var strategy = strategyStr.ToLowerInvariant() switch
            {
                "overwrite" => ImportStrategy.Overwrite,
                "prompt" => ImportStrategy.Prompt,
                _ => ImportStrategy.Merge
            };

            // The prompt strategy never calls ImportAsync with Prompt itself; its handler picks
            // Merge or Overwrite. Because it runs inside this try block, its exceptions are also
            // caught below.
            if (strategy == ImportStrategy.Prompt)
            {
                await HandleImportPromptAsync(backupService, inputPath);
                return;
            }

            // Overwrite needs confirmation at the console. Only "y" or "yes", trimmed and in any
            // case, goes ahead.
            if (strategy == ImportStrategy.Overwrite)
            {
                Console.Write("This will OVERWRITE all existing shelf data. Continue? (y/N): ");
                // ReadLine returns null when input has ended, and null does not match "y" or
                // "yes", so the import is cancelled.
                var confirm = Console.ReadLine()?.Trim().ToLowerInvariant();
                if (confirm != "y" && confirm != "yes")
                {
                    Console.WriteLine("Import cancelled.");
                    return;
                }
            }

            Console.WriteLine($"Importing from: {Path.GetFullPath(inputPath)} (strategy: {strategy})");
            // The result is interpolated into the output through its string form.
            var result = await backupService.ImportAsync(inputPath, strategy);
            Console.WriteLine($"Import complete. {result}");
        }
        catch (Exception ex)
        {
            CliErrorHandler.LogOnly(ex);
            Console.WriteLine($"Import failed: {ex.Message}");
        }
    }

    private static async Task HandleImportPromptAsync(
        IBackupService backupService,
        string inputPath)
    {
        Console.WriteLine($"Scanning backup for conflicts: {Path.GetFullPath(inputPath)}");
        // GetConflictsAsync returns a tuple, and only the conflict list is used here.
        var (conflicts, _) = await backupService.GetConflictsAsync(inputPath);

        // With no conflicts, merge and overwrite would differ only on conflicting entries, so a
        // plain merge is run with no question asked.
        if (conflicts.Count == 0)
        {
            Console.WriteLine("No conflicts found. Proceeding with merge...");
            var result = await backupService.ImportAsync(inputPath, strategy: ImportStrategy.Merge);
            Console.WriteLine($"Import complete. {result}");
            return;
        }

        Console.WriteLine($"\n{conflicts.Count} conflict(s) found:");
        foreach (var conflict in conflicts)
        {
            // Each conflict is labelled as a game or a platform from its IsGame flag.
            var type = conflict.IsGame ? "Game" : "Platform";
            Console.WriteLine($"  [{type}] {conflict.Label}");
        }

        Console.WriteLine();
        Console.Write("Overwrite all conflicts? (y = overwrite all, n = skip conflicts/merge): ");
        var response = Console.ReadLine()?.Trim().ToLowerInvariant();
        // One answer applies to every conflict: "y" or "yes" overwrites them all, and any other
        // reply, including end of input, merges and skips them.
        var overrideStrategy = response == "y" || response == "yes"
            ? ImportStrategy.Overwrite
            : ImportStrategy.Merge;

        Console.WriteLine($"Proceeding with {overrideStrategy}...");
        var finalResult = await backupService.ImportAsync(inputPath, strategy: overrideStrategy);
        Console.WriteLine($"Import complete. {finalResult}");
    }

    /// <summary>
    /// Picks the name shown in the summary table.
    /// </summary>
    private static string DisplayName(OwnedPlatform platform)
    {
        // VersionName is used only when it is non-blank and does not equal
        // InitialVersionPlaceholder, ignoring case. Otherwise PlatformName is used, or "N/A" when
        // that is null.
        var versionName = platform.VersionName;
        if (!string.IsNullOrWhiteSpace(versionName) &&
            !versionName.Equals(InitialVersionPlaceholder, StringComparison.OrdinalIgnoreCase))
        {
            return versionName;
        }
        return platform.PlatformName ?? "N/A";
    }

    private static void DisplayOwnedPlatformsSummary(List<OwnedPlatform> platforms)
    {
        // Seven columns are defined, and each row below must supply exactly seven values in the
        // same order. The Priority and RightAlign settings are passed to TableRenderer along with
        // the console width.
        var columns = new[]
        {
            new TableRenderer.Column("ID",           RightAlign: true,  Priority: 9),
            new TableRenderer.Column("Name",         RightAlign: false, Priority: 8),
            new TableRenderer.Column("Abbreviation", RightAlign: false, Priority: 4),
            new TableRenderer.Column("Generation",   RightAlign: true,  Priority: 3),
            new TableRenderer.Column("Condition",    RightAlign: false, Priority: 3),
            new TableRenderer.Column("Location",     RightAlign: false, Priority: 2),
            new TableRenderer.Column("Edition",      RightAlign: false, Priority: 4)
        };

        // Abbreviation and generation come from OwnedPlatformFieldOverrides' effective-value
        // helpers rather than straight from the platform. A null from either becomes an empty
        // cell.
        var rows = platforms.Select(p => new[]
        {
            p.Id.ToString(),
            DisplayName(p),
            OwnedPlatformFieldOverrides.GetEffectiveAbbreviation(p) ?? "",
            OwnedPlatformFieldOverrides.GetEffectiveGeneration(p)?.ToString() ?? "",
            p.Condition.ToString(),
            p.StorageLocation ?? "",
            p.Edition
        });

        // The table width comes from GetConsoleWidth, unlike the games listing, which passes a
        // fixed 80.
        TableRenderer.Write(columns, rows, GetConsoleWidth());
    }
}
