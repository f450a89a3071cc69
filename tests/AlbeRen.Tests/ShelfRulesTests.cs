/*
 * Checks the shelf side of the services: mapping an IGDB game into a stored ShelfGame, upgrading
 * an old table layout, the duplicate rules on adding, filtering and sorting, field overrides,
 * trivia and cast editing, and statistics with their bar charts. Games are fetched through one
 * static GameSearchService. Each test that stores data gets its own SQLite file from
 * NewShelfAsync, so the tests share no rows. The filter test writes user edits back through
 * UpdateGameAsync, then queries the repository directly and compares effective names.
 */
using AlbeRen.AlbeRenCLI.Utilities;
using AlbeRen.AlbeRenServices;
using AlbeRen.AlbeRenServices.FieldEditing;
using AlbeRen.AlbeRenServices.Models;
using IGDB;
using IGDB.Models;
using Microsoft.Data.Sqlite;

namespace AlbeRen.Tests;

/// <summary>The rules under the shelf jobs: mapping, duplicates, filters, overrides, trivia/cast, stats.</summary>
public class ShelfRulesTests
{
    /// <summary>
    /// Shared by all tests; only id lookups are made through it.
    /// </summary>
    private static readonly GameSearchService Games = new(new IGDBClient(TestSupport.ClientId, TestSupport.ClientSecret));

    /// <summary>
    /// Returns the service and its repository over one context, so a test can add through the
    /// service and query through the repository.
    /// </summary>
    private static async Task<(ShelfService Shelf, ShelfRepository Repository)> NewShelfAsync()
    {
        var context = await TestSupport.OpenDatabaseAsync(Path.Combine(TestSupport.NewTempDir(), "shelf.db"));
        var repository = new ShelfRepository(context);
        return (new ShelfService(repository), repository);
    }

    /// <summary>
    /// Precondition: the id must exist, since the result is used without a null check.
    /// </summary>
    private static async Task<Game> GameAsync(long id) => (await Games.SearchGameByIdAsync(id))!;

    [Fact]
    public async Task Mapper_TurnsAnIgdbRecordIntoAShelfCopy_WithEnumsAndJsonColumns()
    {
        // Digital media is given a Cartridge format, a complete-in-box completeness and a
        // whitespace edition; the assertions show format and completeness fall back to Unknown and
        // the edition to Standard.
        var copy = ShelfGameMapper.FromIgdbGame(await GameAsync(1029), 21, "Nintendo GameCube", MediaType.Digital,
            MediaFormat.Cartridge, " ", GameCompleteness.CompleteInBox, GameCondition.Good);

        Assert.Equal(2003, copy.FirstReleaseDate!.Value.Year);            // the owned platform's release
        Assert.Equal((MediaFormat.Unknown, GameCompleteness.Unknown, "Standard"), (copy.MediaFormat, copy.Completeness, copy.Edition));
        Assert.Equal((GameCategory.MainGame, (GameReleaseStatus?)null), (copy.Category, copy.ReleaseStatus));
        // The involved-companies JSON keeps role flags, so the one column yields the developer
        // list with developerFilter true and the publisher list with false.
        Assert.Equal(("Adventure", "Nintendo EAD", "Nintendo"), (copy.Genre,
            ShelfGameMapper.DeserializeCompaniesDisplay(copy.InvolvedCompaniesJson, developerFilter: true),
            ShelfGameMapper.DeserializeCompaniesDisplay(copy.InvolvedCompaniesJson, developerFilter: false)));
        // Age ratings render as board: rating pairs joined by ' | '.
        Assert.Equal("ESRB: E | PEGI: PEGI 12", ShelfGameMapper.DeserializeAgeRatingsDisplay(copy.AgeRatingsJson));
        Assert.Equal("The Legend of Zelda: Ocarina of Time 3D (Remake)", ShelfGameMapper.DeserializeRelatedTitlesDisplay(copy.RelatedTitlesJson));
        // Release dates become one 'platform: yyyy-MM-dd' string per entry.
        Assert.Equal(["Nintendo 64: 1998-11-21", "Nintendo GameCube: 2003-02-21"], ShelfGameMapper.DeserializeReleaseDateEntries(copy.ReleaseDatesJson));
        // A game without multiplayer data leaves the column null.
        Assert.Null(copy.MultiplayerModesJson);
        Assert.Equal("The Legend of Zelda", copy.Franchise);

        var odyssey = ShelfGameMapper.FromIgdbGame(await GameAsync(26758), 130, "Nintendo Switch");
        // Modes are joined by ' | ', here with a count of 2 in parentheses after the second mode.
        Assert.Equal("Campaign Co-op | Offline Co-op (2)", ShelfGameMapper.DeserializeMultiplayerModesDisplay(odyssey.MultiplayerModesJson));
        Assert.Equal(GameReleaseStatus.Rumored, ShelfGameMapper.FromIgdbGame(await GameAsync(10005), 130, "Nintendo Switch").ReleaseStatus);
        // Unrecognised text maps to each enum's Other member instead of null.
        Assert.Equal((GameCategory.Other, GameReleaseStatus.Other), (ShelfGameMapper.MapGameCategory("Season Pass")!.Value, ShelfGameMapper.MapGameReleaseStatus("Unheard of")!.Value));
        // A whitespace-only title throws ArgumentException.
        Assert.Throws<ArgumentException>(() => ShelfGameMapper.FromCustom(" ", "PC"));
    }

