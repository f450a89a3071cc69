// Handlers from another version of the program, kept OUT OF THE BUILD (<Compile Remove> in
// AlbeRenCLI.csproj): they were written against an API that exists nowhere in this code base
// (ShelfGameFactory, ShelfGameFieldEditor, GameEnumNames, GameEnumParser, GameEdition,
// SessionState.Cache, IShelfService.AddToShelfAsync/AddCustomGameAsync). The commands call the
// current-API handlers instead: AddResultGameToShelf and AddCustomGameAsync (CommandHelper.PlatformEditAndGameAdd.cs)
// and ApplyShelfEditsAsync (CommandHelper.ShelfEdit.cs).
using AlbeRen.AlbeRenApp;
using AlbeRen.AlbeRenCLI;
using AlbeRen.AlbeRenServices;
using AlbeRen.AlbeRenServices.FieldEditing;
using AlbeRen.AlbeRenServices.Models;
using IGDB;
using IGDB.Models;

namespace AlbeRen.AlbeRenCLI.Utilities
{
  public static partial class CommandHelper
  {
    /// <summary>
    /// Handles the game add to shelf command execution.
    /// </summary>
    public static async Task HandleShelfAddCommand(
      IGameSearchService gameSearchService,
      IShelfService shelfService,
      long id,
      int resultNumber = 0,
      string? platform = null,
      string? mediaType = null,
      string? mediaFormat = null,
      SessionState? sessionState = null,
      CoverArtCacheManager? coverArtCacheManager = null,
      string? edition = null,
      string? completeness = null,
      string? condition = null)
    {
      IGDB.Models.Game? game = null;

      // First try to resolve from session cache (uses pre-selected release date entry)
      if (sessionState?.Cache.IsWarm == true &&
          sessionState.Cache.ResolveById(id) is { } cached &&
          (cached.SelectedReleaseDate is not null || cached.SelectedPlatformVersion is not null || cached.PlatformNames.Length > 0))
      {
        game = ShelfGameFactory.ToIgdbGame(cached);
      }
      else
      {
        // Fall back to IGDB API lookup
        game = await gameSearchService.FindGameByIdAsync(id);
      }

      if (game == null)
      {
        Console.WriteLine($"Game with ID {id} not found.");
        return;
      }

      // The result number and the optional media, edition, completeness and condition values are
      // passed through to the shelf service unchanged.
      var shelfEntry = await shelfService.AddToShelfAsync(game, resultNumber, platform, mediaType, mediaFormat, edition, completeness, condition);

      // Cover art is cached only after the service returns a new entry. A failed add caches
      // nothing.
      if (shelfEntry != null)
      {
        // Cache cover art after successful add
        if (coverArtCacheManager != null && game != null)
        {
          var works = shelfEntry != null
            ? new List<ShelfGame> { shelfEntry }
            : new List<ShelfGame>();

          var matchedEntry = works.FirstOrDefault();
          if (matchedEntry != null)
          {
            // CacheIfAbsentAsync is given both the new entry and the IGDB game the entry was built
            // from.
            await coverArtCacheManager.CacheIfAbsentAsync(matchedEntry, game);
          }
        }
      }
    }

    /// <summary>
    /// Handles <c>shelf add-custom</c> — creates a shelf entry for a game that has
    /// no IGDB counterpart (e.g. "Mario Kart Rush" on Nintendo Switch).
    /// </summary>
    public static async Task HandleShelfAddCustomCommand(
      IShelfService shelfService,
      string name,
      string platform,
      string mediaType,
      string mediaFormat,
      string? edition,
      string[] setTokens,
      bool force,
      string? completeness = null,
      string? condition = null)
    {
      // All validation, including what force overrides, is left to the shelf service.
      await shelfService.AddCustomGameAsync(name, platform, mediaType, mediaFormat, edition, setTokens, force, completeness, condition);
    }

