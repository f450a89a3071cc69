/*
 * Runs the command-line app against a fresh home folder per test and checks its printed output
 * and, in several tests, the stored rows read back through PlatformRepository. Platforms prefixes
 * each argument list with shelf platforms and returns only the output. TestSupport.Repl sends
 * several commands in one run to set up a shelf, and RunCli takes an optional input text for
 * commands that ask questions. Local platform ids count from 1 in the order platforms were added,
 * which the --id arguments rely on.
 */
using AlbeRen.AlbeRenServices;
using AlbeRen.AlbeRenServices.Models;

namespace AlbeRen.Tests;

/// <summary>The `shelf platforms` jobs and export / import, run as the built CLI.</summary>
public class CliPlatformsTests
{
    /// <summary>
    /// The context is disposed when the method returns, so each call reads what the CLI has written
    /// by then and holds no connection open while the next command runs.
    /// </summary>
    private static async Task<List<OwnedPlatform>> PlatformsAsync(string home)
    {
        using var context = await TestSupport.OpenShelfOfAsync(home);
        return await new PlatformRepository(context).GetAllAsync();
    }

    private static string Platforms(string home, params string[] args) => TestSupport.RunCli(home, ["shelf", "platforms", .. args]).Output;

    [Fact]
    public async Task Add_MapsTheIgdbPlatformAndVersion_CachesTheLogo_AndRefusesOneAlreadyOwned()
    {
        var home = TestSupport.NewHome();

        // One add sets every option: condition, acquired date, firmware, location, notes,
        // ownership status, price and edition, each checked against the stored row at the end of
        // the test.
        Assert.Contains("Added 'Game Boy Advance (Game Boy Advance SP)' to your platform collection.",
            Platforms(home, "add", "--id", "24", "-v", "26", "-c", "Good", "-a", "2020-01-02", "-f", "1.1", "-l", "Drawer",
                "-n", "Backlit", "-w", "Wishlist", "-p", "59.99", "-e", "Famicom Red"));
        // The add also saves the version's logo under artwork/platform_logos in the app data
        // folder.
        Assert.True(File.Exists(Path.Combine(TestSupport.AppDataDir(home), "artwork", "platform_logos", "plgbasp.png")));
        // Each failing add below must write nothing, which the single stored row confirms: the
        // same version again, a platform with versions but no -v, an unknown version id, and an
        // unknown platform id.
        Assert.Contains("Error: 'Game Boy Advance SP' is already in your collection.", Platforms(home, "add", "--id", "24", "-v", "26"));
        Assert.Contains("Specify --version-id", Platforms(home, "add", "--id", "24"));
        Assert.Contains("Version ID 99 was not found", Platforms(home, "add", "--id", "24", "-v", "99"));
        Assert.Contains("Platform with ID 4242 not found in IGDB.", Platforms(home, "add", "--id", "4242"));

        // Platform and version names are stored apart, though the add message joined them as name
        // (version).
        var gba = Assert.Single(await PlatformsAsync(home));
        Assert.Equal(("Game Boy Advance", "Game Boy Advance SP", PlatformCategory.PortableConsole, "Nintendo"),
            (gba.PlatformName, gba.VersionName, gba.Category!.Value, gba.MainManufacturer));
        Assert.Equal((PlatformCondition.Good, PlatformOwnershipStatus.Wishlist, 59.99m, "Famicom Red", "Drawer", "Backlit", "1.1"),
            (gba.Condition, gba.OwnershipStatus, gba.PurchasePrice!.Value, gba.Edition, gba.StorageLocation, gba.PersonalNotes, gba.FirmwareVersion));
    }

