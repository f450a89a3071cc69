using System.Diagnostics;
using AlbeRen.AlbeRenServices;
using AlbeRen.AlbeRenServices.Data;
using Microsoft.EntityFrameworkCore;

namespace AlbeRen.Tests;

/// <summary>
/// Temporary folders, programs run as processes, and databases opened the way the programs open them.
/// </summary>
internal static class TestSupport
{
    // The pair the IGDB stand-in accepts (stubs/IgdbStandIn/data/clients.json).
    public const string ClientId = "alberen-local-client";
    public const string ClientSecret = "alberen-local-secret";

    public static string NewTempDir()
    {
        var dir = Path.Combine(Path.GetTempPath(), "alberen-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    /// <summary>A temporary HOME with .config in it, where .NET finds ApplicationData on Linux.</summary>
    public static string NewHome()
    {
        var home = NewTempDir();
        Directory.CreateDirectory(Path.Combine(home, ".config"));
        return home;
    }

    public static string AppDataDir(string home) => Path.Combine(home, ".config", "AlbeRen");

    /// <summary>Runs a built program of the solution (`dotnet X.dll args`) with HOME set to home.</summary>
    public static (int ExitCode, string Output) Run(string dll, string home, IEnumerable<string> args,
        string stdin = "", IDictionary<string, string>? env = null)
    {
        var psi = new ProcessStartInfo("dotnet")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false
        };
        psi.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, dll));
        foreach (var arg in args) psi.ArgumentList.Add(arg);
        psi.Environment["HOME"] = home;
        psi.Environment.Remove("XDG_CONFIG_HOME");
        foreach (var (key, value) in env ?? new Dictionary<string, string>()) psi.Environment[key] = value;

        using var process = Process.Start(psi)!;
        var output = process.StandardOutput.ReadToEndAsync();
        var error = process.StandardError.ReadToEndAsync();
        process.StandardInput.Write(stdin);
        process.StandardInput.Close();
        if (!process.WaitForExit(120_000))
        {
            process.Kill(true);
            throw new TimeoutException($"{dll} {string.Join(' ', psi.ArgumentList)} did not end");
        }
        return (process.ExitCode, output.Result + error.Result);
    }

    /// <summary>
    /// Runs the built CLI with HOME at home; unless withCredentials is false, the stand-in's
    /// credentials come from ALBEREN_CLIENT_ID / ALBEREN_CLIENT_SECRET, so nothing is prompted.
    /// </summary>
    public static (int ExitCode, string Output) RunCli(string home, string[] args, string stdin = "", bool withCredentials = true)
        => Run("AlbeRenCLI.dll", home, args, stdin, withCredentials
            ? new Dictionary<string, string> { ["ALBEREN_CLIENT_ID"] = ClientId, ["ALBEREN_CLIENT_SECRET"] = ClientSecret }
            : null);

    /// <summary>Runs lines in the CLI's REPL, one process, and returns what it printed.</summary>
    public static string Repl(string home, params string[] lines)
        => RunCli(home, [], string.Join("\n", lines) + "\nexit\n").Output;

    /// <summary>The database the CLI keeps under home, opened as Program opens it.</summary>
    public static Task<AlbeRenDbContext> OpenShelfOfAsync(string home)
        => OpenDatabaseAsync(Path.Combine(AppDataDir(home), "alberen.db"));

    /// <summary>A SQLite file opened and migrated as Program does it.</summary>
    public static async Task<AlbeRenDbContext> OpenDatabaseAsync(string dbPath)
    {
        var options = new DbContextOptionsBuilder<AlbeRenDbContext>().UseSqlite($"Data Source={dbPath}").Options;
        var context = new AlbeRenDbContext(options);
        await SchemaManager.MigrateIfNeededAsync(context);
        return context;
    }
}