    /// <summary>
    /// Main command handler for updating a shelf game via CLI.
    /// Follows the PlatformEditor pattern: loads the ShelfGame, validates it exists,
    /// applies only the provided fields, and saves via UpdateGameAsync.
    /// </summary>
    public static async Task HandleShelfEditCommand(
      IShelfService shelfService,
      long id,
      int? rating,
      PlayStatus? playStatus,
      string? notes,
      MediaType? mediaType,
      MediaFormat? mediaFormat,
      LoanStatus? loanStatus,
      long? ownedPlatformId,
      string[] setTokens,
      string[] resetFields,
      OwnershipStatus? ownership = null,
      string? dateAcquiredStr = null,
      decimal? price = null,
      string? edition = null,
      GameCompleteness? completeness = null,
      GameCondition? condition = null,
      TriviaCastEdit? triviaCast = null)
    {
      // Load the full shelf and find the target game
      var fullShelf = await shelfService.LoadShelfAsync();
      // The whole shelf is loaded and searched by shelf entry ID. This is the shelf ID, not the
      // IGDB game ID.
      var game = fullShelf.FirstOrDefault(g => g.Id == id);

      if (game == null)
      {
        Console.WriteLine($"✗ No shelf entry found with ID {id}. Use 'shelf get' to see your shelf IDs.");
        return;
      }

      // Apply --set fields for this game (only if entity ID matches this game)
      foreach (var token in setTokens)
      {
        // A token that fails to parse is reported and skipped. The remaining edits still run, and
        // the entry is still saved.
        if (!ShelfGameFieldEditor.TryParseSetToken(token, out int entityId, out string fieldName, out string valueStr, out string parseError))
        {
          Console.WriteLine($"✗ {parseError}");
          continue;
        }

        // One --set list can target several entries, so tokens for other IDs are ignored here
        // without any message.
        if (entityId != id)
        {
          continue; // Belongs to a different shelf entry
        }

        var desc = ShelfGameFieldEditor.ApplySetField(game, fieldName, valueStr);
        Console.WriteLine(desc);
      }

      // Apply --reset fields (comma-separated)
      foreach (var resetSpec in resetFields)
      {
        // Each --reset value may list several fields separated by commas. For example, "a,b"
        // resets two fields. The pieces are passed on without trimming.
        foreach (var field in resetSpec.Split(','))
        {
          var desc = ShelfGameFieldEditor.ApplyResetField(game, field);
          Console.WriteLine(desc);
        }
      }

      // Apply top-level filter flags via the static editor
      if (rating.HasValue || playStatus.HasValue || notes != null ||
          mediaType.HasValue || mediaFormat.HasValue || loanStatus.HasValue ||
          ownedPlatformId.HasValue)
      {
        ShelfGameFieldEditor.ApplyUpdates(game,
          rating: rating,
          playStatus: playStatus,
          notes: notes,
          mediaType: mediaType,
          mediaFormat: mediaFormat,
          loanStatus: loanStatus,
          ownedPlatformId: ownedPlatformId);
      }

      // Apply ownership-specific flags that ApplyUpdates doesn't handle
      if (ownership.HasValue)
      {
        game.Ownership = ownership.Value;
        Console.WriteLine($"  ownership → {GameEnumNames.OwnershipStatus(ownership.Value)}");
      }

      if (dateAcquiredStr != null)
      {
        // An unparseable date is reported but does not stop the save. The other edits are still
        // written and the date is left unchanged.
        if (DateTime.TryParse(dateAcquiredStr, out var parsedDate))
        {
          game.DateAcquired = parsedDate;
          Console.WriteLine($"  dateAcquired → {parsedDate:yyyy-MM-dd}");
        }
        else
        {
          Console.WriteLine($"✗ --date-acquired: '{dateAcquiredStr}' is not a valid date (use yyyy-MM-dd).");
        }
      }

      if (price.HasValue)
      {
        game.Price = price.Value;
        Console.WriteLine($"  price → {price.Value}");
      }

      if (edition != null)
      {
        // An invalid edition is reported and the stored edition is kept. The save still happens.
        if (GameEnumParser.TryParse<GameEdition>(edition, out var ed))
        {
          game.EditionType = ed;
          Console.WriteLine($"  editionType → {GameEnumNames.GameEdition(ed)}");
        }
        else
        {
          Console.WriteLine($"✗ --edition: '{edition}' is not a valid edition.  Valid: {string.Join(", ", GameEnumNames.GameEditionValues)}.");
        }
      }

      if (completeness.HasValue)
      {
        game.GameCompleteness = completeness.Value;
        Console.WriteLine($"  completeness → {GameEnumNames.GameCompleteness(completeness.Value)}");
      }

      if (condition.HasValue)
      {
        game.GameCondition = condition.Value;
        Console.WriteLine($"  condition → {GameEnumNames.GameCondition(condition.Value)}");
      }

      // Apply trivia / cast add|remove|clear. This is list editing, so it lives here
      // on the CLI's full-list path rather than in the shared single-value editor.
      if (triviaCast?.HasChanges == true)
      {
        var errs = new List<string>();
        // This is the only edit that aborts the whole command. Because the return comes before
        // UpdateGameAsync, changes already applied to the in-memory entry above are not saved
        // either.
        if (!ApplyTriviaCastEdit(game, triviaCast, errs))
        {
          foreach (var e in errs)
          {
            Console.WriteLine($"✗ {e}");
          }
          return;   // No valid changes were saved
        }
        // The counts printed here are the counts requested. A repeated removal number is counted
        // twice even though it removes one item.
        if (triviaCast.ClearTrivia) { Console.WriteLine("  trivia → (cleared)"); }
        else if (triviaCast.RemoveTrivia.Length > 0) { Console.WriteLine($"  trivia → removed {triviaCast.RemoveTrivia.Length}"); }
        if (triviaCast.AddTrivia.Count > 0) { Console.WriteLine($"  trivia → added {triviaCast.AddTrivia.Count}"); }
        if (triviaCast.ClearCast) { Console.WriteLine("  cast → (cleared)"); }
        else if (triviaCast.RemoveCast.Length > 0) { Console.WriteLine($"  cast → removed {triviaCast.RemoveCast.Length}"); }
        if (triviaCast.AddCast.Count > 0) { Console.WriteLine($"  cast → added {triviaCast.AddCast.Count}"); }
      }

      // Save the updated game
      game.UpdatedAt = DateTime.UtcNow;
      await shelfService.UpdateGameAsync(game);
      Console.WriteLine($"✓ Updated shelf entry ID {id} ({game.EffectiveName}).");
    }
  }
}
