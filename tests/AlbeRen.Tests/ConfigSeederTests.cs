/*
 * Runs the seeder program, which writes the settings file into the home's app-data folder. The
 * test then reads that file back with AppConfigurationHelper. The environment variable that points
 * the helper at a config file is set only for the reading step and restored in finally, since
 * environment variables are process-wide.
 */
using AlbeRen.AlbeRenServices.Configuration;

namespace AlbeRen.Tests;

public class ConfigSeederTests
{
    private const string Seeder = "AlbeRenConfigSeeder.dll";

    [Fact]
    public void Seeder_WritesTheSettingsTheProgramsRead()
    {
        var home = TestSupport.NewHome();
        var data = TestSupport.NewTempDir();
        var db = Path.Combine(data, "db", "shelf.db");
        var artwork = Path.Combine(data, "art");

        var (code, output) = TestSupport.Run(Seeder, home,
            ["--db", db, "--artwork", artwork, "--client-id", "my-id", "--client-secret", "my-secret"]);

        Assert.Equal(0, code);
        var file = Path.Combine(TestSupport.AppDataDir(home), "appsettings.json");
        Assert.Contains(file, output);
        // The seeder creates the database's parent folder and the artwork folder as well as the
        // settings file.
        Assert.True(Directory.Exists(Path.GetDirectoryName(db)));
        Assert.True(Directory.Exists(artwork));

        var previous = Environment.GetEnvironmentVariable(AppConfigurationHelper.EnvConfigPath);
        try
        {
            Environment.SetEnvironmentVariable(AppConfigurationHelper.EnvConfigPath, file);
            var configuration = AppConfigurationHelper.BuildConfiguration()!;
            Assert.Equal("my-id", AppConfigurationHelper.GetClientId(configuration));
            Assert.Equal("my-secret", AppConfigurationHelper.GetClientSecret(configuration));
            // The stored database path resolves back to exactly the absolute path passed in.
            Assert.Equal(db, AppConfigurationHelper.ResolveShelfDbPath(AppConfigurationHelper.GetShelfDbFilePath(configuration)));
            Assert.Equal(artwork, AppConfigurationHelper.GetArtworkCacheDir(configuration));
        }
        finally
        {
            Environment.SetEnvironmentVariable(AppConfigurationHelper.EnvConfigPath, previous);
        }
    }

    [Fact]
    public void Seeder_UpgradeKeepsTheFile_AndAFailureExitsWithOne()
    {
        var home = TestSupport.NewHome();
        var file = Path.Combine(TestSupport.AppDataDir(home), "appsettings.json");
        Assert.Equal(0, TestSupport.Run(Seeder, home, ["--client-id", "first"]).ExitCode);

        // With --upgrade the existing file is kept, so the client ID from the first run is still
        // in it.
        var (code, output) = TestSupport.Run(Seeder, home, ["--client-id", "second", "--upgrade", "1"]);
        Assert.Equal(0, code);
        Assert.Contains("preserving existing configuration", output);
        Assert.Contains("first", File.ReadAllText(file));

        // An artwork folder below an existing file cannot be created.
        var (failCode, failOutput) = TestSupport.Run(Seeder, home, ["--artwork", Path.Combine(file, "art")]);
        // The failure exits with code 1, and the output begins with "ERROR: ".
        Assert.Equal(1, failCode);
        Assert.StartsWith("ERROR: ", failOutput);
    }
}