    [Fact]
    public void Get_FiltersSortsPagesAndShowsDetails()
    {
        var home = TestSupport.NewHome();
        // Three platforms with distinct conditions, prices, locations and dates, the third on the
        // wishlist and with no acquired date, so each filter below selects a known subset.
        TestSupport.Repl(home,
            "shelf platforms add --id 4 -v 5 -c Good -p 80 -l \"Shelf A\" -a 2019-06-01",
            "shelf platforms add --id 7 -v 9 -c Fair -p 30 -l \"Shelf B\" -a 2015-03-01",
            "shelf platforms add --id 130 -v 132 -c Mint -p 200 -l Drawer -w Wishlist");

        // The lowercase -l shelf matches both Shelf A and Shelf B but not Drawer, and -s price -d
        // desc puts the 80 platform before the 30 one.
        var shelves = Platforms(home, "get", "-l", "shelf", "-s", "price", "-d", "desc");
        Assert.True(shelves.IndexOf("Nintendo 64", StringComparison.Ordinal) < shelves.IndexOf("PS one", StringComparison.Ordinal));
        Assert.DoesNotContain("Switch", shelves);
        Assert.Contains("Found 1 platform(s)", Platforms(home, "get", "-c", "Mint", "-w", "Wishlist"));
        Assert.Contains("PS one", Platforms(home, "get", "--min-price", "10", "--max-price", "50"));
        // --acquired-from keeps both dated platforms and drops the Switch, which has no acquired
        // date; sorted by acquired, the 2015 PS one precedes the 2019 Nintendo 64.
        var acquired = Platforms(home, "get", "--acquired-from", "2015-01-01", "-s", "acquired");
        Assert.True(acquired.IndexOf("PS one", StringComparison.Ordinal) < acquired.IndexOf("Nintendo 64", StringComparison.Ordinal));
        Assert.DoesNotContain("Switch", acquired);
        // A name filter that matches nothing prints the same message as an empty collection.
        Assert.Contains("No platforms in your collection.", Platforms(home, "get", "-n", "dreamcast"));
        // -L 1 caps the list at one row while the footer still counts all three.
        Assert.Contains("Showing 1 of 3.", Platforms(home, "get", "-L", "1"));

        // The details view names the version, Nintendo Switch Lite, and shows the logo's cached
        // path under platform_logos.
        var details = Platforms(home, "get", "-n", "switch", "-o", "Details");
        Assert.Contains("Name                 : Nintendo Switch Lite", details);
        Assert.Contains(Path.Combine("platform_logos", "plswitchlite.png"), details);
        Assert.Contains("Location             : Drawer", details);
        // --id 1 is the first platform added, the Nintendo 64 stored at Shelf A.
        Assert.Contains("Shelf A", Platforms(home, "get", "--id", "1"));
    }

    [Fact]
    public async Task Remove_DeletesThePlatform_AndReportsAnUnknownId()
    {
        var home = TestSupport.NewHome();
        Platforms(home, "add", "--id", "21", "-v", "22");

        // Removing the same id twice shows that the first call deletes and the second finds
        // nothing, leaving the collection empty.
        Assert.Contains("Platform removed from your collection.", Platforms(home, "remove", "--id", "1"));
        Assert.Contains("Platform with ID 1 not found in your collection.", Platforms(home, "remove", "--id", "1"));
        Assert.Empty(await PlatformsAsync(home));
    }

