/*
 * Prints IGDB game and platform data to the console and edits shelf entries. Game and platform
 * details print as label/value lines, and a platform summary prints as a table through
 * TableRenderer. ApplyTriviaCastEdit checks every removal number and every addition before it
 * changes anything, adds each problem to a list the caller passes in, and returns false if there
 * were any. The artwork handlers each load the shelf through IShelfService, find the entry by Id,
 * change it in memory and save it with UpdateGameAsync.
 */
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
    /// Displays game details in a formatted view only.
    /// </summary>
    private static void DisplayGameDetails(Game game)
    {
      // Dates print as year-month-day, and a missing first release date prints "N/A".
      string releaseDate =
        game.FirstReleaseDate.HasValue
          ? game.FirstReleaseDate.Value.ToString("yyyy-MM-dd")
          : "N/A";
      string? coverImageId =
        game.Cover?.Value?.ImageId;
      // "https:" is put in front of the URL that ImageHelper returns, so that URL is expected to
      // start with "//". With no cover image ID the line shows "N/A".
      string artwork =
        !string.IsNullOrEmpty(coverImageId)
          ? "https:" + ImageHelper.GetImageUrl(coverImageId, ImageSize.CoverBig, false)
          : "N/A";
      string platforms =
        BuildPlatformsString(game.Platforms?.Values);
      // A null collection joins to an empty string, and the Genres line turns that into "N/A".
      // Themes, modes, perspectives and similar games follow the same pattern.
      string genres =
        string.Join(" | ", (game.Genres?.Values is null)
          ? Enumerable.Empty<string>()
          : game.Genres.Values
            .Select(g => g.Name));
      // Only the first company flagged as developer is shown. The "== true" test also skips
      // entries whose nullable flag is null. The publisher lookup works the same way.
      string? dev =
        game.InvolvedCompanies?.Values
          ?.FirstOrDefault(ic => ic.Developer == true)?.Company?.Value?.Name ?? "N/A";
      string? pub =
        game.InvolvedCompanies?.Values
          ?.FirstOrDefault(ic => ic.Publisher == true)?.Company?.Value?.Name ?? "N/A";
      string themes =
        string.Join(" | ", (game.Themes?.Values is null)
          ? Enumerable.Empty<string>()
          : game.Themes.Values
            .Select(t => t.Name));
      string modes =
        string.Join(" | ", (game.GameModes?.Values is null)
          ? Enumerable.Empty<string>()
          : game.GameModes.Values
            .Select(gm => gm.Name));
      string perspectives =
        string.Join(" | ", (game.PlayerPerspectives?.Values is null)
          ? Enumerable.Empty<string>()
          : game.PlayerPerspectives.Values
            .Select(pp => pp.Name));
      // Only a count of the screenshots is shown, not their images.
      int screenshots =
        game.Screenshots?.Values?.Count() ?? 0;
      // Videos with an empty VideoId are dropped. Each remaining ID becomes a YouTube watch link.
      var videosList =
        game.Videos?.Values?.Where(v => !string.IsNullOrEmpty(v.VideoId))
          .Select(v => $"https://youtube.com/watch?v={v.VideoId}")
          .ToList() ?? new List<string>();
      string similarGames =
        string.Join(" | ", (game.SimilarGames?.Values is null)
          ? Enumerable.Empty<string>()
          : game.SimilarGames.Values
            .Select(sg => sg.Name));
      // An entry is kept if it has a platform name, a date or human-readable text. Missing parts
      // fall back to "Unknown" and "TBA".
      var releaseDatesList =
        game.ReleaseDates?.Values?.Where(rd =>
          rd.Platform?.Value?.Name != null || rd.Date != null || rd.Human != null)
            .Select(rd =>
            {
              var platform = rd.Platform?.Value?.Name ?? "Unknown";
              // Date takes priority over Human. For example, an entry with no platform and only
              // Human text "Early Access" prints "Unknown: Early Access".
              var date = rd.Date?.ToString("yyyy-MM-dd") ?? rd.Human ?? "TBA";
              return $"{platform}: {date}";
            })
            .ToList() ?? new List<string>();

      // Each label is padded to 20 characters, left-aligned, so the colons line up.
      Console.WriteLine($"{"Game ID",-20} : {game.Id}");
      Console.WriteLine($"{"Name",-20} : {game.Name}");
      Console.WriteLine($"{"Released On",-20} : {releaseDate}");
      Console.WriteLine($"{"Artwork link",-20} : {artwork}");
      Console.WriteLine($"{"Genres",-20} : {(string.IsNullOrEmpty(genres) ? "N/A" : genres)}");
      Console.WriteLine($"{"Platform(s)",-20} : {platforms}");
      Console.WriteLine($"{"Developer",-20} : {dev}");
      Console.WriteLine($"{"Publisher",-20} : {pub}");
      Console.WriteLine($"{"Themes",-20} : {(string.IsNullOrEmpty(themes) ? "N/A" : themes)}");
      Console.WriteLine($"{"Game Modes",-20} : {(string.IsNullOrEmpty(modes) ? "N/A" : modes)}");
      Console.WriteLine($"{"Perspectives",-20} : {(string.IsNullOrEmpty(perspectives) ? "N/A" : perspectives)}");
      Console.WriteLine($"{"Summary",-20} : {game.Summary}");
      Console.WriteLine($"{"Screenshots",-20} : {screenshots} available");
      Console.WriteLine($"{"Videos",-20} : {(videosList.Count > 0 ? string.Join(", ", videosList) : "N/A")}");
      Console.WriteLine($"{"Similar Games",-20} : {(string.IsNullOrEmpty(similarGames) ? "N/A" : similarGames)}");
      if (releaseDatesList.Count > 0)
      {
        Console.WriteLine($"{"Release Dates",-20} :");
        foreach (var rd in releaseDatesList)
        {
          // Twenty spaces plus three more match the width of the padded label and " : ". This puts
          // each release date under the value column.
          Console.WriteLine($"{"",20}   {rd}");
        }
      }
      else
      {
        Console.WriteLine($"{"Release Dates",-20} : N/A");
      }
      Console.WriteLine($"{"IGDB URL",-20} : {game.Url}");
    }

    /// <summary>
    /// Handles the platform search by ID command execution.
    /// </summary>
    public static async Task HandleSearchPlatformByIdCommand(
      IPlatformSearchService platformSearchService,
      long id,
      OutputFormat output)
    {
      // A null result means no platform with this ID exists.
      var platform = await platformSearchService.SearchPlatformByIdAsync(id);
      if (platform == null)
      {
        Console.WriteLine($"Platform with ID {id} not found.");
        return;
      }

      var consoleWidth = GetConsoleWidth();
      // The single platform is wrapped in an array so both output formats can go through
      // DisplayPlatforms.
      DisplayPlatforms(new[] { platform }, output, consoleWidth);
    }

    /// <summary>
    /// Displays platforms in a formatted table with proper column widths.
    /// </summary>
    /// <param name="platforms">Array of platforms to display.</param>
    /// <param name="output">Output format (summary or details).</param>
    /// <param name="consoleWidth">
    /// The console width used by the table layout. Defaults to 80 so callers
    /// (e.g. tests) that don't capture it produce a stable, deterministic layout.
    /// </param>
    public static void DisplayPlatforms(Platform[] platforms, OutputFormat output, int consoleWidth = 80)
    {
      if (output == OutputFormat.Details)
      {
        foreach (var platform in platforms)
        {
          DisplayPlatformDetails(platform);
          // This prints a blank line between detail blocks but not after the last one.
          if (platform != platforms.Last())
          {
            Console.WriteLine();
          }
        }
        return;
      }

      if (output == OutputFormat.Summary)
      {
        // Each column carries an alignment and a Priority value, and both are passed to
        // TableRenderer.
        var columns = new[]
        {
          new TableRenderer.Column("Platform ID", RightAlign: true,  Priority: 9),
          new TableRenderer.Column("Version ID",  RightAlign: true,  Priority: 7),
          new TableRenderer.Column("Name",        RightAlign: false, Priority: 8),
          new TableRenderer.Column("Generation",  RightAlign: true,  Priority: 3)
        };

        var rows = new List<string[]>();
        foreach (var platform in platforms)
        {
          // Versions are sorted by name, and each one gets its own row. A platform with three
          // versions gives three rows that share its Platform ID and Generation, with the version
          // name in the Name column.
          var versions = platform.Versions?.Values
            ?.OrderBy(v => v.Name)
            .ToList();

          if (versions != null && versions.Count > 0)
          {
            foreach (var version in versions)
            {
              rows.Add(new[] {
                platform.Id.ToString(),
                version.Id.ToString(),
                version.Name ?? "",
                platform.Generation?.ToString() ?? ""
              });
            }
          }
          else
          {
            // A platform without versions gets one row, with "-" as the version ID and the
            // platform's own name.
            rows.Add(new[] {
              platform.Id.ToString(),
              "-",
              platform.Name ?? "",
              platform.Generation?.ToString() ?? ""
            });
          }
        }

        TableRenderer.Write(columns, rows, consoleWidth);
        return;
      }
      // This message is reached for any OutputFormat other than Details or Summary.
      Console.WriteLine($"Invalid output format.  Supported values are:  'summary' or 'details'.");
    }

    /// <summary>
    /// Displays platform details in a formatted view.
    /// </summary>
    public static void DisplayPlatformDetails(Platform platform)
    {
      var logoImageId = platform.PlatformLogo?.Value?.ImageId;
      var logo = !string.IsNullOrEmpty(logoImageId) ? "https:" + ImageHelper.GetImageUrl(logoImageId, ImageSize.CoverBig, false) : "N/A";

      string? summary = platform.Summary;
      // If the platform's own summary is blank, the first non-blank version summary is used
      // instead. Versions are taken in their stored order, not sorted.
      if (string.IsNullOrWhiteSpace(summary) && platform.Versions?.Values != null)
      {
        summary = platform.Versions.Values
          .Select(v => v.Summary)
          .FirstOrDefault(s => !string.IsNullOrWhiteSpace(s));
      }

      Console.WriteLine($"{"Platform ID",-20} : {platform.Id}");
      Console.WriteLine($"{"Name",-20} : {platform.Name}");
      Console.WriteLine($"{"Abbreviation",-20} : {platform.Abbreviation}");
      Console.WriteLine($"{"Alternative Name",-20} : {platform.AlternativeName}");
      Console.WriteLine($"{"Generation",-20} : {platform.Generation}");
      Console.WriteLine($"{"Summary",-20} : {summary}");
      Console.WriteLine($"{"Logo",-20} : {logo}");
      Console.WriteLine($"{"IGDB URL",-20} : {platform.Url}");
      var versions = platform.Versions?.Values;
      if (versions != null && versions.Any())
      {
        Console.WriteLine($"{"Versions",-20} :");
        foreach (var version in versions.OrderBy(v => v.Name))
        {
          // Version IDs are right-aligned in six characters. The hint after the list shows the
          // command that takes these IDs.
          Console.WriteLine($"  [{version.Id,6}]  {version.Name}");
        }
        Console.WriteLine($"  Use: shelf platforms add --id {platform.Id} --version-id <VERSION_ID>");
      }
    }

    /// <summary>
    /// The service's boolean result decides which message prints. False covers an ID that doesn't
    /// match any entry.
    /// </summary>
    public static async Task HandleShelfRemoveCommand(
      IShelfService shelfService,
      long id)
    {
      Console.WriteLine($"Removing shelf entry ID {id} from your shelf.");
      bool success = await shelfService.RemoveGameFromShelfAsync(id);

      if (success)
      {
        Console.WriteLine("Game successfully removed.");
      }
      else
      {
        Console.WriteLine("Game could not be removed.  Please check that the shelf ID is correct and the entry exists.");
      }
    }

    /// <summary>
    /// Applies the trivia/cast add/remove/clear ops to a shelf game's lists. Returns
    /// false (with errors accumulated) if any reference is out of range.
    /// </summary>
    private static bool ApplyTriviaCastEdit(ShelfGame game, TriviaCastEdit edit, List<string> errors)
    {
      // The caller's list may already hold errors, so only errors added after this count show that
      // this call failed.
      int before = errors.Count;

      // Trivia and cast are read in the order GameTriviaCastEditing gives them. The 1-based
      // numbers in the edit refer to that order.
      var trivia = GameTriviaCastEditing.OrderedTrivia(game);
      var cast = GameTriviaCastEditing.OrderedCast(game);

      // Validate removal references against the current order before mutating.
      foreach (int n in edit.RemoveTrivia)
      {
        // When the same edit also clears the list, removal numbers are not checked, because
        // clearing removes everything anyway.
        if (!edit.ClearTrivia)
        {
          if (n < 1 || n > trivia.Count)
          {
            errors.Add($"--remove-trivia {n}: this game has {trivia.Count} trivia item(s).");
          }
        }
      }
      foreach (int n in edit.RemoveCast)
      {
        if (!edit.ClearCast)
        {
          if (n < 1 || n > cast.Count)
          {
            // The message uses "entry" or "entries" depending on the current cast count.
            errors.Add($"--remove-cast {n}: this game has {cast.Count} cast entr{(cast.Count == 1 ? "y" : "ies")}.");
          }
        }
      }

      // Parse additions up front so a bad token fails before anything is changed.
      var castToAdd = new List<(string Actor, string Character)>();
      foreach (var token in edit.AddCast)
      {
        // TryParseCastToken returns either an actor and character pair or an error message, which
        // is collected.
        if (GameTriviaCastEditing.TryParseCastToken(token, out string actor, out string character, out string error))
        {
          castToAdd.Add((actor, character));
        }
        else
        {
          errors.Add(error);
        }
      }
      var triviaToAdd = new List<string>();
      foreach (var t in edit.AddTrivia)
      {
        if (string.IsNullOrWhiteSpace(t))
        {
          errors.Add("--add-trivia: trivia text must not be blank.");
        }
        else
        {
          // Blank trivia is rejected, and kept trivia is stored with surrounding whitespace
          // trimmed.
          triviaToAdd.Add(t.Trim());
        }
      }

      // Any error stops the method here, before any list is changed. The caller gets every problem
      // at once.
      if (errors.Count > before)
      {
        return false;
      }

      if (edit.ClearTrivia)
      {
        trivia.Clear();
      }
      else if (edit.RemoveTrivia.Length > 0)
      {
        // Positions are matched against the list as it was before any removal, so removals in one
        // edit don't shift each other. For example, removing 1 and 3 from [a,b,c,d] leaves [b,d].
        // A repeated number has no extra effect.
        trivia = trivia.Where((_, i) => !edit.RemoveTrivia.Contains(i + 1)).ToList();
      }
      if (edit.ClearCast)
      {
        cast.Clear();
      }
      else if (edit.RemoveCast.Length > 0)
      {
        cast = cast.Where((_, i) => !edit.RemoveCast.Contains(i + 1)).ToList();
      }

      // Additions are appended after removals, so new items go at the end and no removal number
      // can point at them.
      trivia.AddRange(triviaToAdd.Select(t => new GameTrivia { Text = t }));
      cast.AddRange(castToAdd.Select(c => new GameVoiceActor { ActorName = c.Actor, CharacterName = c.Character }));

      // The edited lists are assigned back to the game and then passed to
      // GameTriviaCastEditing.Normalize.
      game.Trivia = trivia;
      game.VoiceActors = cast;
      GameTriviaCastEditing.Normalize(game);
      return true;
    }

    /// <summary>
    /// Handles <c>shelf artwork set</c>. Copies the image at <paramref name="path"/> into the
    /// managed cover art cache and points the shelf entry at the managed copy.
    /// </summary>
    public static async Task HandleShelfArtworkSetCommand(
      IShelfService shelfService,
      long id,
      string path,
      CoverArtCacheManager? coverArtCacheManager = null)
    {
      // The file check runs first, so a bad path fails before the shelf is loaded.
      if (!File.Exists(path))
      {
        Console.WriteLine($"✗ File not found: {path}");
        return;
      }

      var shelf = await shelfService.LoadShelfAsync();
      var game = shelf.FirstOrDefault(g => g.Id == id);

      if (game == null)
      {
        Console.WriteLine($"✗ No shelf entry found with ID {id}. Use 'shelf get' to see your shelf IDs.");
        return;
      }

      // With a cache manager, the path of the imported copy is stored. Without one, or if the
      // import returns null, the path as given is stored.
      game.CustomArtworkPath = coverArtCacheManager?.ImportCustomCover(path) ?? path;
      // Both the flag and the path are set. The show command needs both before it reports custom
      // artwork.
      game.UseCustomArtwork = true;
      await shelfService.UpdateGameAsync(game);
      Console.WriteLine($"✓ Custom artwork set for \"{game.EffectiveName}\" ({game.OwnedPlatformName ?? "Unknown"}).");
    }

    /// <summary>
    /// Handles <c>shelf artwork remove</c>. Clears the custom artwork reference so IGDB
    /// cover art is used on the next sync.
    /// </summary>
    public static async Task HandleShelfArtworkRemoveCommand(
      IShelfService shelfService,
      long id)
    {
      var shelf = await shelfService.LoadShelfAsync();
      var game = shelf.FirstOrDefault(g => g.Id == id);

      if (game == null)
      {
        Console.WriteLine($"✗ No shelf entry found with ID {id}. Use 'shelf get' to see your shelf IDs.");
        return;
      }

      // Clearing both the path and the flag makes the show command report IGDB artwork.
      game.CustomArtworkPath = null;
      game.UseCustomArtwork = false;
      await shelfService.UpdateGameAsync(game);
      Console.WriteLine($"✓ Custom artwork removed for \"{game.EffectiveName}\". IGDB cover art will be used.");
    }

    /// <summary>
    /// Handles <c>shelf artwork show</c>. Displays the current artwork state of a shelf entry.
    /// </summary>
    public static async Task HandleShelfArtworkShowCommand(
      IShelfService shelfService,
      long id)
    {
      var shelf = await shelfService.LoadShelfAsync();
      var game = shelf.FirstOrDefault(g => g.Id == id);

      if (game == null)
      {
        Console.WriteLine($"✗ No shelf entry found with ID {id}. Use 'shelf get' to see your shelf IDs.");
        return;
      }

      Console.WriteLine($"Game    : {game.EffectiveName} ({game.OwnedPlatformName ?? "Unknown"})");

      // Custom artwork is reported only when the flag is set and a path is present. Any other
      // combination counts as IGDB artwork.
      if (game.UseCustomArtwork && !string.IsNullOrEmpty(game.CustomArtworkPath))
      {
        Console.WriteLine($"Artwork : Custom — {game.CustomArtworkPath}");
      }
      else
      {
        Console.WriteLine("Artwork : IGDB (no custom artwork set)");
      }
    }
  }
}
