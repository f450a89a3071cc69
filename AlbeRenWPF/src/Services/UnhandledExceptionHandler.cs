using AlbeRen.AlbeRenServices.Diagnostics;

namespace AlbeRen.AlbeRenWPF.Services;

/// <summary>
/// Central handler for unexpected exceptions — logs them through <see cref="ErrorLogger"/> and
/// shows a user-facing message through the supplied callback rather than crashing.
/// </summary>
public sealed class UnhandledExceptionHandler
{
    public const string DialogTitle = "AlbeRen — Unexpected Error";

    public const string RecoverableNote =
        "You can keep using AlbeRen, but if this keeps happening, restart the app.";

    public const string FatalNote = "AlbeRen needs to close.";

    /// <summary>
    /// showError receives the message first and the title second. showDetails is passed straight to
    /// FriendlyErrorMessage.Build.
    /// </summary>
    public UnhandledExceptionHandler(
        ErrorLogger logger,
        Action<string, string> showError,
        bool showDetails)
    {
        Logger = logger;
        _showError = showError;
        _showDetails = showDetails;
    }

    public ErrorLogger Logger { get; }

    private readonly Action<string, string> _showError;

    private readonly bool _showDetails;

    /// <summary>
    /// Logs the exception, shows a friendly error message with the recoverable note, and
    /// returns the message that was shown.
    /// </summary>
    public string HandleRecoverable(Exception exception, string? context = null)
    {
        return Report(exception, context, RecoverableNote);
    }

    /// <summary>Same as <see cref="HandleRecoverable"/> but with a "AlbeRen needs to close" note.</summary>
    public string HandleFatal(Exception exception, string? context = null)
    {
        return Report(exception, context, FatalNote);
    }

    /// <summary>Logs only, without showing a message.</summary>
    public void LogOnly(Exception exception, string? context = null)
    {
        // The reference id returned by Log is discarded because no message uses it.
        Logger.Log(exception, context);
    }

    private string Report(Exception exception, string? context, string note)
    {
        // Logging happens first so the reference id exists for the message. The entry is also
        // already written if building or showing the message throws.
        var referenceId = Logger.Log(exception, context);
        // This moves the log-file hint into its own paragraph. It only applies when Build's text
        // contains this exact phrase, spaces included; otherwise the message is left as built.
        var message = FriendlyErrorMessage.Build(exception, referenceId, _showDetails)
            .Replace(" See the log file for details: ", Environment.NewLine + Environment.NewLine + "See the log file for details: ");
        // The note always ends the message, after a blank line.
        message = $"{message}{Environment.NewLine}{Environment.NewLine}{note}";
        // The default Current instance ignores this call, so until Current is replaced, both
        // Handle methods only log and return the text.
        _showError(message, DialogTitle);
        return message;
    }

    /// <summary>
    /// Process-global instance. By default it logs to <c>alberen-windows.log</c> and shows
    /// no message.
    /// </summary>
    public static UnhandledExceptionHandler Current { get; set; } = new(
        new ErrorLogger(ErrorLogger.WindowsLogFileName, null),
        showError: (_, _) => { },
        showDetails: FriendlyErrorMessage.ShouldShowDetails());
}
