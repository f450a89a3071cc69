/*
 * Checks the CLI's input rules in-process, without launching the program. A command tree is built,
 * and REPL lines are tokenized, alias-normalized and resolved against a current area. The table
 * renderer's width fitting and the settings file's write-and-read round trip are checked
 * separately. Each test takes fresh temp directories from TestSupport, so no test reads another's
 * files.
 */
using System.CommandLine;
using AlbeRen.AlbeRenCLI;
using AlbeRen.AlbeRenCLI.Utilities;
using AlbeRen.AlbeRenServices;
using AlbeRen.AlbeRenServices.Configuration;
using IGDB;

namespace AlbeRen.Tests;

/// <summary>The rules under the CLI's REPL, tables and settings.</summary>
public class CliRulesTests
{
    /// <summary>The command tree as Program registers it.</summary>
    private static async Task<RootCommand> CommandTreeAsync()
    {
        // The database file sits in a new temp directory, so each call gets its own empty shelf.
        var context = await TestSupport.OpenDatabaseAsync(Path.Combine(TestSupport.NewTempDir(), "shelf.db"));
        var client = new IGDBClient(TestSupport.ClientId, TestSupport.ClientSecret);
        var shelfRepository = new ShelfRepository(context);
        var platformRepository = new PlatformRepository(context);
        var shelfService = new ShelfService(shelfRepository);
        var root = new RootCommand();
        // Registration gets service objects wired to one shared context, so the tree has the
        // command names and options the program exposes. Only the tree's shape is used here and no
        // command is invoked.
        CommandHelper.RegisterCommands(root, new GameSearchService(client), shelfService, new PlatformSearchService(client),
            new PlatformManagementService(platformRepository), new SessionState(), "appsettings.json",
            new CoverArtCacheManager(TestSupport.NewTempDir()), new BackupService(shelfRepository, platformRepository),
            new StatsService(shelfService));
        return root;
    }

    /// <summary>
    /// Lines are tokenized, then aliases are rewritten, then the result is resolved against the
    /// area path. Words such as help and version therefore reach ReplAreas already rewritten, as
    /// the expectations below show.
    /// </summary>
    private static ReplAreaResolution Resolve(RootCommand root, string[] area, string line)
        => ReplAreas.Resolve(root, area, ReplAliases.Normalize(InputTokenizer.Tokenize(line)));

    [Fact]
    public async Task ReplAreas_ResolveLinesAgainstTheSelectedArea()
    {
        var root = await CommandTreeAsync();
        string[] games = ["shelf", "games"];

        // From "shelf", a bare subcommand name moves into ["shelf","games"]. ".." goes up one
        // level and "/" goes to the root, which is an empty area. At the root, ".." gives a
        // message instead of navigation.
        Assert.Equal(["shelf", "games"], Resolve(root, ["shelf"], "games").Area);
        var up = Resolve(root, games, "..");
        Assert.Equal(ReplAreaAction.Navigate, up.Action);
        Assert.Equal(["shelf"], up.Area);
        Assert.Empty(Resolve(root, games, "/").Area);
        Assert.Equal(ReplAreaAction.Message, Resolve(root, [], "..").Action);

        // A subcommand of the current area is invoked with the area path put in front. For
        // example, "add --id 1029 ..." typed in shelf games becomes shelf games add ..., and the
        // quoted platform stays one token.
        var add = Resolve(root, games, "add --id 1029 -p \"Nintendo 64\"");
        Assert.Equal(ReplAreaAction.Invoke, add.Action);
        Assert.Equal(["shelf", "games", "add", "--id", "1029", "-p", "Nintendo 64"], add.Tokens);
        // A line that starts with a top-level command is taken as absolute, and a leading "/"
        // forces that too. "help X" becomes X --help, prefixed with the area when X is in it.
        // "version" becomes the root's --version option.
        Assert.Equal(["search", "games", "-n", "zelda"], Resolve(root, games, "search games -n zelda").Tokens);
        Assert.Equal(["search", "--help"], Resolve(root, games, "/search help").Tokens);
        Assert.Equal(["shelf", "games", "edit", "--help"], Resolve(root, games, "help edit").Tokens);
        Assert.Equal(["--version"], Resolve(root, games, "version").Tokens);
    }

