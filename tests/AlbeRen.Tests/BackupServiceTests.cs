/*
 * Tests BackupService's export, conflict listing and import between two separate shelf databases.
 * NewShelfAsync builds each shelf as a fresh database in its own temporary folder, wired to real
 * repositories and services. ExportAndPrepareTargetAsync exports a filled source shelf to a JSON
 * file and builds a target that already holds one of its platforms and one of its games. Both
 * tests therefore start from the same overlap and differ only in the import strategy they pass.
 */
using AlbeRen.AlbeRenServices;
using AlbeRen.AlbeRenServices.Data;
using AlbeRen.AlbeRenServices.Models;
using IGDB;
using IGDB.Models;

namespace AlbeRen.Tests;

public class BackupServiceTests
{
    private sealed record Shelf(AlbeRenDbContext Context, ShelfService Games, PlatformManagementService Platforms, BackupService Backup);

    /// <summary>
    /// The shelf, platform and backup services are built on the same two repositories over one
    /// context, so an export or import sees exactly what the other services wrote.
    /// </summary>
    private static async Task<Shelf> NewShelfAsync()
    {
        var context = await TestSupport.OpenDatabaseAsync(Path.Combine(TestSupport.NewTempDir(), "shelf.db"));
        var shelfRepository = new ShelfRepository(context);
        var platformRepository = new PlatformRepository(context);
        return new Shelf(context, new ShelfService(shelfRepository), new PlatformManagementService(platformRepository),
            new BackupService(shelfRepository, platformRepository));
    }

    private static Game Game(long id, string name) => new() { Id = id, Name = name };

    private static Platform Platform(long id, string name) => new() { Id = id, Name = name };

    /// <summary>
    /// The source shelf holds two platforms and three games (one custom, one with trivia); the
    /// target already owns one of the platforms, under another local id, and one of the games.
    /// </summary>
    private static async Task<(string BackupFile, Shelf Target)> ExportAndPrepareTargetAsync()
    {
        var source = await NewShelfAsync();
        await source.Platforms.AddPlatformAsync(Platform(4, "Nintendo 64"), notes: "from the backup");
        await source.Platforms.AddPlatformAsync(Platform(7, "PlayStation"));
        var n64 = (await source.Platforms.LoadPlatformsAsync()).Single(p => p.IgdbPlatformId == 4);
        await source.Games.AddGameToShelfAsync(Game(1026, "The Legend of Zelda: Ocarina of Time"), 4, "Nintendo 64", MediaType.Physical);
        await source.Games.AddGameToShelfAsync(Game(1074, "Super Mario 64"), 4, "Nintendo 64", MediaType.Physical);
        var zelda = (await source.Games.LoadShelfAsync()).Single(g => g.IgdbId == 1026);
        zelda.PersonalNotes = "from the backup";
        zelda.Trivia.Add(new GameTrivia { Text = "Z-targeting debuted here." });
        await source.Games.UpdateGameAsync(zelda);
        await source.Games.AddCustomGameToShelfAsync(ShelfGameMapper.FromCustom("Homebrew Demo", "Nintendo 64"));
        var file = Path.Combine(TestSupport.NewTempDir(), "backup.json");
        await source.Backup.ExportAsync(file);

        var target = await NewShelfAsync();
        await target.Platforms.AddPlatformAsync(Platform(130, "Nintendo Switch"));
        await target.Platforms.AddPlatformAsync(Platform(4, "Nintendo 64"), notes: "kept");
        var targetN64 = (await target.Platforms.LoadPlatformsAsync()).Single(p => p.IgdbPlatformId == 4);
        // The Switch is added first on the target; this check guards that the target's N64 row
        // then has a different local id than the source's, so the imports below cannot succeed by
        // matching local ids.
        Assert.NotEqual(n64.Id, targetN64.Id);
        await target.Games.AddGameToShelfAsync(Game(1026, "The Legend of Zelda: Ocarina of Time"), 4, "Nintendo 64", MediaType.Physical);
        var kept = (await target.Games.LoadShelfAsync()).Single();
        kept.PersonalNotes = "kept";
        await target.Games.UpdateGameAsync(kept);
        return (file, target);
    }

