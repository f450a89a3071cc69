/*
 * Runs a database action and, if it fails with a SQLite disk I/O error anywhere in the exception
 * chain, clears every connection pool, runs an optional hook and tries the action once more.
 */
using Microsoft.Data.Sqlite;
using System;
using System.Threading.Tasks;

namespace AlbeRen.AlbeRenServices.Data;

public static class SqliteIoRecovery
{
    public const int DiskIoErrorCode = 10; // SQLITE_IOERR - 10

    public static bool IsDiskIoError(Exception exception)
    {
        // Walk the inner-exception chain looking for a SQLite disk I/O error.
        for (var current = exception; current != null; current = current.InnerException)
        {
            if (current is SqliteException sqlEx && sqlEx.SqliteErrorCode == DiskIoErrorCode)
                return true;
        }
        return false;
    }

    public static async Task ExecuteAsync(Func<Task> action, Func<Task>? beforeRetry = null)
    {
        ArgumentNullException.ThrowIfNull(action);

        try
        {
            await action();
        }
        catch (Exception ex) when (IsDiskIoError(ex))
        {
            // Purge connection pool to clear locked file handle
            SqliteConnection.ClearAllPools();

            if (beforeRetry != null)
                await beforeRetry();

            // This retry is not wrapped, so a second failure reaches the caller; other errors are
            // never retried.
            await action();
        }
    }
}
