using System.Collections.Generic;
using System.Threading.Tasks;
using AlbeRen.AlbeRenServices.Data;
using AlbeRen.AlbeRenServices.Models;

namespace AlbeRen.AlbeRenServices;

/// <summary>
/// Call GetConflictsAsync to preview a backup without changing the database, then call ImportAsync
/// with the chosen ImportStrategy.
/// </summary>
public interface IBackupService
{
    /// <summary>
    /// Exports all game library data to a JSON file.
    /// </summary>
    Task ExportAsync(string outputPath);

    /// <summary>
    /// Imports game library data from a JSON file using the specified conflict resolution strategy.
    /// </summary>
    Task<ImportResult> ImportAsync(string inputPath, ImportStrategy strategy);
    /// <summary>
    /// Checks a backup file for conflicts WITHOUT modifying the database.
    /// Returns the list of conflicts found and the parsed backup data so the caller
    /// can decide whether to show a merge-confirmation dialog before calling ImportAsync.
    /// </summary>
    Task<(List<ImportConflict> Conflicts, ShelfBackup Backup)> GetConflictsAsync(string inputPath);
}
