/*
 * Drives the `shelf games` commands end to end by running the built CLI against a per-test home
 * directory. Each test checks both the printed messages and what the shelf database holds
 * afterwards. RunCli runs one command per process, while Repl feeds several lines to one session,
 * so a search result can be picked by number in a later line. The shelf IDs used by edit, remove
 * and artwork follow insertion order: the first game added is ID 1, the next ID 2. ShelfAsync
 * reopens the database after the CLI has exited.
 */
using AlbeRen.AlbeRenServices;
using AlbeRen.AlbeRenServices.Models;

namespace AlbeRen.Tests;

/// <summary>The `shelf games` jobs, run as the built CLI against the IGDB stand-in.</summary>
public class CliShelfGamesTests
{
    /// <summary>
    /// Opens the home's shelf database and disposes the context before returning, so each call
    /// reads the stored state afresh.
    /// </summary>
    private static async Task<List<ShelfGame>> ShelfAsync(string home)
    {
        using var context = await TestSupport.OpenShelfOfAsync(home);
        return await new ShelfRepository(context).GetAllAsync();
    }

    [Fact]
    public async Task Add_ByIdOrSearchResult_CachesTheCover_AndRefusesTheSameCopyTwice()
    {
        var home = TestSupport.NewHome();
        // This argument list is run twice; the second run must be refused as the same copy (same
        // game, platform, media type and edition).
        string[] zelda = ["shelf", "games", "add", "--id", "1029", "-p", "Nintendo 64", "-m", "Physical", "-f", "Cartridge",
            "--completeness", "CompleteInBox", "--condition", "Good", "-e", "Collector's"];

        Assert.Contains("Game added successfully to 'Nintendo 64' (Physical, Collector's).", TestSupport.RunCli(home, zelda).Output);
        // Adding by IGDB ID also writes the game's cover into artwork/igdb under the app-data
        // folder.
        Assert.True(File.Exists(Path.Combine(TestSupport.AppDataDir(home), "artwork", "igdb", "cothe-le1029.jpg")));
        // One REPL session remembers the search results, so --result 1 picks the first hit.
        // --result 4 fails because that search returned one result. With -m and -e omitted, the
        // copy is stored as Unknown media and Standard edition.
        var repl = TestSupport.Repl(home, "search games -n chrono", "shelf games add --result 1 -p PlayStation", "shelf games add --result 4");
        Assert.Contains("Game added successfully to 'PlayStation' (Unknown, Standard).", repl);
        Assert.Contains("Result 4 is out of range. (Results: 1)", repl);
        Assert.Contains("This game is already on your shelf for the platform 'Nintendo 64' with media type 'Physical' and edition 'Collector's'.",
            TestSupport.RunCli(home, zelda).Output);
        // Without -p, a game on several platforms is not added, and the CLI reports the ambiguity.
        Assert.Contains("has multiple platforms", TestSupport.RunCli(home, ["shelf", "games", "add", "--id", "1029"]).Output);

        var shelf = await ShelfAsync(home);
        Assert.Equal(2, shelf.Count);
        var copy = shelf.Single(g => g.IgdbId == 1029);
        // The option words are parsed into enums, and "Nintendo 64" resolves to owned platform ID
        // 4.
        Assert.Equal((4L, MediaFormat.Cartridge, GameCompleteness.CompleteInBox, GameCondition.Good),
            (copy.OwnedPlatformId, copy.MediaFormat, copy.Completeness, copy.Condition));
        // The stored release date follows the platform chosen for the copy, so the game added
        // through the search result carries its 1999 PlayStation date.
        Assert.Equal(1999, shelf.Single(g => g.IgdbId == 20).FirstReleaseDate!.Value.Year);   // the PlayStation release
    }

