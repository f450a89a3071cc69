using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AlbeRen.AlbeRenServices.Configuration;

/// <summary>
/// Helper class to persist configuration changes to appsettings.json
/// </summary>
public class ConfigurationPersistenceHelper
{
    /// <summary>
    /// Every getter and setter rereads this file from disk, so nothing is cached between calls.
    /// Every setter rewrites the whole file as indented JSON and keeps the keys it does not touch.
    /// </summary>
    private readonly string _appsettingsPath;

    /// <summary>
    /// The path is not checked here. A missing or unreadable file first shows up as a fallback
    /// value from a getter or an exception from a setter.
    /// </summary>
    public ConfigurationPersistenceHelper(string appsettingsPath)
    {
        _appsettingsPath = appsettingsPath;
    }

    /// <summary>
    /// Gets the current database path from appsettings.json
    /// </summary>
    public string GetDbPath()
    {
        try
        {
            var json = File.ReadAllText(_appsettingsPath);
            // A missing AlbeRen section or ShelfDbFile key gives alberen.db, the same value
            // returned when the file cannot be read or parsed.
            var root = JObject.Parse(json);

            // Navigate: root.AlbeRen.ShelfDbFile
            return root["AlbeRen"]?["ShelfDbFile"]?.ToString() ?? "alberen.db";
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error reading config: {ex.Message}");
            return "alberen.db";
        }
    }

    /// <summary>
    /// Sets the new database path in appsettings.json
    /// </summary>
    public void SetDbPath(string newPath)
    {
        try
        {
            var json = File.ReadAllText(_appsettingsPath);
            var jsonObject = JObject.Parse(json);

            // Created on demand so a file without a AlbeRen section can still be saved. If
            // AlbeRen exists but is not an object, the assignment below throws and is rethrown
            // as InvalidOperationException.
            if (jsonObject["AlbeRen"] == null)
            {
                jsonObject["AlbeRen"] = new JObject();
            }

            jsonObject["AlbeRen"]!["ShelfDbFile"] = newPath;

            File.WriteAllText(_appsettingsPath, jsonObject.ToString(Formatting.Indented));
        }
        catch (Exception ex)
        {
            // Setters rethrow so the caller knows the value was not saved; the original exception
            // is kept as InnerException.
            throw new InvalidOperationException($"Failed to update database path in config: {ex.Message}", ex);
        }
    }

    /// <summary>
    /// Gets the current artwork cache directory from appsettings.json
    /// </summary>
    public string? GetArtworkDir()
    {
        try
        {
            var json = File.ReadAllText(_appsettingsPath);
            // A missing section or key returns null so the caller picks the default; only a read
            // or parse failure returns "artwork".
            var root = JObject.Parse(json);

            // Navigate: root.AlbeRen.ArtworkCacheDir
            return root["AlbeRen"]?["ArtworkCacheDir"]?.ToString();
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error reading artwork directory config: {ex.Message}");
            return "artwork";
        }
    }

    /// <summary>
    /// Sets the new artwork cache directory in appsettings.json
    /// </summary>
    public void SetArtworkDir(string newPath)
    {
        try
        {
            var json = File.ReadAllText(_appsettingsPath);
            var jsonObject = JObject.Parse(json);

            if (jsonObject["AlbeRen"] == null)
            {
                jsonObject["AlbeRen"] = new JObject();
            }

            jsonObject["AlbeRen"]!["ArtworkCacheDir"] = newPath;

            File.WriteAllText(_appsettingsPath, jsonObject.ToString(Formatting.Indented));
        }
        catch (Exception ex)
        {
            throw new InvalidOperationException($"Failed to update artwork directory in config: {ex.Message}", ex);
        }
    }

    /// <summary>
    /// Gets the IGDB Client Secret from appsettings.json
    /// </summary>
    public string GetClientSecret()
    {
        try
        {
            var json = File.ReadAllText(_appsettingsPath);
            // An absent key and a read failure both return an empty string, which
            // CredentialValidationService.ValidateAsync rejects as missing.
            var root = JObject.Parse(json);

            // Navigate: root.IGDB.ClientSecret
            return root["IGDB"]?["ClientSecret"]?.ToString() ?? "";
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error reading IGDB client secret: {ex.Message}");
            return "";
        }
    }