    [Fact]
    public async Task Edit_AppliesOptionsAndOverrides_OrWritesNothingWhenATokenIsWrong()
    {
        var home = TestSupport.NewHome();
        Platforms(home, "add", "--id", "4", "-v", "5");

        // --set writes per-field overrides, here Abbreviation, Generation and Cpu, alongside the
        // regular options in the same edit.
        Assert.Contains("Updated 'Nintendo 64'.", Platforms(home, "edit", "--id", "1", "-c", "Mint", "-a", "2018-12-25", "-f", "2",
            "-l", "Loft", "-n", "Two pads", "-w", "Owned", "-p", "75", "-e", "Atomic Purple", "--set", "Abbreviation=Ultra 64",
            "--set", "Generation=6", "--set", "Cpu=VR4300"));
        // --reset clears the Generation override back to null, as the final check expects.
        Platforms(home, "edit", "--id", "1", "--reset", "Generation");
        // Every error in one edit is reported together and none of the edit is written: the valid
        // -l Attic is refused with them, so the location stays Loft.
        var refused = Platforms(home, "edit", "--id", "1", "-l", "Attic", "--set", "Generation=five", "--set", "Colour=grey", "--reset", "Shape");
        Assert.Contains("'five' is not a valid integer for field 'Generation'.", refused);
        Assert.Contains("'Colour' is not an editable field.", refused);
        Assert.Contains("'Shape' is not an editable field.", refused);
        // An edit with no options, a misspelt condition and an unknown id each print an error
        // without writing.
        Assert.Contains("No fields specified to update.", Platforms(home, "edit", "--id", "1"));
        Assert.Contains("Invalid condition: Mnt", Platforms(home, "edit", "--id", "1", "-c", "Mnt"));
        Assert.Contains("Platform with ID 8 not found", Platforms(home, "edit", "--id", "8", "-c", "Mint"));

        var n64 = Assert.Single(await PlatformsAsync(home));
        Assert.Equal((PlatformCondition.Mint, 2018, "2", "Loft", "Two pads", 75m, "Atomic Purple"),
            (n64.Condition, n64.AcquisitionDate!.Value.Year, n64.FirmwareVersion, n64.StorageLocation, n64.PersonalNotes, n64.PurchasePrice!.Value, n64.Edition));
        Assert.Equal(("Ultra 64", (int?)null, "VR4300"), (n64.AbbreviationOverride, n64.GenerationOverride, n64.CpuOverride));
    }

    [Fact]
    public void Games_ListsTheShelfGamesOnThatPlatform()
    {
        var home = TestSupport.NewHome();
        // The Nintendo 64 is added first, so --id 1 lists only Super Mario 64 and leaves out the
        // game added on the GameCube.
        TestSupport.Repl(home, "shelf platforms add --id 4 -v 5", "shelf platforms add --id 21 -v 22",
            "shelf games add --id 1074 -p \"Nintendo 64\"", "shelf games add --id 1105 -p \"Nintendo GameCube\"");

        var games = Platforms(home, "games", "--id", "1");
        Assert.Contains("Games on 'Nintendo 64' (1):", games);
        Assert.Contains("Super Mario 64", games);
        Assert.DoesNotContain("Metroid", games);
        Assert.Contains("Platform with ID 9 not found", Platforms(home, "games", "--id", "9"));
    }

    [Fact]
    public async Task Refresh_UpdatesEveryPlatform_AndGoesOnPastOneIgdbNoLongerHas()
    {
        var home = TestSupport.NewHome();
        TestSupport.Repl(home, "shelf platforms add --id 4 -v 5", "shelf platforms add --id 7 -v 8");
        // The database is edited directly: the N64's name and summary are made stale and a
        // platform with IGDB id 777 that refresh cannot find is inserted; the context is disposed
        // before the CLI runs.
        using (var context = await TestSupport.OpenShelfOfAsync(home))
        {
            var repository = new PlatformRepository(context);
            var n64 = (await repository.GetAllAsync()).Single(p => p.IgdbPlatformId == 4);
            n64.PlatformName = "Stale name";
            n64.Summary = null;
            await repository.UpdateAsync(n64);
            await repository.AddAsync(new OwnedPlatform { IgdbPlatformId = 777, PlatformName = "Gone", DateAdded = DateTimeOffset.UtcNow });
        }

        var output = Platforms(home, "refresh");
        // Refresh reports the failing platform and carries on, so both others are still updated
        // and the N64's name and summary are restored from IGDB.
        Assert.Contains("Failed:  IGDB ID 777", output);
        Assert.Contains("Done. 2 updated, 1 failed.", output);
        var n64Now = (await PlatformsAsync(home)).Single(p => p.IgdbPlatformId == 4);
        Assert.Equal(("Nintendo 64", "Nintendo's third home console, with analog control and 3D graphics."), (n64Now.PlatformName, n64Now.Summary));
    }