    [Fact]
    public async Task AddCustom_RefusesAnExactRepeat_AndAsksForForceOnAnotherMediaType()
    {
        var home = TestSupport.NewHome();
        // Custom games have no IGDB ID, so repeats are judged by name, platform, media type and
        // edition.
        string[] custom = ["shelf", "games", "add", "--custom", "--name", "Homebrew Quest", "--platform", "Nintendo 64"];

        Assert.Contains("Custom game 'Homebrew Quest' added successfully to 'Nintendo 64' (Physical, Standard).",
            TestSupport.RunCli(home, [.. custom, "-m", "Physical", "--set", "Developer=Me"]).Output);
        // An exact repeat is refused outright. A different media type only warns and asks for
        // --force, and with --force a second copy is added.
        Assert.Contains("A custom game named 'Homebrew Quest' is already on your shelf",
            TestSupport.RunCli(home, [.. custom, "-m", "Physical"]).Output);
        Assert.Contains("with media type 'Physical' and edition 'Standard'. Re-run with --force to add it anyway.",
            TestSupport.RunCli(home, [.. custom, "-m", "Digital"]).Output);
        Assert.Contains("added successfully", TestSupport.RunCli(home, [.. custom, "-m", "Digital", "--force"]).Output);
        // A blank name counts as missing, and Name cannot be set through --set on a custom add.
        // Both errors come from this one run.
        var errors = TestSupport.RunCli(home, ["shelf", "games", "add", "--custom", "--name", " ", "--platform", "PC", "--set", "Name=x"]).Output;
        Assert.Contains("--name is required with --custom.", errors);
        Assert.Contains("'Name' cannot be set with --set", errors);

        var shelf = await ShelfAsync(home);
        // Exactly two rows remain, because the refused attempts wrote nothing. --set Developer=Me
        // is stored as the first copy's developer override.
        Assert.Equal([MediaType.Physical, MediaType.Digital], shelf.Select(g => g.MediaType).Order());
        Assert.All(shelf, g => Assert.True(g.IsCustomGame));
        Assert.Equal("Me", shelf.Single(g => g.MediaType == MediaType.Physical).DeveloperOverride);
    }

    [Fact]
    public void Get_FiltersSortsPagesAndShowsOneGamesDetails()
    {
        var home = TestSupport.NewHome();
        // Three games are added in order, so they become shelf IDs 1, 2 and 3. The edits give IDs
        // 1 and 2 ratings, prices and other fields to filter on.
        TestSupport.Repl(home,
            "shelf games add --id 1029 -p \"Nintendo 64\" -m Physical",
            "shelf games add --id 20 -p PlayStation -m Physical",
            "shelf games add --id 26758 -m Digital",
            "shelf games edit --id 1 --rating 9 --price 45 --set \"Summary=Boxed copy\" --add-trivia \"First 3D Zelda\" --add-cast \"Fujiko Takimoto=Young Link\"",
            "shelf games edit --id 2 --rating 7 --price 20 -w Wishlist --date-acquired 2021-05-01");

        // The genre filter matches part of a genre name ("role"). Sorted by rating descending,
        // Zelda (9) comes before Chrono Trigger (7), and the third game does not match.
        var rpgs = TestSupport.RunCli(home, ["shelf", "games", "get", "--genre", "role", "-s", "rating", "--sort-dir", "desc"]).Output;
        Assert.True(rpgs.IndexOf("The Legend of Zelda", StringComparison.Ordinal) < rpgs.IndexOf("Chrono Trigger", StringComparison.Ordinal));
        Assert.DoesNotContain("Super Mario Odyssey", rpgs);
        // All filters must hold together: price at most 30, wishlist status, release year from
        // 1995, and acquired on or after 2021-01-01. Only Chrono Trigger meets them.
        var cheap = TestSupport.RunCli(home, ["shelf", "games", "get", "--max-price", "30", "-w", "Wishlist", "--year-from", "1995", "--date-acquired-from", "2021-01-01"]).Output;
        Assert.Contains("Chrono Trigger", cheap);
        Assert.DoesNotContain("Zelda", cheap);
        // An empty result prints a message rather than an empty table.
        Assert.Contains("No matches found.", TestSupport.RunCli(home, ["shelf", "games", "get", "--platform", "switch", "-m", "Physical"]).Output);
        // -l caps the rows printed, and the footer reports how many of the total are shown.
        Assert.Contains("Showing 1 of 3.", TestSupport.RunCli(home, ["shelf", "games", "get", "-s", "release-date", "-l", "1"]).Output);

        // Details show an override in place of the IGDB value (Summary) and the IGDB value where
        // none is set (Developer). Trivia and cast are listed numbered from 1.
        var details = TestSupport.RunCli(home, ["shelf", "games", "get", "--id", "1", "-o", "Details"]).Output;
        Assert.Contains("Summary              : Boxed copy", details);
        Assert.Contains("Developer            : Nintendo EAD", details);
        Assert.Contains("1. First 3D Zelda", details);
        Assert.Contains("1. Fujiko Takimoto as Young Link", details);
        Assert.Contains("No game found on your shelf with ID 42.", TestSupport.RunCli(home, ["shelf", "games", "get", "--id", "42"]).Output);
    }