    [Fact]
    public async Task Schema_RebuildsAnOriginalLayoutShelf_ThenAddsTheLaterColumnsAndTables()
    {
        // A table is built by hand without the later columns, then opened through
        // OpenDatabaseAsync so that SchemaManager upgrades it.
        var dbPath = Path.Combine(TestSupport.NewTempDir(), "old.db");
        // Pooling=False makes disposing the connection release the file before the migration opens
        // it again.
        using (var connection = new SqliteConnection($"Data Source={dbPath};Pooling=False"))
        {
            connection.Open();
            using var command = connection.CreateCommand();
            // PlatformsJson holds a JSON array of id and name; the assertions show the upgrade
            // turns that entry into owned platform id 4 and its name.
            command.CommandText = "CREATE TABLE ShelfGames (IgdbId INTEGER PRIMARY KEY, Name TEXT, CoverImageId TEXT, Genre TEXT, " +
                "PlatformsJson TEXT, FirstReleaseDate TEXT, Summary TEXT, IgdbUrl TEXT, DateAdded TEXT NOT NULL, OwnershipStatus TEXT NOT NULL, " +
                "DateAcquired TEXT, LoanStatus TEXT NOT NULL, LoanedTo TEXT, BorrowedFrom TEXT, DateLoaned TEXT, ExpectedReturnDate TEXT, " +
                "ReturnedDate TEXT, UserRating INTEGER, PlayStatus TEXT NOT NULL, PersonalNotes TEXT);" +
                "INSERT INTO ShelfGames (IgdbId, Name, PlatformsJson, DateAdded, OwnershipStatus, LoanStatus, PlayStatus) VALUES " +
                "(1074, 'Super Mario 64', '[{\"id\":4,\"name\":\"Nintendo 64\"}]', '2020-01-01 00:00:00+00:00', 'Owned', 'None', 'Completed')";
            command.ExecuteNonQuery();
        }

        using var context = await TestSupport.OpenDatabaseAsync(dbPath);
        var game = Assert.Single(await new ShelfRepository(context).GetAllAsync());
        Assert.Equal(("Super Mario 64", 4L, "Nintendo 64", "Standard"), (game.Name, game.OwnedPlatformId, game.OwnedPlatformName, game.Edition));
        // The upgrade creates no platform rows from the games' platforms.
        Assert.Empty(await new PlatformRepository(context).GetAllAsync());
    }