    [Fact]
    public void LogoRecache_DownloadsTheLogoAgain()
    {
        var home = TestSupport.NewHome();
        Platforms(home, "add", "--id", "19", "-v", "18");
        // Deleting the logo that add cached makes the check below prove a fresh download rather
        // than a file left behind.
        var logo = Path.Combine(TestSupport.AppDataDir(home), "artwork", "platform_logos", "plsnesus.png");
        File.Delete(logo);

        Assert.Contains("Logo re-cached.", Platforms(home, "logo", "recache", "--id", "1"));
        Assert.True(File.Exists(logo));
        Assert.Contains("Platform with ID 5 not found", Platforms(home, "logo", "recache", "--id", "5"));
    }

    [Fact]
    public async Task ExportAndImport_MoveTheShelfBetweenDatabases_WithEachStrategy()
    {
        var source = TestSupport.NewHome();
        var backup = Path.Combine(TestSupport.NewTempDir(), "backup.json");
        // The source has notes Mine on the N64, the PlayStation, Mario on physical media, a custom
        // game, and a trivia line on game 1, all then exported to one file.
        TestSupport.Repl(source, "shelf platforms add --id 4 -v 5 -n Mine", "shelf platforms add --id 7 -v 8",
            "shelf games add --id 1074 -p \"Nintendo 64\" -m Physical", "shelf games add --custom --name Demo --platform PC",
            "shelf games edit --id 1 --add-trivia \"120 stars\"");
        Assert.Contains("Export complete.", TestSupport.RunCli(source, ["export", "-o", backup]).Output);

        var target = TestSupport.NewHome();
        // The target already owns the N64, with other notes, and the same Mario copy, so two items
        // conflict while the PlayStation and the custom game are new.
        TestSupport.Repl(target, "shelf platforms add --id 4 -v 5 -n Theirs", "shelf games add --id 1074 -p \"Nintendo 64\" -m Physical");

        // With prompt, the CLI lists the conflicts and asks; answering n skips both, while the new
        // platform and custom game are still added and the target's notes stay Theirs.
        var prompt = TestSupport.RunCli(target, ["import", "-i", backup, "-s", "prompt"], "n\n").Output;
        Assert.Contains("2 conflict(s) found:", prompt);
        Assert.Contains("[Platform] Nintendo 64 (Initial version)", prompt);
        Assert.Contains("[Game] Super Mario 64 (Nintendo 64, Physical, Standard)", prompt);
        Assert.Contains("Games: 1 added, 0 updated, 1 skipped. Platforms: 1 added, 0 updated, 1 skipped.", prompt);
        Assert.Equal("Theirs", (await PlatformsAsync(target)).Single(p => p.IgdbPlatformId == 4).PersonalNotes);

        // Overwrite asks for confirmation, and an empty answer cancels. After the prompt run the
        // PlayStation and custom game already exist, so y finds all four items as conflicts and
        // updates each.
        Assert.Contains("Import cancelled.", TestSupport.RunCli(target, ["import", "-i", backup, "-s", "overwrite"], "\n").Output);
        Assert.Contains("Games: 0 added, 2 updated, 0 skipped. Platforms: 0 added, 2 updated, 0 skipped.",
            TestSupport.RunCli(target, ["import", "-i", backup, "-s", "overwrite"], "y\n").Output);
        // Overwrite carries the source's notes and its trivia line onto the target's existing
        // rows.
        Assert.Equal("Mine", (await PlatformsAsync(target)).Single(p => p.IgdbPlatformId == 4).PersonalNotes);
        Assert.Contains("1. 120 stars", TestSupport.RunCli(target, ["shelf", "games", "get", "-n", "mario", "-o", "Details"]).Output);
        // A backup path that does not exist is reported instead of imported.
        Assert.Contains("File not found", TestSupport.RunCli(target, ["import", "-i", backup + ".gone"]).Output);
    }
}