    [Fact]
    public async Task Remove_DeletesTheCopy_AndReportsAnUnknownId()
    {
        var home = TestSupport.NewHome();
        // The add succeeds without -p, and the copy gets shelf ID 1.
        TestSupport.RunCli(home, ["shelf", "games", "add", "--id", "26758"]);

        Assert.Contains("Game successfully removed.", TestSupport.RunCli(home, ["shelf", "games", "remove", "--id", "1"]).Output);
        // A second remove of the same ID prints a failure message, and the shelf ends up empty.
        Assert.Contains("Game could not be removed.", TestSupport.RunCli(home, ["shelf", "games", "remove", "--id", "1"]).Output);
        Assert.Empty(await ShelfAsync(home));
    }

    [Fact]
    public async Task Edit_AppliesOptionsOverridesTriviaAndCast_OrWritesNothingWhenAnyIsWrong()
    {
        var home = TestSupport.NewHome();
        TestSupport.RunCli(home, ["shelf", "games", "add", "--id", "1105", "-p", "Nintendo GameCube", "-m", "Physical"]);

        // One edit sets many fields at once. In edit, -p is the purchase price rather than the
        // platform, and -d is the acquisition date.
        var edited = TestSupport.RunCli(home, ["shelf", "games", "edit", "--id", "1", "--rating", "10", "--play-status", "Completed",
            "-n", "Boxed", "-w", "Owned", "-p", "30", "-d", "2020-11-12", "-e", "Player's Choice", "--loan-status", "LoanedOut",
            "--set", "Developer=Retro", "--set", "Name=MP1", "--add-trivia", "Scan visor", "--add-trivia", "Morph ball",
            "--add-cast", "Jennifer Hale"]).Output;
        Assert.Contains("Updated", edited);
        // --reset Name drops the name override so the IGDB name returns. --remove-trivia takes a
        // 1-based index, so 1 removes "Scan visor".
        Assert.Contains("Updated", TestSupport.RunCli(home, ["shelf", "games", "edit", "--id", "1", "--reset", "Name", "--remove-trivia", "1"]).Output);

        // Each option in this edit is wrong except --notes, and every error is reported from the
        // same run. Afterwards the stored notes are still "Boxed", so even the valid value was not
        // written.
        var refused = TestSupport.RunCli(home, ["shelf", "games", "edit", "--id", "1", "--rating", "11", "--notes", "lost",
            "--set", "FirstReleaseDate=someday", "--reset", "Colour", "--remove-trivia", "9"]).Output;
        Assert.Contains("--rating must be between 1 and 10.", refused);
        Assert.Contains("'someday' is not a valid date for field 'FirstReleaseDate'.", refused);
        Assert.Contains("'Colour' is not an editable field.", refused);
        // The error gives the current count: one trivia item is left after the earlier removal.
        Assert.Contains("--remove-trivia 9: this game has 1 trivia item(s).", refused);
        Assert.Contains("was not found on your shelf", TestSupport.RunCli(home, ["shelf", "games", "edit", "--id", "9", "--rating", "3"]).Output);

        var game = Assert.Single(await ShelfAsync(home));
        // The values from the first edit remain, since the refused edit changed nothing.
        Assert.Equal((10, PlayStatus.Completed, "Boxed", 30m, "Player's Choice", LoanStatus.LoanedOut),
            (game.UserRating, game.PlayStatus, game.PersonalNotes, game.PurchasePrice, game.Edition, game.LoanStatus));
        Assert.Equal((2020, "Retro", "Metroid Prime"), (game.DateAcquired!.Value.Year, game.DeveloperOverride, game.EffectiveName));
        Assert.Equal("Morph ball", Assert.Single(game.Trivia).Text);
        Assert.Equal("Jennifer Hale", Assert.Single(game.VoiceActors).ActorName);
    }