    [Fact]
    public async Task Adding_RefusesTheSameCopy_AllowsAnotherEdition_AndFlagsACustomRepeatOnAnotherMediaType()
    {
        var (shelf, _) = await NewShelfAsync();
        var mario = await GameAsync(1074);

        // Omitting the edition and passing an empty one describe the same copy, so the next call
        // is refused.
        await shelf.AddGameToShelfAsync(mario, 4, "Nintendo 64", MediaType.Physical);
        await Assert.ThrowsAsync<InvalidOperationException>(() => shelf.AddGameToShelfAsync(mario, 4, "Nintendo 64", MediaType.Physical, edition: ""));
        // A different edition, or a different media type on the same platform, counts as a new
        // copy.
        await shelf.AddGameToShelfAsync(mario, 4, "Nintendo 64", MediaType.Physical, edition: "Player's Choice");
        await shelf.AddGameToShelfAsync(mario, 4, "Nintendo 64", MediaType.Digital);

        await shelf.AddCustomGameToShelfAsync(ShelfGameMapper.FromCustom("Homebrew", "Nintendo 64", MediaType.Physical));
        // Custom title and platform compare ignoring case and surrounding whitespace, so this
        // matches the entry added above.
        await Assert.ThrowsAsync<InvalidOperationException>(() => shelf.AddCustomGameToShelfAsync(ShelfGameMapper.FromCustom(" HOMEBREW ", "nintendo 64", MediaType.Physical)));
        // The same title and platform on another media type raises PossibleDuplicateException
        // carrying the existing copy; skipCrossTypeWarning then lets the add go through.
        var flagged = await Assert.ThrowsAsync<PossibleDuplicateException>(() => shelf.AddCustomGameToShelfAsync(ShelfGameMapper.FromCustom("Homebrew", "Nintendo 64", MediaType.Digital)));
        Assert.Equal(MediaType.Physical, flagged.ExistingGame.MediaType);
        await shelf.AddCustomGameToShelfAsync(ShelfGameMapper.FromCustom("Homebrew", "Nintendo 64", MediaType.Digital), skipCrossTypeWarning: true);
        // The same title on another platform is a separate game.
        await shelf.AddCustomGameToShelfAsync(ShelfGameMapper.FromCustom("Homebrew", "PC", MediaType.Digital));

        // Six rows: three IGDB copies and three custom ones.
        Assert.Equal(6, (await shelf.LoadShelfAsync()).Count);
    }

    [Fact]
    public async Task Filters_NarrowOnEveryField_AndSortsFollowTheChosenFieldAndDirection()
    {
        var (shelf, repository) = await NewShelfAsync();
        await shelf.AddGameToShelfAsync(await GameAsync(1029), 4, "Nintendo 64", MediaType.Physical, MediaFormat.Cartridge);
        await shelf.AddGameToShelfAsync(await GameAsync(427), 7, "PlayStation", MediaType.Physical, MediaFormat.CD);
        await shelf.AddGameToShelfAsync(await GameAsync(26758), 130, "Nintendo Switch", MediaType.Digital);
        await shelf.AddCustomGameToShelfAsync(ShelfGameMapper.FromCustom("Homebrew", "Nintendo 64"));
        var all = await shelf.LoadShelfAsync();
        // Edits the one loaded game whose stored name starts with the prefix; Single throws if
        // none or several match.
        void Set(string name, Action<ShelfGame> change) => change(all.Single(g => g.Name!.StartsWith(name)));
        Set("The Legend", g => { g.UserRating = 9; g.PurchasePrice = 40m; g.DateAcquired = new DateTimeOffset(2019, 3, 1, 0, 0, 0, TimeSpan.Zero); g.PersonalNotes = "Boxed, with map"; });
        // Wishlist status, a price of 15 and a genre override feed the status, price and genre
        // filters below.
        Set("Final", g => { g.UserRating = 7; g.PurchasePrice = 15m; g.OwnershipStatus = OwnershipStatus.Wishlist; g.GenresOverride = "Strategy"; });
        // The name override changes EffectiveName, so this game sorts first by name.
        Set("Super", g => { g.UserRating = 8; g.NameOverride = "Aaa Odyssey"; });
        // The edits are made on loaded objects, so each one is written back before querying.
        foreach (var game in all) await shelf.UpdateGameAsync(game);

        async Task<string[]> Names(ShelfFilter filter) => (await repository.GetFilteredAsync(filter)).Select(g => g.EffectiveName).ToArray();

        // The default order is by effective name, ascending.
        Assert.Equal(["Aaa Odyssey", "Final Fantasy VII", "Homebrew", "The Legend of Zelda: Ocarina of Time"], await Names(new ShelfFilter()));
        Assert.Equal(["The Legend of Zelda: Ocarina of Time"], await Names(new ShelfFilter { Genre = "role-playing" }));   // the override hides FF7's RPG genre
        Assert.Equal(["Final Fantasy VII"], await Names(new ShelfFilter { Genre = "strat" }));
        // The platform filter matches part of the owned platform name.
        Assert.Equal(["Homebrew", "The Legend of Zelda: Ocarina of Time"], await Names(new ShelfFilter { PlatformName = "64" }));
        // Release year bounds are inclusive at both ends.
        Assert.Equal(["Final Fantasy VII", "The Legend of Zelda: Ocarina of Time"], await Names(new ShelfFilter { ReleaseYearFrom = 1997, ReleaseYearTo = 1998 }));
        // Rating bounds are inclusive; the unrated custom game drops out.
        Assert.Equal(["Aaa Odyssey", "The Legend of Zelda: Ocarina of Time"], await Names(new ShelfFilter { MinRating = 8, MaxRating = 10 }));
        Assert.Equal(["Final Fantasy VII"], await Names(new ShelfFilter { MaxPrice = 20m, OwnershipStatus = OwnershipStatus.Wishlist }));
        // Notes matching ignores case, and all the given conditions must hold together.
        Assert.Equal(["The Legend of Zelda: Ocarina of Time"], await Names(new ShelfFilter { DateAcquiredFrom = new DateTimeOffset(2019, 1, 1, 0, 0, 0, TimeSpan.Zero), NotesContains = "MAP", MediaFormat = MediaFormat.Cartridge }));
        Assert.Equal(["Aaa Odyssey"], await Names(new ShelfFilter { NameContains = "odys", MediaType = MediaType.Digital }));

        // Descending by rating puts the unrated game last.
        Assert.Equal(["The Legend of Zelda: Ocarina of Time", "Aaa Odyssey", "Final Fantasy VII", "Homebrew"],
            await Names(new ShelfFilter { SortBy = ShelfSortField.UserRating, SortDescending = true }));
        // ReleaseYearFrom = 1900 drops the custom game, which has no release date, so only dated
        // games are sorted, oldest first.
        Assert.Equal(["Final Fantasy VII", "The Legend of Zelda: Ocarina of Time", "Aaa Odyssey"],
            await Names(new ShelfFilter { SortBy = ShelfSortField.ReleaseDate, ReleaseYearFrom = 1900 }));
        // [2..] skips the first two entries, whose relative order the test leaves open.
        Assert.Equal(["Final Fantasy VII", "The Legend of Zelda: Ocarina of Time"],
            (await Names(new ShelfFilter { SortBy = ShelfSortField.PurchasePrice }))[2..]);   // unpriced first
    }