    /// <summary>
    /// Sets the new IGDB Client Secret in appsettings.json
    /// </summary>
    public void SetClientSecret(string clientSecret)
    {
        try
        {
            var json = File.ReadAllText(_appsettingsPath);
            var jsonObject = JObject.Parse(json);

            // Ensure "IGDB" section exists
            if (jsonObject["IGDB"] == null)
            {
                jsonObject["IGDB"] = new JObject();
            }

            jsonObject["IGDB"]!["ClientSecret"] = clientSecret;

            File.WriteAllText(_appsettingsPath, jsonObject.ToString(Formatting.Indented));
        }
        catch (Exception ex)
        {
            throw new InvalidOperationException($"Failed to update IGDB client secret in config: {ex.Message}", ex);
        }
    }

    /// <summary>
    /// Gets the IGDB Client ID from appsettings.json
    /// </summary>
    public string GetClientId()
    {
        try
        {
            var json = File.ReadAllText(_appsettingsPath);
            var root = JObject.Parse(json);

            // Navigate: root.IGDB.ClientId
            return root["IGDB"]?["ClientId"]?.ToString() ?? "";
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error reading IGDB client ID: {ex.Message}");
            return "";
        }
    }

    /// <summary>
    /// Sets the new IGDB Client ID in appsettings.json
    /// </summary>
    public void SetClientId(string clientId)
    {
        try
        {
            var json = File.ReadAllText(_appsettingsPath);
            var jsonObject = JObject.Parse(json);

            // Ensure "IGDB" section exists
            if (jsonObject["IGDB"] == null)
            {
                jsonObject["IGDB"] = new JObject();
            }

            jsonObject["IGDB"]!["ClientId"] = clientId;

            File.WriteAllText(_appsettingsPath, jsonObject.ToString(Formatting.Indented));
        }
        catch (Exception ex)
        {
            throw new InvalidOperationException($"Failed to update IGDB client ID in config: {ex.Message}", ex);
        }
    }


    /// <summary>
    /// Reads AlbeRen:CheckForUpdatesOnLaunch. Defaults to true when the key is absent or not a boolean.
    /// </summary>
    public bool GetCheckForUpdatesOnLaunch()
    {
        try
        {
            var json = File.ReadAllText(_appsettingsPath);
            var checkToken = JObject.Parse(json)["AlbeRen"]?["CheckForUpdatesOnLaunch"];

            // Only a real JSON boolean counts; a string such as "false" or a number falls back to
            // true.
            return checkToken != null && checkToken.Type == JTokenType.Boolean
                ? checkToken.Value<bool>()
                : true;
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error reading CheckForUpdatesOnLaunch: {ex.Message}");
            return true;
        }
    }

    /// <summary>
    /// Sets AlbeRen:CheckForUpdatesOnLaunch in appsettings.json.
    /// </summary>
    public void SetCheckForUpdatesOnLaunch(bool enabled)
    {
        try
        {
            var json = File.ReadAllText(_appsettingsPath);
            var jsonObject = JObject.Parse(json);

            if (jsonObject["AlbeRen"] == null)
            {
                jsonObject["AlbeRen"] = new JObject();
            }

            jsonObject["AlbeRen"]!["CheckForUpdatesOnLaunch"] = enabled;

            File.WriteAllText(_appsettingsPath, jsonObject.ToString(Formatting.Indented));
        }
        catch (Exception ex)
        {
            throw new InvalidOperationException($"Failed to update CheckForUpdatesOnLaunch in config: {ex.Message}", ex);
        }
    }

