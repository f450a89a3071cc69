/*
 * Implements three CLI command bodies that edit or add collection entries and report every outcome
 * on the console instead of returning it. Updating an owned platform and adding a custom game both
 * split Field=Value tokens and trial them on a throwaway object first, collecting all errors
 * before the real record is touched, so bad input prints every problem and saves nothing. Adding a
 * catalog game resolves it from the session's last search results or by id lookup, picks one of
 * its platforms, and falls back to Unknown for unparsable enum flags. It then saves through the
 * shelf service and starts cover-art caching. Blank edition text is stored as "Standard" in all
 * three methods, though for the platform update only when the flag is given at all.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AlbeRen.AlbeRenServices;
using AlbeRen.AlbeRenServices.FieldEditing;
using AlbeRen.AlbeRenServices.Models;
using IGDB.Models;

namespace AlbeRen.AlbeRenCLI.Utilities
{
    public static partial class CommandHelper
    {
        /// <summary>
        /// Loads the platform, validates the override and reset tokens, then applies the
        /// convenience flags in a fixed order, with each null flag skipped. Overrides and resets
        /// come next, and the record is saved only if something was assigned. Invalid condition,
        /// date or ownership text prints a message and leaves that field as it was, while the other
        /// given fields still apply.
        /// </summary>
        public static async Task UpdateOwnedPlatformAsync(IPlatformManagementService platformManagementService, long id, string[] setTokens, string[] resetFields, string? conditionStr, string? acquiredStr, string? firmware, string? location, string? notes, string? ownershipStr, decimal? price, string? edition)
        {
            var target = await platformManagementService.GetByIdAsync(id);
            // An unknown id ends the command before any token is parsed, so token errors are not
            // reported for a missing platform.
            if (target == null)
            {
                Console.WriteLine($"Platform with ID {id} not found in your collection.");
                return;
            }

            // Parse and validate every --set/--reset token before applying any, so a single typo does not leave
            // the platform half-updated (or cause a needless round-trip).
            var errors = new List<string>();
            var overrideSets = new List<(string Field, string Value)>();
            foreach (var token in setTokens)
            {
                int equals = token.IndexOf('=');
                // IndexOf gives -1 when there is no '=' and 0 for a token like "=5" with an empty
                // field name, and both are rejected. For "Notes=a=b" the split is at the first
                // '=', giving field "Notes" and value "a=b".
                if (equals <= 0)
                {
                    errors.Add($"Invalid --set token '{token}': expected Field=Value.");
                    continue;
                }

                overrideSets.Add((token.Substring(0, equals), token.Substring(equals + 1)));
            }
            // A fresh OwnedPlatform is only a scratch target, so TrySetOverride can validate and
            // convert each value without altering the loaded platform. Its state is thrown away
            // afterwards.
            var dryRun = new OwnedPlatform();
            foreach (var (field, value) in overrideSets)
            {
                if (!OwnedPlatformFieldOverrides.TrySetOverride(dryRun, field, value, out var error))
                {
                    errors.Add(error);
                }
            }
            foreach (var field in resetFields)
            {
                // Reverting on the scratch object serves only to check that the name is an
                // editable field. The error lists the accepted names from
                // OwnedPlatformFieldOverrides.FieldNames.
                if (!OwnedPlatformFieldOverrides.TryRevertField(dryRun, field))
                {
                    errors.Add($"'{field}' is not an editable field. Valid fields: {string.Join(", ", OwnedPlatformFieldOverrides.FieldNames)}.");
                }
            }
            // Errors from both the split and the trial passes are printed together, so one run
            // shows every bad token.
            if (errors.Count > 0)
            {
                foreach (var e in errors) Console.WriteLine($"Error: {e}");
                return;
            }

            bool anyChanges = false;

            if (conditionStr != null)
            {
                if (Enum.TryParse(conditionStr, true, out PlatformCondition cond))
                {
                    target.Condition = cond;
                    anyChanges = true;
                }
                else
                {
                    Console.WriteLine($"Invalid condition: {conditionStr}");
                }
            }

            if (acquiredStr != null)
            {
                // DateTimeOffset.TryParse reads the text with the current culture, so an ambiguous
                // date like "03/04/2020" depends on the machine's locale, and text without an
                // offset gets the local offset.
                if (DateTimeOffset.TryParse(acquiredStr, out var date))
                {
                    target.AcquisitionDate = date;
                    anyChanges = true;
                }
                else
                {
                    Console.WriteLine($"Invalid date format: {acquiredStr}");
                }
            }

            if (firmware != null)
            {
                target.FirmwareVersion = firmware;
                anyChanges = true;
            }

            if (location != null)
            {
                target.StorageLocation = location;
                anyChanges = true;
            }

            if (notes != null)
            {
                target.PersonalNotes = notes;
                anyChanges = true;
            }

            if (ownershipStr != null)
            {
                if (Enum.TryParse(ownershipStr, true, out PlatformOwnershipStatus ownership))
                {
                    target.OwnershipStatus = ownership;
                    anyChanges = true;
                }
                else
                {
                    Console.WriteLine($"Invalid ownership status: {ownershipStr}");
                }
            }

            if (price.HasValue)
            {
                // A price of 0 is still a value and is stored. Only an omitted price leaves
                // PurchasePrice unchanged.
                target.PurchasePrice = price.Value;
                anyChanges = true;
            }

            if (edition != null)
            {
                target.Edition = string.IsNullOrWhiteSpace(edition) ? "Standard" : edition;
                anyChanges = true;
            }

            // Then apply overrides and reverts -- deliberately after the convenience-field pass above, so an
            // explicit --set/--reset for a field the convenience flags also touched is the last word.
            foreach (var (field, value) in overrideSets)
            {
                // The result is discarded because the same field and value already succeeded on
                // the scratch object. anyChanges is set for every token, even one that writes the
                // current value again.
                OwnedPlatformFieldOverrides.TrySetOverride(target, field, value, out _);
                anyChanges = true;
            }

            foreach (var field in resetFields)
            {
                OwnedPlatformFieldOverrides.TryRevertField(target, field);
                anyChanges = true;
            }

            // UpdatePlatformAsync runs only when at least one assignment happened. The printed
            // name comes from the loaded record.
            if (anyChanges)
            {
                await platformManagementService.UpdatePlatformAsync(target);
                Console.WriteLine($"Updated '{target.PlatformName}'.");
            }
            else
            {
                Console.WriteLine("No fields specified to update. Use --condition, --acquired, --ownership, --price, --firmware, --location, --notes, --set, or --reset.");
            }
        }

        /// <summary>
        /// The <c>shelf games add --id N</c> / <c>shelf games add --result N</c> body -- <c>--id</c> fetches a catalog
        /// <see cref="Game"/> itself via <c>GameSearchService.SearchGameByIdAsync</c>; <c>--result</c> uses the
        /// last <c>search games</c> result set in the session instead.
        /// </summary>
        public static async Task AddResultGameToShelf(
            string? platform, 
            int resultNumber, 
            SessionState sessionState, 
            long id, 
            IGameSearchService gameSearchService, 
            string? mediaType, 
            string? mediaFormat, 
            string? completeness, 
            string? condition,
            string edition,
            IShelfService shelfService, 
            CoverArtCacheManager? coverArtCacheManager)
        {
            const string ERROR_PREFIX = "Could not add game.  Reason:  ";

            try
            {
                Game? game = null;
                // A positive result number takes precedence, and id is then ignored, so "--result
                // 3 --id 42" adds the third search result.
                if (resultNumber > 0)
                {
                    // The ?. treats a null session the same as a session in which no search has
                    // been run.
                    if (sessionState?.LastGameSearchResults == null)
                    {
                        Console.WriteLine("No search results in session. Run 'search games' first.");
                        return;
                    }

                    game = sessionState.GetGameByResultNumber(resultNumber);
                    if (game == null)
                    {
                        // GetGameByResultNumber returning null is reported as out of range, along
                        // with the size of the last result set.
                        Console.WriteLine($"Result {resultNumber} is out of range. (Results: {sessionState.LastGameSearchResults.Count})");
                        return;
                    }

                    Console.WriteLine($"Adding '{game.Name}' (ID {game.Id}) to the shelf.");
                }
                else
                {
                    // Without a result number, the id must be positive. Zero or below means
                    // neither selector was usable.
                    if (id <= 0)
                    {
                        Console.WriteLine("Please provide either --id or --result.");
                        return;
                    }

                    Console.WriteLine($"Adding game ID {id} to the shelf.");
                    game = await gameSearchService.SearchGameByIdAsync(id);
                }

                // Reached with null only from the id path, because the result path already
                // returned on null.
                if (game == null)
                {
                    Console.WriteLine("Game not found.");
                    return;
                }

                // A null Platforms collection or null Values both collapse to an empty list. In
                // that case the game is saved with platform id 0 and the name "Unknown".
                var platformList = game.Platforms?.Values?.ToList() ?? new List<Platform>();
                var ownedPlatformId = 0L;
                var ownedPlatformName = "Unknown";

                if (platformList.Count == 0)
                {
                    ownedPlatformId = 0;
                    ownedPlatformName = "Unknown";
                }
                else if (platformList.Count == 1)
                {
                    // A single platform is used as is, and any --platform value is ignored in this
                    // case.
                    ownedPlatformId = platformList[0].Id ?? 0;
                    ownedPlatformName = platformList[0].Name ?? "Unknown";
                }
                else
                {
                    // With several platforms the user must choose one. The choices are printed
                    // sorted by name, and the command ends without saving.
                    if (string.IsNullOrEmpty(platform))
                    {
                        Console.WriteLine($"Game '{game.Name}' has multiple platforms. Please specify one with --platform:");
                        foreach (var p in platformList.OrderBy(p => p.Name))
                        {
                            Console.WriteLine($"  • {p.Name}");
                        }

                        return;
                    }

                    // String == is ordinal and case-sensitive, so "pc" does not match "PC". The
                    // first exact match in list order wins.
                    var matchedPlatform = platformList.FirstOrDefault(p => p.Name == platform);
                    if (matchedPlatform == null)
                    {
                        Console.WriteLine($"Platform '{platform}' not found. Available platforms:");
                        foreach (var p in platformList.OrderBy(p => p.Name))
                        {
                            Console.WriteLine($"  • {p.Name}");
                        }

                        return;
                    }

                    ownedPlatformId = matchedPlatform.Id ?? 0;
                    ownedPlatformName = matchedPlatform.Name ?? "Unknown";
                }

                MediaType parsedMediaType = MediaType.Unknown;
                if (!string.IsNullOrEmpty(mediaType))
                {
                    // Unlike the custom-game path, a bad value here only warns and keeps Unknown,
                    // so the game is still added. Enum.TryParse also accepts numeric text, parsing
                    // "1" to the member whose value is 1.
                    if (!Enum.TryParse<MediaType>(mediaType, ignoreCase: true, out var parsed))
                    {
                        Console.WriteLine($"Invalid media type '{mediaType}'. Valid options: Unknown, Physical, Digital. Using 'Unknown' by default.");
                    }
                    else
                    {
                        parsedMediaType = parsed;
                    }
                }

                MediaFormat parsedMediaFormat = MediaFormat.Unknown;
                if (!string.IsNullOrEmpty(mediaFormat))
                {
                    if (!Enum.TryParse<MediaFormat>(mediaFormat, ignoreCase: true, out var parsedFormat))
                    {
                        Console.WriteLine($"Invalid media format '{mediaFormat}'. Valid options: Cartridge, GameCard, CD, GdRom, DVD, GameCubeDisc, BluRay, UMD, SDCard, FloppyDisk, CassetteTape, Other. Using 'Unknown' by default.");
                    }
                    else
                    {
                        parsedMediaFormat = parsedFormat;
                    }
                }

                GameCompleteness parsedCompleteness = GameCompleteness.Unknown;
                if (!string.IsNullOrEmpty(completeness))
                {
                    if (!Enum.TryParse<GameCompleteness>(completeness, ignoreCase: true, out var parsedComp))
                    {
                        Console.WriteLine($"Invalid completeness '{completeness}'. Valid options: FactorySealed, CompleteInBox, GameOnly, GameAndBox, GameAndBooklet, Other. Using 'Unknown' by default.");
                    }
                    else
                    {
                        parsedCompleteness = parsedComp;
                    }
                }

                GameCondition parsedCondition = GameCondition.Unknown;
                if (!string.IsNullOrEmpty(condition))
                {
                    if (!Enum.TryParse<GameCondition>(condition, ignoreCase: true, out var parsedCond))
                    {
                        Console.WriteLine($"Invalid condition '{condition}'. Valid options: Mint, Good, Fair, Poor. Using 'Unknown' by default.");
                    }
                    else
                    {
                        parsedCondition = parsedCond;
                    }
                }

                // An edition that is null, empty or whitespace is saved as "Standard", and the
                // success message shows that effective value.
                var effectiveEdition = string.IsNullOrWhiteSpace(edition) ? "Standard" : edition;
                await shelfService.AddGameToShelfAsync(game, ownedPlatformId, ownedPlatformName, parsedMediaType, parsedMediaFormat, effectiveEdition, parsedCompleteness, parsedCondition);
                Console.WriteLine($"Game added successfully to '{ownedPlatformName}' ({parsedMediaType}, {effectiveEdition}).");

                if (coverArtCacheManager != null)
                {
                    var imageId = game.Cover?.Value?.ImageId;
                    if (!string.IsNullOrWhiteSpace(imageId))
                    {
                        // The returned task is discarded rather than awaited, so the command does
                        // not wait for caching and does not observe its outcome here. Caching is
                        // attempted only when a cache manager is supplied and the cover has a
                        // non-blank image id.
                        _ = coverArtCacheManager.CacheCoverArtAsync(imageId);
                    }
                }
            }
            catch (InvalidOperationException ex)
            {
                // InvalidOperationException messages are shown without logging. Any other
                // exception is also passed to CliErrorHandler.LogOnly before the same prefixed
                // message is printed.
                Console.WriteLine($"{ERROR_PREFIX}{ex.Message}");
            }
            catch (Exception ex)
            {
                CliErrorHandler.LogOnly(ex);
                Console.WriteLine($"{ERROR_PREFIX}{ex.Message}");
            }
        }

        /// <summary>
        /// The <c>shelf games add --custom</c> body -- a game entered by hand (no catalog entry), built with
        /// <see cref="ShelfGameMapper.FromCustom"/>. Every flag and <c>--set</c> token is validated before anything
        /// is saved; <c>--force</c> adds the game even when it looks like a duplicate.
        /// </summary>
        public static async Task AddCustomGameAsync(
            string name,
            string platform,
            string? mediaType,
            string? mediaFormat,
            string? completeness,
            string? condition,
            string[] setTokens,
            string edition,
            IShelfService shelfService,
            bool force)
        {
            const string ERROR_PREFIX = "Could not add game.  Reason:  ";

            // Every problem in this method, including a bad enum flag, is collected here and stops
            // the command. Nothing falls back to Unknown with a warning as it does in
            // AddResultGameToShelf.
            var errors = new List<string>();
            if (string.IsNullOrWhiteSpace(name))
            {
                errors.Add("--name is required with --custom.");
            }

            if (string.IsNullOrWhiteSpace(platform))
            {
                errors.Add("--platform is required with --custom.");
            }

            MediaType parsedMediaType = MediaType.Unknown;
            // The && short-circuits, so an empty flag never reaches TryParse and keeps Unknown.
            // When parsing fails, the out parameter receives the enum's default, but the recorded
            // error makes the method return before that value is used.
            if (!string.IsNullOrEmpty(mediaType) && !Enum.TryParse<MediaType>(mediaType, ignoreCase: true, out parsedMediaType))
            {
                errors.Add($"Invalid media type '{mediaType}'. Valid options: Unknown, Physical, Digital.");
            }

            MediaFormat parsedMediaFormat = MediaFormat.Unknown;
            if (!string.IsNullOrEmpty(mediaFormat) && !Enum.TryParse<MediaFormat>(mediaFormat, ignoreCase: true, out parsedMediaFormat))
            {
                errors.Add($"Invalid media format '{mediaFormat}'. Valid options: Cartridge, GameCard, CD, GdRom, DVD, GameCubeDisc, BluRay, UMD, SDCard, FloppyDisk, CassetteTape, Other.");
            }

            GameCompleteness parsedCompleteness = GameCompleteness.Unknown;
            if (!string.IsNullOrEmpty(completeness) && !Enum.TryParse<GameCompleteness>(completeness, ignoreCase: true, out parsedCompleteness))
            {
                errors.Add($"Invalid completeness '{completeness}'. Valid options: FactorySealed, CompleteInBox, GameOnly, GameAndBox, GameAndBooklet, Other.");
            }

            GameCondition parsedCondition = GameCondition.Unknown;
            if (!string.IsNullOrEmpty(condition) && !Enum.TryParse<GameCondition>(condition, ignoreCase: true, out parsedCondition))
            {
                errors.Add($"Invalid condition '{condition}'. Valid options: Mint, Good, Fair, Poor.");
            }

            // Per-property override parsing/validation up front (mirrors UpdateOwnedPlatformAsync above): each
            // --set token must be Field=Value and must be accepted on a disposable copy before anything is applied.
            var overrideSets = new List<(string Field, string Value)>();
            foreach (var token in setTokens)
            {
                int equals = token.IndexOf('=');
                if (equals <= 0)
                {
                    errors.Add($"Invalid --set token '{token}': expected Field=Value.");
                    continue;
                }

                overrideSets.Add((token.Substring(0, equals), token.Substring(equals + 1)));
            }

            // A scratch ShelfGame lets each override be trial-applied without building the real
            // game.
            var dryRun = new ShelfGame();
            foreach (var (field, value) in overrideSets)
            {
                // The ordinal comparison blocks only the exact text "Name", keeping --name as the
                // only source for the title. Other casings are passed on to TrySetOverride like
                // any other field.
                if (string.Equals(field, "Name", StringComparison.Ordinal))
                {
                    errors.Add("'Name' cannot be set with --set when adding a custom game; use --name instead.");
                }
                else if (!ShelfGameFieldOverrides.TrySetOverride(dryRun, field, value, out var error))
                {
                    errors.Add(error);
                }
            }

            if (errors.Count > 0)
            {
                foreach (var e in errors) Console.WriteLine($"Error: {e}");
                return;
            }

            var effectiveEdition = string.IsNullOrWhiteSpace(edition) ? "Standard" : edition;
            // The validated enum values and the effective edition go to the mapper, which builds
            // the entry without a catalog game.
            var shelfGame = ShelfGameMapper.FromCustom(name, platform, parsedMediaType, parsedMediaFormat, effectiveEdition, parsedCompleteness, parsedCondition);
            // Overrides are applied after FromCustom, so a --set token replaces whatever the
            // mapper put in that field. Results are ignored because each token already passed on
            // the scratch object.
            foreach (var (field, value) in overrideSets)
            {
                ShelfGameFieldOverrides.TrySetOverride(shelfGame, field, value, out _);
            }

            try
            {
                // force is passed through to the shelf service. Catch clauses are tried in order,
                // so PossibleDuplicateException is handled before the general
                // InvalidOperationException. Exceptions of other types propagate to the caller.
                await shelfService.AddCustomGameToShelfAsync(shelfGame, force);
                // The name and platform are read from the built shelfGame rather than from the
                // flags, so they reflect any mapping or override.
                Console.WriteLine($"Custom game '{shelfGame.Name}' added successfully to '{shelfGame.OwnedPlatformName}' ({parsedMediaType}, {effectiveEdition}).");
            }
            catch (PossibleDuplicateException ex)
            {
                Console.WriteLine($"{ex.Message} Re-run with --force to add it anyway.");
            }
            catch (InvalidOperationException ex)
            {
                Console.WriteLine($"{ERROR_PREFIX}{ex.Message}");
            }
        }
    }
}
