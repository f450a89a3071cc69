using System.Net.Http;

using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;

namespace AlbeRen.AlbeRenServices.Diagnostics {
    /// <summary>
    /// Builds short, plain-English messages for an unexpected failure, with the full exception
    /// detail kept separate (the log file, and optional detail text).
    /// </summary>
    public static class FriendlyErrorMessage {
        public const string EnvShowDetails = "ALBEREN_SHOW_ERROR_DETAILS";

        public const string GenericSummary =
            "Something went wrong. AlbeRen ran into an unexpected problem with the last operation.";

        public const string NetworkSummary =
            "Couldn't reach the Internet Game Database. Check your internet connection and try again.";

        public const string DatabaseSummary =
            "Couldn't open your alberen database. Make sure the file isn't open in another program and the folder is writable.";

        public const string FileAccessSummary =
            "AlbeRen couldn't read or write a file it needs. Check that the folder exists and you have permission to use it.";

        public const string LogPointerPrefix = "See the log file for details: ";

        /// <summary>
        /// Classifies an exception (including nested ones, e.g. inside an
        /// <see cref="AggregateException"/>) by inspecting its type hierarchy - no HTTP status
        /// codes, SQLite error codes, or similar are trusted directly.
        /// </summary>
        public static string GetSummary(Exception exception) {
            foreach (Exception cause in Flatten(exception)) {
                switch (cause) {
                    case HttpRequestException:
                    case TimeoutException:
                        return NetworkSummary;
                    case SqliteException:
                    case DbUpdateException:
                        return DatabaseSummary;
                    case UnauthorizedAccessException:
                    case IOException:
                        return FileAccessSummary;
                }
            }

            return GenericSummary;
        }

        /// <summary>
        /// The primary NL line, plus the log-file pointer. Exception detail
        /// is appended only when <paramref name="showDetails"/> is true (debug builds / the
        /// <see cref="EnvShowDetails"/> env var) - in a release build the raw detail has no
        /// business being in front of a user, it belongs in the log file instead.
        /// </summary>
        public static string Build( Exception? exception, string logFilePath, bool showDetails ) {
            string message = GetSummary( exception! );

            if( !string.IsNullOrWhiteSpace( logFilePath ) ) {
                message = $"{message} {LogPointerPrefix}{logFilePath}";
            }

            if( showDetails ) {
                message = $"{message}{Environment.NewLine}{Environment.NewLine}{exception}";
            }

            return message;
        }

        /// <summary>
        /// Whether to show the raw exception detail. On when running a Debug build, or when
        /// <see cref="EnvShowDetails"/> is set - useful for supporting a non-technical user
        /// without shipping detail by default for everyone else.
        /// </summary>
        public static bool ShouldShowDetails() {
            bool debugBuild =
#if DEBUG
                true;
#else
                false;
#endif
            return ShouldShowDetails( debugBuild );
        }

        public static bool ShouldShowDetails( bool isDebugBuild ) {
            if( isDebugBuild ) {
                return true;
            }

            string? value = Environment.GetEnvironmentVariable( EnvShowDetails );
            return value == "1" || string.Equals( value, "true", StringComparison.OrdinalIgnoreCase );
        }

        private static IEnumerable<Exception> Flatten( Exception exception ) {
            if( exception is null ) {
                yield break;
            }

            Stack<Exception> pending = new();
            pending.Push( exception );

            while( pending.Count > 0 ) {
                Exception current = pending.Pop();
                yield return current;

                if( current is AggregateException aggregate ) {
                    for( int i = aggregate.InnerExceptions.Count - 1; i >= 0; --i ) {
                        pending.Push( aggregate.InnerExceptions[ i ] );
                    }
                } else if( current.InnerException is Exception inner ) {
                    pending.Push( inner );
                }
            }
        }
    }
}