    /// <summary>
    /// Reads AlbeRen:LastUpdateCheckUtc. Returns null when the key is absent.
    /// </summary>
    public DateTime? GetLastUpdateCheckUtc()
    {
        try
        {
            var json = File.ReadAllText(_appsettingsPath);
            var lastCheckToken = JObject.Parse(json)["AlbeRen"]?["LastUpdateCheckUtc"];

            // JObject.Parse turns an ISO date string into a Date token by default, so the value
            // written by SetLastUpdateCheckUtc normally arrives here. Its trailing Z gives it Utc
            // kind, so ToUniversalTime does not shift it.
            if (lastCheckToken != null && lastCheckToken.Type == JTokenType.Date)
            {
                return lastCheckToken.Value<DateTime>().ToUniversalTime();
            }

            // Fallback for strings not recognised as dates while parsing; a string with no offset
            // is read as UTC rather than local time.
            if (lastCheckToken != null && lastCheckToken.Type == JTokenType.String &&
                DateTime.TryParse(lastCheckToken.Value<string>(), System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.AssumeUniversal | System.Globalization.DateTimeStyles.AdjustToUniversal, out var parsed))
            {
                return parsed;
            }

            return null;
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error reading LastUpdateCheckUtc: {ex.Message}");
            return null;
        }
    }

    /// <summary>
    /// Sets AlbeRen:LastUpdateCheckUtc to UTC ISO-8601 (round-trip).
    /// </summary>
    public void SetLastUpdateCheckUtc(DateTime utc)
    {
        try
        {
            var json = File.ReadAllText(_appsettingsPath);
            var jsonObject = JObject.Parse(json);

            if (jsonObject["AlbeRen"] == null)
            {
                jsonObject["AlbeRen"] = new JObject();
            }

            // A local value is converted first, so the "o" string always ends in Z and the getter
            // reads it back without a time-zone shift.
            jsonObject["AlbeRen"]!["LastUpdateCheckUtc"] = utc.ToUniversalTime().ToString("o", System.Globalization.CultureInfo.InvariantCulture);

            File.WriteAllText(_appsettingsPath, jsonObject.ToString(Formatting.Indented));
        }
        catch (Exception ex)
        {
            throw new InvalidOperationException($"Failed to update LastUpdateCheckUtc in config: {ex.Message}", ex);
        }
    }

    /// <summary>
    /// Expands leading ~ to % USERPROFILE %
    /// </summary>
    public static string ExpandTildePath(string path)
    {
        // Only a bare ~ or ~ followed by a separator is expanded. "~/Games" becomes
        // <profile>/Games, while "~user/x" and "a/~/b" are returned unchanged.
        if (path == "~")
            return Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);

        if (path.Length > 1 && path[0] == '~' && (path[1] == '/' || path[1] == '\\'))
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), path.Substring(2));

        return path;
    }

    /// <summary>
    /// Validates that a directory path is writable
    /// </summary>
    public static (bool Success, string Error) ValidatePath(string path)
    {
        try
        {
            var fullPath = ExpandTildePath(path);
            
            // A relative path resolves inside the shared ${AppData}/AlbeRen directory,
            // which is treated as writable
            if (!Path.IsPathRooted(fullPath))
            {
                return (true, "");
            }

            // The parent directory is tested. For "C:\Games\shelf.db" the check runs on C:\Games,
            // and a root path has no parent, so "." is used.
            var dirPath = Path.GetDirectoryName(fullPath) ?? ".";
            if (!Directory.Exists(dirPath))
            {
                return (false, $"Directory does not exist: {dirPath}");
            }

            // The test creates and deletes a real file. A leftover file with this name is
            // overwritten, since FileMode.Create truncates it.
            var testFile = Path.Combine(dirPath, ".alberen_write_test");
            try
            {
                using (var f = File.Open(testFile, FileMode.Create, FileAccess.Write))
                {
                    f.WriteByte(0);
                }
                File.Delete(testFile);
            }
            catch (UnauthorizedAccessException)
            {
                return (false, $"No write permission for directory: {dirPath}");
            }
            catch (Exception ex)
            {
                return (false, $"Cannot write to directory {dirPath}: {ex.Message}");
            }

            return (true, "");
        }
        catch (Exception ex)
        {
            return (false, $"Invalid path: {ex.Message}");
        }
    }
}
