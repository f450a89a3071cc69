using System.Reflection;
using System.Text;
using AlbeRen.AlbeRenServices.Configuration;

namespace AlbeRen.AlbeRenServices.Diagnostics;

/// <summary>
/// Append-only error log under the shared app-data <c>logs</c> directory.
/// </summary>
public sealed class ErrorLogger
{
    /// <summary>File name used by the CLI.</summary>
    public const string CliLogFileName = "alberen-cli.log";

    /// <summary>File name used by the Windows GUI.</summary>
    public const string WindowsLogFileName = "alberen-windows.log";

    /// <summary>File name used by the API server.</summary>
    public const string ApiLogFileName = "alberen-api.log";

    /// <summary>Set this env var to override the log directory.</summary>
    public const string EnvLogDir = "ALBEREN_LOG_DIR";

    /// <summary>Size past which the log rolls to `<file>.1` on the next write (1 MB).</summary>
    public const long MaxFileBytes = 1024 * 1024;

    /// <summary>
    /// Static, so all logger instances in the process share one lock. Writes from other processes
    /// are not coordinated by it.
    /// </summary>
    private static readonly object WriteLock = new();
    private readonly string? _directory;

    public ErrorLogger(string fileName, string? directory = null)
    {
        FileName = fileName;
        _directory = directory;
    }

    /// <summary>File name this logger writes under the log directory.</summary>
    public string FileName { get; }

    /// <summary>The log directory: `ALBEREN_LOG_DIR` override, else the shared app-data `logs` folder.</summary>
    public static string DefaultLogDirectory
    {
        get
        {
            var overridden = Environment.GetEnvironmentVariable(EnvLogDir);
            // A relative override is resolved against the current working directory on each
            // access.
            return string.IsNullOrWhiteSpace(overridden) ? Path.Combine(AppConfigurationHelper.SharedAppDataPath, "logs") : Path.GetFullPath(overridden);
        }
    }

    /// <summary>Full path of this logger's current file.</summary>
    public string LogFilePath => Path.Combine(_directory ?? DefaultLogDirectory, FileName);

    /// <summary>Record an exception with optional call-site context. Returns the log path, or null if logging failed.</summary>
    public string? Log(Exception exception, string? context = null)
    {
        try
        {
            var path = LogFilePath;
            // Built before taking the lock so the lock covers only file work.
            var entry = FormatEntry(exception, context);
            lock (WriteLock)
            {
                // Recreated on every write so logging continues if the folder is deleted while
                // running.
                Directory.CreateDirectory(Path.GetDirectoryName(path)!);
                // Rolling happens before this write, so the entry lands in the fresh file. Only
                // one backup is kept, and an older .1 is replaced. The size is checked only before
                // writing, so a file can pass 1 MB by its last entry.
                RollOverIfNeeded(path);

                // ReadWrite sharing lets a viewer keep the file open without this write failing.
                using var stream = new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                using var writer = new StreamWriter(stream, new UTF8Encoding(encoderShouldEmitUTF8Identifier: false));
                writer.Write(entry);
            }
            return path;
        }
        catch
        {
            return null; // the log must never become the thing that crashes the app
        }
    }

    private static void RollOverIfNeeded(string path)
    {
        var info = new FileInfo(path);
        if (info.Exists && info.Length >= MaxFileBytes)
        {
            File.Move(path, path + ".1", overwrite: true);
        }
    }

    private static string FormatEntry(Exception exception, string? context)
    {
        var sb = new StringBuilder();
        sb.Append("===== ").Append(DateTimeOffset.Now.ToString("O")).Append(" | AlbeRen ").Append(AppVersion).Append(" | ").Append(Environment.OSVersion).AppendLine(" =====");
        if (!string.IsNullOrWhiteSpace(context)) sb.Append("Context: ").AppendLine(context);
        sb.AppendLine(exception.ToString());
        sb.AppendLine();
        return sb.ToString();
    }

    private static string AppVersion
    {
        get
        {
            // GetEntryAssembly can be null when hosted from unmanaged code, so this logger's own
            // assembly is the fallback.
            var asm = Assembly.GetEntryAssembly() ?? typeof(ErrorLogger).Assembly;
            return asm.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
                ?? asm.GetName().Version?.ToString() ?? "unknown";
        }
    }
}