    [Fact]
    public void InputTokenizer_KeepsQuotedTextTogether()
    {
        // Runs of spaces are dropped, and quotes group text, commas and colons included, then are
        // stripped. An unclosed quote runs to the end of the line. An empty quoted pair gives no
        // token at all.
        Assert.Equal(["edit", "--notes", "Boxed, with map", "--set", "Name=Zelda: OoT"],
            InputTokenizer.Tokenize("  edit --notes \"Boxed, with map\"   --set \"Name=Zelda: OoT\" "));
        Assert.Equal(["a", "b c"], InputTokenizer.Tokenize("a \"b c"));
        Assert.Empty(InputTokenizer.Tokenize("  \"\"  "));
    }

    [Fact]
    public void TableRenderer_FitsTheWidth_ShrinkingThenHidingLowPriorityColumns()
    {
        // Platform has the lowest priority of the three columns and is the one hidden at the
        // narrowest width below.
        TableRenderer.Column[] columns =
        [
            new("ID", RightAlign: true, Priority: 9),
            new("Name", Priority: 8),
            new("Platform", Priority: 3)
        ];
        string[][] rows = [["7", "The Legend of Zelda: Ocarina of Time", "Nintendo 64"], ["1026", "Chrono Trigger", "Super Nintendo Entertainment System"]];

        // At 120 columns nothing shrinks: each column is as wide as its longest cell, and columns
        // are joined by " | ". The right-aligned ID pads "7" to the width of "1026".
        var wide = TableRenderer.Render(columns, rows, 120).Split('\n', StringSplitOptions.RemoveEmptyEntries);
        Assert.Equal("ID   | Name                                 | Platform", wide[0]);
        Assert.StartsWith("   7 | The Legend", wide[2]);

        // At width 50 every line must fit in 49 characters. A cut cell ends with "...", as the
        // Chrono Trigger row's last cell does here.
        var narrow = TableRenderer.Render(columns, rows, 50).Split('\n', StringSplitOptions.RemoveEmptyEntries);
        Assert.All(narrow, line => Assert.True(line.Length <= 49, line));
        Assert.StartsWith("1026 | Chrono Trigger ", narrow[3]);
        Assert.EndsWith("...", narrow[3]);

        // At 36, shrinking is not enough, so a column is dropped and a "(hidden: ...)" note names
        // it.
        var tiny = TableRenderer.Render(columns, rows, 36);
        Assert.DoesNotContain("Nintendo 64", tiny);
        Assert.Contains("(hidden: Platform", tiny);
    }

    [Fact]
    public void ConfigurationPersistence_WritesEachSettingAndReadsItBack_KeepingTheRest()
    {
        var file = Path.Combine(TestSupport.NewTempDir(), "appsettings.json");
        // The file starts with an empty secret and an unrelated "Other" section, so the test can
        // check that each setter rewrites only its own key.
        File.WriteAllText(file, "{ \"IGDB\": { \"ClientId\": \"id\", \"ClientSecret\": \"\" }, \"Other\": { \"Keep\": 1 } }");
        var settings = new ConfigurationPersistenceHelper(file);

        settings.SetClientSecret("secret");
        settings.SetDbPath("/data/shelf.db");
        settings.SetArtworkDir("art");

        // A second instance reads the file afresh, which shows the setters wrote to disk.
        var reread = new ConfigurationPersistenceHelper(file);
        Assert.Equal(("id", "secret", "/data/shelf.db", "art"), (reread.GetClientId(), reread.GetClientSecret(), reread.GetDbPath(), reread.GetArtworkDir()));
        Assert.Contains("\"Keep\": 1", File.ReadAllText(file));
        // When the settings file does not exist, the database path falls back to "alberen.db".
        Assert.Equal("alberen.db", new ConfigurationPersistenceHelper(Path.Combine(TestSupport.NewTempDir(), "missing.json")).GetDbPath());
    }
}
