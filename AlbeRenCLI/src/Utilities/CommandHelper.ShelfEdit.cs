/*
 * Applies a set of optional edits to one shelf game and saves it. It loads the game, then checks
 * every input and collects all problems into one list. If any problem is found it prints them all
 * and returns without changing the game. Otherwise it copies each supplied option onto the game
 * and tracks whether anything changed. Last, it applies the `--set`/`--reset-field` overrides,
 * syncs the denormalized fields and persists the game.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AlbeRen.AlbeRenServices;
using AlbeRen.AlbeRenServices.FieldEditing;
using AlbeRen.AlbeRenServices.Models;

namespace AlbeRen.AlbeRenCLI.Utilities;

/// <summary>
/// Shared CLI helpers used across multiple commands/modules.
/// </summary>
public static partial class CommandHelper
{
    /// <summary>
    /// Applies the field-level edit options plus the optional owned-platform re-pick to a shelf
    /// item and persists it.
    /// </summary>
    public static async Task ApplyShelfEditsAsync(
        IShelfService shelfService,
        long id,
        int? rating,
        string[] setTokens,
        string[] resetFields,
        TriviaCastEdit? triviaCast = null,
        PlayStatus? playStatus = null,
        string? notes = null,
        MediaType? mediaType = null,
        MediaFormat? mediaFormat = null,
        GameCompleteness? completeness = null,
        GameCondition? condition = null,
        LoanStatus? loanStatus = null,
        long? ownedPlatformId = null,
        OwnershipStatus? ownership = null,
        string? dateAcquiredStr = null,
        decimal? price = null,
        string? edition = null)
    {
        // An unknown ID only prints a message and returns, so no validation or output for the
        // other options happens.
        var game = await shelfService.GetByIdAsync(id);
        if (game is null)
        {
            Console.WriteLine($"Game with shelf ID {id} was not found on your shelf.");
            return;
        }

        var errors = new List<string>();
        // The accepted range is 1 to 10 inclusive, so 0 and 11 are both reported.
        if (rating.HasValue && (rating.Value < 1 || rating.Value > 10))
            errors.Add("--rating must be between 1 and 10.");

        var sets = new List<(string Field, string Value)>();
        foreach (var token in setTokens)
        {
            var eq = token.IndexOf('=');
            // A result of -1 (no '=') or 0 (empty field name, as in "=x") is rejected. "Title=" is
            // accepted and gives an empty value.
            if (eq <= 0)
            {
                errors.Add($"Invalid --set token '{token}': expected Field=Value.");
                continue;
            }

            // For "Title=Foo", eq is 5, which gives the field "Title" and the value "Foo". Only
            // the first '=' splits the token, so the value may contain more '='.
            sets.Add((token[..eq], token[(eq + 1)..]));
        }

        // Validate --set / --reset-field tokens against a scratch instance so a bad token
        // fails the whole command before anything is written.
        var probe = new ShelfGame();
        foreach (var (field, value) in sets)
            if (!ShelfGameFieldOverrides.TrySetOverride(probe, field, value, out var probeError))
                errors.Add(probeError!);

        foreach (var name in resetFields)
            if (!ShelfGameFieldOverrides.TryRevertField(probe, name))
                errors.Add($"'{name}' is not an editable field. Valid fields: {string.Join(", ", ShelfGameFieldOverrides.FieldNames)}.");

        bool hasTriviaCastEdits = false;
        // A true result from the trivia/cast edit counts as a change below. Its own problems go
        // into the same error list.
        if (triviaCast is not null && triviaCast.HasEdits)
            hasTriviaCastEdits = ApplyTriviaCastEdit(game, triviaCast, errors);

        ShelfGameMapper.PlatformEntry? repick = null;
        if (ownedPlatformId.HasValue)
        {
            // The chosen platform must be one of the entries stored in the game's PlatformsJson.
            // The matched entry supplies both the ID and the name assigned later.
            repick = ShelfGameMapper.DeserializePlatformEntries(game.PlatformsJson).FirstOrDefault(p => p.Id == ownedPlatformId.Value);
            if (repick is null)
                errors.Add($"Platform ID {ownedPlatformId.Value} is not one of '{game.EffectiveName}'s Available On platforms.");
        }

        if (errors.Count > 0)
        {
            foreach (var e in errors) Console.WriteLine($"Error: {e}");
            return;
        }

        // Overrides and resets have not been applied yet, but their presence alone already counts
        // as a change.
        bool changed = sets.Count > 0 || resetFields.Length > 0 || hasTriviaCastEdits;
        if (rating.HasValue) { game.UserRating = rating; changed = true; }
        if (playStatus.HasValue) { game.PlayStatus = playStatus.Value; changed = true; }
        if (notes is not null) { game.PersonalNotes = notes; changed = true; }
        if (mediaType.HasValue) { game.MediaType = mediaType.Value; changed = true; }
        if (mediaFormat.HasValue) { game.MediaFormat = mediaFormat.Value; changed = true; }
        if (completeness.HasValue) { game.Completeness = completeness.Value; changed = true; }
        if (condition.HasValue) { game.Condition = condition.Value; changed = true; }
        if (loanStatus.HasValue) { game.LoanStatus = loanStatus.Value; changed = true; }
        if (repick is not null) { game.OwnedPlatformId = repick.Id; game.OwnedPlatformName = repick.Name; changed = true; }
        if (ownership.HasValue) { game.OwnershipStatus = ownership.Value; changed = true; }
        if (dateAcquiredStr is not null)
        {
            // An unparseable date only prints a message. It does not set changed, and the other
            // edits still proceed.
            if (DateTimeOffset.TryParse(dateAcquiredStr, out var parsed))
            {
                game.DateAcquired = parsed;
                changed = true;
            }
            else
            {
                Console.WriteLine($"Invalid date format: {dateAcquiredStr}");
            }
        }
        if (price.HasValue) { game.PurchasePrice = price.Value; changed = true; }
        // A blank or whitespace-only edition is stored as "Standard".
        if (edition is not null) { game.Edition = string.IsNullOrWhiteSpace(edition) ? "Standard" : edition; changed = true; }

        if (!changed)
        {
            Console.WriteLine("No changes specified.");
            return;
        }

        // The results are discarded because these same tokens already passed on the probe
        // instance.
        foreach (var (field, value) in sets)
            ShelfGameFieldOverrides.TrySetOverride(game, field, value, out _);
        foreach (var name in resetFields)
            ShelfGameFieldOverrides.TryRevertField(game, name);
        ShelfGameFieldOverrides.SyncDenormalizedFields(game);

        await shelfService.UpdateGameAsync(game);
        Console.WriteLine($"Updated '{game.EffectiveName}'.");
    }
}
