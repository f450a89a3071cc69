/*
 * Runs the built CLI as a separate process per call, with a fresh home directory and optional
 * stdin text. It checks the exit code, the printed output and the settings file left behind. The
 * first-run test passes withCredentials: false, so the program finds no credentials and prompts
 * for them. The config tests chain commands, and each later command reads what an earlier one
 * saved.
 */
using AlbeRen.AlbeRenServices.Configuration;

namespace AlbeRen.Tests;

/// <summary>The CLI's start, REPL, config and search jobs, run as the built program.</summary>
public class CliStartTests
{
    [Fact]
    public void FirstRun_AsksForCredentials_SavesThem_AndDoesNotAskAgain()
    {
        var home = TestSupport.NewHome();

        // The stdin text answers the two prompts in order: client ID, then secret.
        var (code, output) = TestSupport.RunCli(home, ["config", "igdb-client-id", "--show"],
            $"{TestSupport.ClientId}\n{TestSupport.ClientSecret}\n", withCredentials: false);

        Assert.Equal(0, code);
        Assert.Contains("No IGDB credentials found.", output);
        Assert.Contains("Credentials saved successfully.", output);
        Assert.Contains($"IGDB Client ID: {TestSupport.ClientId}", output);
        // The saved settings also hold a database path, defaulted to alberen.db in the app-data
        // folder.
        var settings = new ConfigurationPersistenceHelper(Path.Combine(TestSupport.AppDataDir(home), "appsettings.json"));
        Assert.Equal(TestSupport.ClientSecret, settings.GetClientSecret());
        Assert.Equal(Path.Combine(TestSupport.AppDataDir(home), "alberen.db"), settings.GetDbPath());

        // This run has no stdin, and the prompt message is absent because the saved credentials
        // were found.
        var second = TestSupport.RunCli(home, ["config", "igdb-client-id", "--show"], withCredentials: false);
        Assert.DoesNotContain("No IGDB credentials found.", second.Output);
    }

    [Fact]
    public void Repl_MovesBetweenAreas_TakesAliases_AndGoesOnAfterAnUnknownCommand()
    {
        // The input walks the REPL: into shelf, into games, help, then three ".." so the last one
        // hits the top-level message. Then come an absolute search, an unknown word, "/", version
        // and exit. The search line after exit must not run.
        var (code, output) = TestSupport.RunCli(TestSupport.NewHome(), [],
            "shelf\ngames\nhelp\n..\n..\n..\nsearch games -n metroid\nnonsense\n/\nversion\nexit\nsearch games -n never-run\n");

        Assert.Equal(0, code);
        // The prompt names the current area path, so consecutive prompts show the move into shelf
        // and then shelf games.
        Assert.Contains("alberen shelf> alberen shelf games> ", output);
        Assert.Contains("AlbeRenCLI shelf games [command] [options]", output);   // help inside an area
        Assert.Contains("alberen> Already at the top level.", output);
        Assert.Contains("Metroid Prime 4: Beyond", output);
        // An unknown command prints the parser's error, and the REPL keeps reading lines after it.
        Assert.Contains("Unrecognized command or argument 'nonsense'", output);
        Assert.Contains("Goodbye!", output);
        Assert.DoesNotContain("never-run", output);
    }

    [Fact]
    public void Config_SetsPaths_AndChecksCredentialsWithTwitchBeforeSaving()
    {
        var home = TestSupport.NewHome();
        var appData = TestSupport.AppDataDir(home);
        // The first command creates the settings, so the path commands that follow have a file to
        // update.
        TestSupport.RunCli(home, ["config", "db-path", "--show"]);

        // A relative path is resolved against the app-data folder, and --migrate moves the
        // database file there.
        var moved = TestSupport.RunCli(home, ["config", "db-path", "--path", "moved.db", "--migrate"]).Output;
        Assert.Contains($"Database migrated to: {Path.Combine(appData, "moved.db")}", moved);
        Assert.True(File.Exists(Path.Combine(appData, "moved.db")));
        Assert.Contains($"Current database location: {Path.Combine(appData, "moved.db")}",
            TestSupport.RunCli(home, ["config", "db-path", "--show"]).Output);
        // A path whose parent directory does not exist is refused.
        Assert.Contains("Invalid path: Directory does not exist",
            TestSupport.RunCli(home, ["config", "artwork-dir", "--path", "/no/such/dir/art"]).Output);
        TestSupport.RunCli(home, ["config", "artwork-dir", "--path", "art"]);
        Assert.Contains($"Current artwork cache directory: {Path.Combine(appData, "art")}",
            TestSupport.RunCli(home, ["config", "artwork-dir", "--show"]).Output);

        // New credentials are checked with Twitch before saving, so the wrong secret is rejected.
        // The stored secret stays valid, which test-credentials then confirms.
        Assert.Contains("Credentials are invalid: invalid client secret",
            TestSupport.RunCli(home, ["config", "igdb-secret", "--secret", "wrong"]).Output);
        Assert.Contains("Credentials are valid.", TestSupport.RunCli(home, ["config", "test-credentials"]).Output);
        Assert.Contains("IGDB Client ID updated.",
            TestSupport.RunCli(home, ["config", "igdb-client-id", "--id", TestSupport.ClientId]).Output);

        // Writing a bad secret straight into the file skips the check, so test-credentials now
        // reports the credentials invalid.
        new ConfigurationPersistenceHelper(Path.Combine(appData, "appsettings.json")).SetClientSecret("stale");
        Assert.Contains("Credentials are invalid: invalid client secret",
            TestSupport.RunCli(home, ["config", "test-credentials"]).Output);
    }

    [Fact]
    public void Search_ListsGamesAndPlatforms_ByNameAndById()
    {
        var home = TestSupport.NewHome();

        // Game search reports how many results came back against the maximum of 10, and lists
        // Final Fantasy VI before VII.
        var games = TestSupport.RunCli(home, ["search", "games", "-n", "final fantasy", "-o", "Details"]).Output;
        Assert.Contains("Returning 2 result(s) out of 10 max results.", games);
        Assert.True(games.IndexOf("Final Fantasy VI", StringComparison.Ordinal) < games.IndexOf("Final Fantasy VII", StringComparison.Ordinal));
        Assert.Contains("Developer            : Square", games);

        // Platform search matches part of a name, so "boy" finds Game Boy models and not Nintendo
        // 64.
        var platforms = TestSupport.RunCli(home, ["search", "platforms", "-n", "boy"]).Output;
        Assert.Contains("Game Boy Advance SP", platforms);
        Assert.DoesNotContain("Nintendo 64", platforms);

        var byId = TestSupport.RunCli(home, ["search", "platforms", "--id", "130", "-o", "Details"]).Output;
        Assert.Contains("Abbreviation         : Switch", byId);
        Assert.Contains("Nintendo Switch Lite", byId);
        // An unknown ID and a missing query are each reported as a message.
        Assert.Contains("Platform with ID 999 not found.", TestSupport.RunCli(home, ["search", "platforms", "--id", "999"]).Output);
        Assert.Contains("Please provide a search query.", TestSupport.RunCli(home, ["search", "games"]).Output);
    }
}
