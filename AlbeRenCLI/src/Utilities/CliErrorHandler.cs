using System.CommandLine;
using System.CommandLine.Builder;
using System.CommandLine.Invocation;
using System.CommandLine.IO;
using System.CommandLine.Parsing;

using AlbeRen.AlbeRenServices.Diagnostics;

namespace AlbeRen.AlbeRenCLI.Utilities;

/// <summary>
/// Centralises the CLI's exception handling. Every command goes through System.CommandLine's
/// invocation pipeline, so catching here covers the whole command tree without decorating each handler.
/// When an unhandled exception escapes a command, it is logged to the CLI's log file and the user
/// sees a short, friendly message with exit code 1 instead of a raw stack trace.
/// </summary>
public static class CliErrorHandler
{
    /// <summary>Generic exit code for any unhandled/command-level failure.</summary>
    public const int ErrorExitCode = 1;

    /// <summary>Logger used by the CLI (alberen-cli.log).</summary>
    public static ErrorLogger Logger { get; set; } = new ErrorLogger(ErrorLogger.CliLogFileName);

    /// <summary>
    /// Logs the failure and returns the user-facing message. Details are shown if showDetails is set,
    /// otherwise as decided by FriendlyErrorMessage.ShouldShowDetails().
    /// </summary>
    public static string Report(Exception exception, bool? showDetails = null)
    {
        // The exception is logged first because the message needs the log file's path.
        string logPath = Logger.Log(exception);
        string message = FriendlyErrorMessage.Build(exception, logPath, showDetails ?? FriendlyErrorMessage.ShouldShowDetails());

        // Keep the log file path on its own line so it stands out from the message.
        return "Error: " + message.Replace(" See the log file for details: ", Environment.NewLine + "See the log file for details: ");
    }

    /// <summary>Logs an exception without any user output.</summary>
    public static void LogOnly(Exception exception, string? context = null)
    {
        Logger.Log(exception, context);
    }

    /// <summary>
    /// Builds a parser with an exception handler wired in, ready to be invoked.
    /// Honours --help / --version and other directives, plus Ctrl+C cancellation.
    /// </summary>
    public static Parser BuildParser(Command rootCommand, bool? showDetails = null)
    {
        return new CommandLineBuilder(rootCommand)
            .UseVersionOption()
            .UseHelp()
            .UseEnvironmentVariableDirective()
            .UseParseDirective()
            .UseSuggestDirective()
            .RegisterWithDotnetSuggest()
            .UseTypoCorrections()
            .UseParseErrorReporting()
            .UseExceptionHandler((exception, context) => HandleInvocationException(exception, context, showDetails))
            .CancelOnProcessTermination()
            .Build();
    }

    /// <summary>
    /// showDetails is captured when the parser is built and applies to every command run through
    /// it.
    /// </summary>
    private static void HandleInvocationException(Exception exception, InvocationContext context, bool? showDetails)
    {
        // A cancelled operation, such as a timed-out request, ends quietly, but still as a failure.
        if (exception is OperationCanceledException)
        {
            context.ExitCode = ErrorExitCode;
            return;
        }

        context.Console.Error.WriteLine(Report(exception, showDetails));
        // Setting the exit code here is what makes a single command return 1 from Main.
        context.ExitCode = ErrorExitCode;
    }
}