    [Fact]
    public void FieldOverrides_SetRevertAndReadBackEffectiveValues()
    {
        // The override replaces only the developer display; the publisher is still read from this
        // JSON.
        var game = ShelfGameMapper.FromCustom("Demo", "PC");
        game.InvolvedCompaniesJson = "[{\"name\":\"Studio\",\"developer\":true,\"publisher\":false},{\"name\":\"House\",\"developer\":false,\"publisher\":true}]";

        Assert.True(ShelfGameFieldOverrides.TrySetOverride(game, "Developer", "Me", out _));
        // Category accepts lower-case text: 'remaster' sets GameCategory.Remaster.
        Assert.True(ShelfGameFieldOverrides.TrySetOverride(game, "Category", "remaster", out _));
        // A yyyy-MM-dd date sets the override behind EffectiveFirstReleaseDate.
        Assert.True(ShelfGameFieldOverrides.TrySetOverride(game, "FirstReleaseDate", "2001-09-14", out _));
        // IgdbRating needs a number, and an unknown field name also fails.
        Assert.False(ShelfGameFieldOverrides.TrySetOverride(game, "IgdbRating", "high", out var error));
        Assert.Equal("'high' is not a valid number for field 'IgdbRating'.", error);
        Assert.False(ShelfGameFieldOverrides.TrySetOverride(game, "Colour", "red", out _));

        Assert.Equal(("Me", "House", GameCategory.Remaster, 2001), (ShelfGameFieldOverrides.GetEffectiveDeveloperDisplay(game),
            ShelfGameFieldOverrides.GetEffectivePublisherDisplay(game), game.CategoryOverride!.Value, game.EffectiveFirstReleaseDate!.Value.Year));
        Assert.Equal(["Category", "Developer", "FirstReleaseDate"], ShelfGameFieldOverrides.GetOverriddenFieldNames(game).Order());

        // Reverting Developer brings back the developer from the JSON.
        Assert.True(ShelfGameFieldOverrides.TryRevertField(game, "Developer"));
        Assert.False(ShelfGameFieldOverrides.TryRevertField(game, "Colour"));
        Assert.Equal("Studio", ShelfGameFieldOverrides.GetEffectiveDeveloperDisplay(game));
    }