    [Fact]
    public void Artwork_SetShowRemoveAndRecache()
    {
        var home = TestSupport.NewHome();
        // The file holds no image data; artwork set is only shown to need an existing file.
        var picture = Path.Combine(TestSupport.NewTempDir(), "box.png");
        File.WriteAllText(picture, "not really a picture");
        TestSupport.Repl(home, "shelf games add --id 1103", "shelf games add --custom --name Demo --platform PC");
        var cached = Path.Combine(TestSupport.AppDataDir(home), "artwork", "igdb", "cosuper-1103.jpg");
        // The cached IGDB cover is deleted first, so the recache step below can be seen to write
        // it back.
        File.Delete(cached);

        // Setting artwork places the file under artwork/custom_covers. show reports that as a
        // relative path, and the details view reports the full path.
        Assert.Contains("Custom artwork set", TestSupport.RunCli(home, ["shelf", "games", "artwork", "set", "--id", "1", "--path", picture]).Output);
        Assert.Contains("Artwork : Custom — custom_covers/box.png", TestSupport.RunCli(home, ["shelf", "games", "artwork", "show", "--id", "1"]).Output);
        Assert.Contains(Path.Combine(TestSupport.AppDataDir(home), "artwork", "custom_covers", "box.png"),
            TestSupport.RunCli(home, ["shelf", "games", "get", "--id", "1", "-o", "Details"]).Output);
        // A source path that does not exist is refused with a message.
        Assert.Contains("File not found", TestSupport.RunCli(home, ["shelf", "games", "artwork", "set", "--id", "1", "--path", picture + ".missing"]).Output);
        Assert.Contains("Custom artwork removed", TestSupport.RunCli(home, ["shelf", "games", "artwork", "remove", "--id", "1"]).Output);
        Assert.Contains("Artwork : IGDB (no custom artwork set)", TestSupport.RunCli(home, ["shelf", "games", "artwork", "show", "--id", "1"]).Output);

        // Recache restores the deleted cover file. The custom game, ID 2, has no IGDB cover, so
        // recaching it is refused.
        Assert.Contains("Cover art re-cached.", TestSupport.RunCli(home, ["shelf", "games", "artwork", "recache", "--id", "1"]).Output);
        Assert.True(File.Exists(cached));
        Assert.Contains("has no IGDB cover art to re-cache", TestSupport.RunCli(home, ["shelf", "games", "artwork", "recache", "--id", "2"]).Output);
    }

    [Fact]
    public void Stats_ChartsEachCategoryAndListsTheTopRated()
    {
        var home = TestSupport.NewHome();
        // 1029 and 1074 go on Nintendo 64 and 26758 is added as digital. Only IDs 2 and 3 get
        // ratings.
        TestSupport.Repl(home,
            "shelf games add --id 1029 -p \"Nintendo 64\" -m Physical",
            "shelf games add --id 1074 -p \"Nintendo 64\" -m Physical",
            "shelf games add --id 26758 -m Digital",
            "shelf games edit --id 2 --rating 8",
            "shelf games edit --id 3 --rating 9");

        var all = TestSupport.RunCli(home, ["shelf", "games", "stats"]).Output;
        Assert.Contains("=== Collection Statistics — 3 games ===", all);
        // Each bar line shows a count and a rounded share: 2 of 3 games is 66.67%, printed as 67%.
        Assert.Matches(@"Nintendo 64\s+█+\s+2\s+\(67%\)", all);
        Assert.Matches(@"1990s\s+█+\s+2\s+\(67%\)", all);
        // -c limits the output to one category. top-rated ranks by rating, so the 9/10 game is
        // listed first.
        var top = TestSupport.RunCli(home, ["shelf", "games", "stats", "-c", "top-rated"]).Output;
        Assert.Matches(@"1 \| Super Mario Odyssey\s+\| Nintendo Switch\s+\|\s+9/10", top);
        Assert.DoesNotContain("Games by Platform", top);
        // -t accepts only certain values, and 7 is rejected with the value quoted.
        Assert.Contains("Invalid --top value '7'", TestSupport.RunCli(home, ["shelf", "games", "stats", "-t", "7"]).Output);
    }
}