    [Fact]
    public async Task Conflicts_ListWhatIsAlreadyOnTheShelf_AndMergeKeepsItWhileAddingTheRest()
    {
        var (file, target) = await ExportAndPrepareTargetAsync();

        // GetConflictsAsync parses the file and lists one conflict per item already owned,
        // platform first, without writing anything; the single game still on the shelf afterwards
        // confirms that.
        var (conflicts, backup) = await target.Backup.GetConflictsAsync(file);
        Assert.Equal((2, 3), (backup.Platforms.Count, backup.Games.Count));
        // A game's label carries its platform, media type and the Standard edition, so two copies
        // of one game on different platforms would read apart.
        Assert.Equal(["Platform: Nintendo 64", "Game: The Legend of Zelda: Ocarina of Time (Nintendo 64, Physical, Standard)"],
            conflicts.Select(c => $"{(c.IsGame ? "Game" : "Platform")}: {c.Label}"));
        Assert.Single(await target.Games.LoadShelfAsync());

        var result = await target.Backup.ImportAsync(file, ImportStrategy.Merge);

        // Merge skips each conflict and adds the rest: Mario and the custom game are added and
        // Zelda skipped; the PlayStation is added and the N64 skipped, which with the Switch makes
        // three platforms.
        Assert.Equal("Games: 2 added, 0 updated, 1 skipped. Platforms: 1 added, 0 updated, 1 skipped.", result.ToString());
        var platforms = await target.Platforms.LoadPlatformsAsync();
        Assert.Equal(3, platforms.Count);
        var n64 = platforms.Single(p => p.IgdbPlatformId == 4);
        Assert.Equal("kept", n64.PersonalNotes);
        var games = await target.Games.LoadShelfAsync();
        Assert.Equal("kept", games.Single(g => g.IgdbId == 1026).PersonalNotes);
        // Mario keeps platform id 4, the value passed to AddGameToShelfAsync on the source, even
        // though the target's N64 row has another local id.
        Assert.Equal(4, games.Single(g => g.IgdbId == 1074).OwnedPlatformId);
        Assert.Contains(games, g => g.IsCustomGame && g.Name == "Homebrew Demo");
    }

    [Fact]
    public async Task Overwrite_ReplacesConflictsInPlace_WithTheirTriviaAndKeepsTheirIds()
    {
        var (file, target) = await ExportAndPrepareTargetAsync();
        var n64Id = (await target.Platforms.LoadPlatformsAsync()).Single(p => p.IgdbPlatformId == 4).Id;
        var zeldaId = (await target.Games.LoadShelfAsync()).Single().Id;

        var result = await target.Backup.ImportAsync(file, ImportStrategy.Overwrite);

        // Overwrite counts each conflict as updated instead of skipped, writing the backup's notes
        // into the existing rows while the local ids stay as captured before the import.
        Assert.Equal("Games: 2 added, 1 updated, 0 skipped. Platforms: 1 added, 1 updated, 0 skipped.", result.ToString());
        var n64 = Assert.Single(await target.Platforms.LoadPlatformsAsync(), p => p.IgdbPlatformId == 4);
        Assert.Equal((n64Id, "from the backup"), (n64.Id, n64.PersonalNotes));
        // Clearing the change tracker makes GetByIdAsync read Zelda and its trivia from the
        // database rather than hand back the instance the context already tracks, so the check
        // sees what was saved.
        target.Context.ChangeTracker.Clear();
        var zelda = (await target.Games.GetByIdAsync(zeldaId))!;
        Assert.Equal("from the backup", zelda.PersonalNotes);
        Assert.Equal("Z-targeting debuted here.", Assert.Single(zelda.Trivia).Text);
        // Three games in all shows the conflicting Zelda was replaced in place rather than added
        // beside the old row.
        Assert.Equal(3, (await target.Games.LoadShelfAsync()).Count);
    }
}
