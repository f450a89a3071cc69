using Microsoft.Extensions.Configuration;
using System.Collections.Generic;

namespace AlbeRen.AlbeRenServices.Configuration;

// Builds the application configuration from a single appsettings.json file.
//
// Configuration lives in exactly ONE file in ONE place — either the user-scope
// location or an explicit override — so the same installed / build artifact
// works the same way on any machine:
//
//   1. If ALBEREN_CONFIG_PATH is set, that exact file is used (must exist).
//   2. Otherwise ${AppData}/AlbeRen/appsettings.json is used when present
//      (this is the single, shared location for desktop AND CLI — both read the
//      exact same file).
//   3. Otherwise the appsettings.json that ships next to the binary is used.
public static class AppConfigurationHelper
{
    /// <summary>Env var that points directly at one specific appsettings.json file.</summary>
    public const string EnvConfigPath = "ALBEREN_CONFIG_PATH";

    // ----- Per-key environment variable overrides (Docker-style config) -----
    //
    // These take precedence over the config file. They exist mainly so a Docker
    // container can be configured without a config file: each setting is read from
    // its own env var instead of needing a whole appsettings.json per machine.

    /// <summary>Overrides AlbeRen:ShelfDbFile. Path to the alberen database.</summary>
    public const string EnvDbFile = "ALBEREN_DB_FILE";

    /// <summary>Overrides AlbeRen:ArtworkCacheDir. Path to the artwork cache dir.</summary>
    public const string EnvArtworkDir = "ALBEREN_ARTWORK_DIR";

    /// <summary>Overrides IGDB:ClientId. Twitch/IGDB application client id.</summary>
    public const string EnvClientId = "ALBEREN_CLIENT_ID";

    /// <summary>Overrides IGDB:ClientSecret. Twitch/IGDB application client secret.</summary>
    public const string EnvClientSecret = "ALBEREN_CLIENT_SECRET";

    // Wrapped in try/catch like the other settings helpers: a malformed config file
    // makes FileConfigurationProvider.Load throw during Build(), and an uncaught
    // constructor exception would crash the desktop startup with no diagnostic. On
    // failure we log and return null so callers (which null-check / fall back to
    // defaults) degrade gracefully instead of crashing.
    public static IConfiguration? BuildConfiguration()
    {
        try
        {
            var builder = new ConfigurationBuilder();

            // A whitespace-only value counts as unset, so the default search below is used.
            var explicitPath = System.Environment.GetEnvironmentVariable(EnvConfigPath);
            if (!string.IsNullOrWhiteSpace(explicitPath))
            {
                // GetFullPath resolves a relative override against the current working directory.
                // optional: false makes Build() throw when the file is missing, and the catch
                // below turns that into a null result.
                builder.AddJsonFile(System.IO.Path.GetFullPath(explicitPath), optional: false, reloadOnChange: true);
            }
            else
            {
                AddDefaultJsonSource(builder);
            }

            // Env-var wins over the config file (see EnvDbFile etc. above).
            var overrides = new Dictionary<string, string?>();
            // These keys must match the ones the getters below read, or an override is never seen.
            AddEnvOverride(overrides, "AlbeRen:ShelfDbFile", EnvDbFile);
            AddEnvOverride(overrides, "AlbeRen:ArtworkCacheDir", EnvArtworkDir);
            AddEnvOverride(overrides, "IGDB:ClientId", EnvClientId);
            AddEnvOverride(overrides, "IGDB:ClientSecret", EnvClientSecret);
            if (overrides.Count > 0)
            {
                // Later-added sources win, so this in-memory layer overrides the
                // JSON file for whichever keys were set in the environment.
                builder.AddInMemoryCollection(overrides);
            }

            return builder.Build();
        }
        catch (System.Exception ex)
        {
            System.Console.WriteLine("An error occurred while reading the configuration:  " + ex.Message);
            return null;
        }
    }

    // Only include an override key when its env var is actually set, so an unset
    // variable leaves the appsettings.json value in place rather than emptying it.
    private static void AddEnvOverride(IDictionary<string, string?> target, string configKey, string envVarName)
    {
        var value = System.Environment.GetEnvironmentVariable(envVarName);
        if (!string.IsNullOrWhiteSpace(value))
        {
            target[configKey] = value;
        }
    }

    private static void AddDefaultJsonSource(IConfigurationBuilder builder)
    {
        var userScopeDir = System.IO.Path.Combine(
            System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData),
            "AlbeRen");

        var userScopePath = System.IO.Path.Combine(userScopeDir, "appsettings.json");
        // Checked first so an existing user-scope file wins over the bundled copy for both desktop
        // and CLI.
        if (System.IO.File.Exists(userScopePath))
        {
            // Only reached after File.Exists has seen the file, so optional: false does not fail
            // on a fresh install.
            builder.SetBasePath(userScopeDir)
                   .AddJsonFile("appsettings.json", optional: false, reloadOnChange: true);
            return;
        }

        // Optional here: with no bundled file, Build() gives an empty configuration and the
        // getters below return null.
        builder.SetBasePath(System.AppContext.BaseDirectory)
               .AddJsonFile("appsettings.json", optional: true, reloadOnChange: true);
    }

    /// <summary>
    /// These getters return null for an absent key. The value comes from the in-memory env-var
    /// layer when it was set, otherwise from the JSON file.
    /// </summary>
    public static string? GetShelfDbFilePath(IConfiguration configuration)
        => configuration["AlbeRen:ShelfDbFile"];

    public static string? GetClientSecret(IConfiguration configuration)
        => configuration["IGDB:ClientSecret"];

    public static string? GetClientId(IConfiguration configuration)
        => configuration["IGDB:ClientId"];

    public static string? GetArtworkCacheDir(IConfiguration configuration)
        => configuration["AlbeRen:ArtworkCacheDir"];

    // ----- Shared-path resolution -----
    // Rooted configured paths stay as-is; relative ones live under the shared
    // ${AppData}/AlbeRen directory, so desktop and CLI can follow the same DB.

    /// <summary>The shared per-user AlbeRen app-data directory (desktop and CLI use the same one).</summary>
    public static string SharedAppDataPath => System.IO.Path.Combine(
        System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData),
        "AlbeRen");

    /// <summary>
    /// Resolves the configured game database path against the shared app-data directory.
    /// </summary>
    public static string ResolveShelfDbPath(string? shelfDbFile)
    {
        // A null setting falls back to alberen.db. "games/my.db" becomes
        // ${AppData}/AlbeRen/games/my.db, and a rooted path is returned unchanged. An empty
        // string is not replaced and resolves to the app-data directory itself.
        var rel = shelfDbFile ?? "alberen.db";
        return System.IO.Path.IsPathRooted(rel) ? rel : System.IO.Path.Combine(SharedAppDataPath, rel);
    }
}