    [Fact]
    public void TriviaAndCast_ParseTokensAndRenumberAfterEdits()
    {
        // Only the first '=' splits actor from character; both sides are trimmed, so the character
        // keeps its inner ' = '.
        Assert.True(GameTriviaCastEditing.TryParseCastToken(" Jennifer Hale = Samus = Aran ", out var actor, out var character, out _));
        Assert.Equal(("Jennifer Hale", "Samus = Aran"), (actor, character));
        // An empty character part gives null, while an empty actor part fails with a message.
        Assert.True(GameTriviaCastEditing.TryParseCastToken("Luigi=", out _, out var none, out _));
        Assert.Null(none);
        Assert.False(GameTriviaCastEditing.TryParseCastToken(" =Mario", out _, out _, out var error));
        Assert.Contains("the actor name is required", error);

        var game = ShelfGameMapper.FromCustom("Demo", "PC");
        // Normalize trims the text, drops blank entries and renumbers SortOrder from 0 in list
        // order: ' b ' with order 5 becomes b with 0, and 'a' ends with 1.
        game.Trivia = [new() { Text = " b ", SortOrder = 5 }, new() { Text = " " }, new() { Text = "a", SortOrder = 1 }];
        // The entry with an empty actor name is dropped, and a blank character name becomes null.
        game.VoiceActors = [new() { ActorName = "", CharacterName = "Nobody" }, new() { ActorName = " Actor ", CharacterName = " " }];
        GameTriviaCastEditing.Normalize(game);

        Assert.Equal([("b", 0), ("a", 1)], game.Trivia.Select(t => (t.Text, t.SortOrder)));
        Assert.Equal(("Actor", (string?)null, 0), (game.VoiceActors.Single().ActorName, game.VoiceActors.Single().CharacterName, game.VoiceActors.Single().SortOrder));
        // OrderedTrivia follows SortOrder, which matches list order after Normalize.
        Assert.Equal(["b", "a"], GameTriviaCastEditing.OrderedTrivia(game).Select(t => t.Text));
    }

    [Fact]
    public async Task Stats_CountTheShelf_AndBarChartsScaleToTheLargestCount()
    {
        var (shelf, _) = await NewShelfAsync();
        await shelf.AddGameToShelfAsync(await GameAsync(1029), 4, "Nintendo 64", MediaType.Physical, MediaFormat.Cartridge);
        await shelf.AddGameToShelfAsync(await GameAsync(1030), 4, "Nintendo 64", MediaType.Physical, MediaFormat.Cartridge);
        await shelf.AddGameToShelfAsync(await GameAsync(7346), 130, "Nintendo Switch", MediaType.Digital);
        await shelf.AddCustomGameToShelfAsync(ShelfGameMapper.FromCustom("Homebrew", "PC", MediaType.Physical, MediaFormat.CD));
        // Statistics are read through the shelf service.
        var stats = new StatsService(shelf);

        // One game can count under several genres and a game with none counts as Unknown, so the
        // counts add up to 7 for 4 games; here they are listed by descending count.
        Assert.Equal([("Adventure", 3), ("Role-playing (RPG)", 3), ("Unknown", 1)], (await stats.GetGenreCountsAsync()).Select(c => (c.Label, c.Count)));
        // Decades are labelled like 1990s; the undated custom game counts as Unknown.
        Assert.Equal([("1990s", 1), ("2000s", 1), ("2010s", 1), ("Unknown", 1)], (await stats.GetReleaseDecadeCountsAsync()).Select(c => (c.Label, c.Count)));
        // The digital copy was added without a format and is not counted.
        Assert.Equal([("Cartridge", 2), ("CD", 1)], (await stats.GetMediaFormatCountsAsync()).Select(c => (c.Label, c.Count)));
        // No game has a user rating, so the top-rated list is empty.
        Assert.Empty(await stats.GetTopRatedGamesAsync(10));

        // At width 60 every line stays within 59 characters; bars scale to the largest count, so 2
        // gets twice the blocks of 1, and the percentage is of the total: 2 of 3 rounds to 67%.
        var chart = BarChartRenderer.Render("Formats", [new("Cartridge", 2), new("CD", 1)], 60).Split('\n', StringSplitOptions.RemoveEmptyEntries);
        Assert.Equal("Formats", chart[0]);
        Assert.All(chart, line => Assert.True(line.Length <= 59, line));
        Assert.Equal(chart[1].Count(c => c == '█'), 2 * chart[2].Count(c => c == '█'));
        Assert.EndsWith("2  (67%)", chart[1]);
        // An empty series prints '(no data)' instead of bars.
        Assert.Contains("(no data)", BarChartRenderer.Render("Empty", [], 60));
    }
}
