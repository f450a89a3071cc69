using System.Text.Json;

namespace AlbeRen.AlbeRenConfigSeeder;

/// <summary>
/// Generates the initial <c>appsettings.json</c> configuration file at
/// <c>%APPDATA%\AlbeRen\appsettings.json</c>.
/// Intended to be run by the installer so that the values entered during setup
/// are written before the first run.
///
/// Accepted flags:
///   --db              &lt;path&gt;   Absolute path for the SQLite database file.
///                               Default: %APPDATA%\AlbeRen\alberen.db
///   --artwork         &lt;path&gt;   Directory for cached artwork files.
///                               Default: %APPDATA%\AlbeRen\artwork
///   --client-id       &lt;string&gt; IGDB (Twitch) Client ID.
///   --client-secret   &lt;string&gt; IGDB (Twitch) Client Secret.
///   --upgrade         &lt;value&gt;  A non-empty value keeps an existing configuration file.
///                               (useful for upgrade)
///
/// Usage example:
///   AlbeRenConfigSeeder.exe --db "C:\Data\alberen.db" --artwork "C:\Data\artwork"
///
/// Exit codes:
///   0  Success.
///   1  Configuration could not be generated (message written to stdout).
/// </summary>
internal static class Program
{
    // -----------------------------------------------------------------------
    //  Declarations
    // -----------------------------------------------------------------------

    private readonly record struct Options(
        string DbPath,
        string ArtworkDir,
        string ClientId,
        string ClientSecret,
        bool IsUpgrade)
    {
        /// <summary>
        /// Later occurrences of a flag override earlier ones. Unknown arguments are ignored.
        /// </summary>
        public static Options Parse(string[] args)
        {
            var appData = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "AlbeRen");

            var dbPath = Path.Combine(appData, "alberen.db");
            var artworkDir = Path.Combine(appData, "artwork");
            var clientId = "";
            var clientSecret = "";
            var isUpgrade = false;

            for (var i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    // The guard makes a flag given as the last argument, with no value, match no
                    // case, so its default is kept.
                    case "--db" when i + 1 < args.Length:
                        // Pre-increment consumes the value so it is not read again as a flag.
                        dbPath = args[++i];
                        break;

                    case "--artwork" when i + 1 < args.Length:
                        artworkDir = args[++i];
                        break;

                    case "--client-id" when i + 1 < args.Length:
                        clientId = args[++i];
                        break;

                    case "--client-secret" when i + 1 < args.Length:
                        clientSecret = args[++i];
                        break;

                    case "--upgrade":
                        // Takes a value: any non-empty value marks an upgrade.
                        if (i + 1 < args.Length)
                            isUpgrade = !string.IsNullOrEmpty(args[++i]);

                        break;
                }
            }

            return new Options(dbPath, artworkDir, clientId, clientSecret, isUpgrade);
        }
    }

    internal static int Main(string[] args)
    {
        Options options = Options.Parse(args);

        try
        {
            var appData = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "AlbeRen");

            var jsonPath = Path.Combine(appData, "appsettings.json");

            // An upgrade with no existing file falls through and writes a fresh file.
            if (options.IsUpgrade && File.Exists(jsonPath))
            {
                Console.WriteLine($"Upgrade detected - preserving existing configuration file: {jsonPath}");

                return 0;
            }

            Directory.CreateDirectory(appData);


            // A bare file name yields an empty parent and a root path yields null; both skip
            // folder creation.
            var dbParent = Path.GetDirectoryName(options.DbPath);

            if (!string.IsNullOrEmpty(dbParent))
                Directory.CreateDirectory(dbParent);

            if (!string.IsNullOrEmpty(options.ArtworkDir))
                Directory.CreateDirectory(options.ArtworkDir);


            // The keys are the ones the programs read: IGDB:ClientId, IGDB:ClientSecret,
            // AlbeRen:ShelfDbFile and AlbeRen:ArtworkCacheDir.
            var config = new
            {
                IGDB = new
                {
                    options.ClientId,
                    options.ClientSecret
                },
                AlbeRen = new
                {
                    ShelfDbFile = options.DbPath,
                    ArtworkCacheDir = options.ArtworkDir
                }
            };


            // Without the upgrade short-circuit above, an existing file is overwritten.
            File.WriteAllText(
                jsonPath,
                JsonSerializer.Serialize(config, new JsonSerializerOptions { WriteIndented = true }));

            Console.WriteLine($"Created configuration file: {jsonPath}");

            return 0;
        }
        catch (Exception ex)
        {
            // Only the message is printed; any failure, including folder creation, yields exit
            // code 1.
            Console.WriteLine($"ERROR: Failed to generate configuration: {ex.Message}");

            return 1;
        }
    }
}
