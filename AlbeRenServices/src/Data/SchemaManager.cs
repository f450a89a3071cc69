using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;

namespace AlbeRen.AlbeRenServices.Data
{
    /// <summary>
    /// Handles database schema creation and migration for the AlbeRen application.
    /// Uses EF Core to create the schema and brings older SQLite layouts up to date.
    /// </summary>
    public static class SchemaManager
    {
        /// <summary>
        /// Ensures the database schema is created and migrated to the current version.
        /// </summary>
        public static async Task MigrateIfNeededAsync(AlbeRenDbContext context)
        {
            // Ensure directory exists for database file
            var databasePath = context.Database.GetDbConnection().DataSource;
            if (!string.IsNullOrEmpty(databasePath))
            {
                // An in-memory or bare file name gives no directory, so nothing is created.
                var directory = Path.GetDirectoryName(databasePath);
                if (!string.IsNullOrEmpty(directory))
                {
                    // CreateDirectory does nothing when the directory already exists, so this is
                    // safe on every startup.
                    Directory.CreateDirectory(directory);
                }
            }

            // Create the database and tables using EF Core
            await context.Database.EnsureCreatedAsync();

            // Set up database for migration work
            var connection = context.Database.GetDbConnection();
            if (connection.State != System.Data.ConnectionState.Open)
            {
                await connection.OpenAsync();
            }

            try
            {
                // Use the rollback journal instead of WAL
                await UseRollbackJournalAsync(connection);

                // Rebuild the ShelfGames table if it still has the original layout
                if (await NeedsMigrationAsync(connection))
                {
                    await PerformSchemaMigrationAsync(connection);
                    // The rebuilt table has an Id column, so a second check runs the additive steps.
                    await NeedsMigrationAsync(connection);
                }
            }
            finally
            {
                // The connection is closed even when a step throws, so the caller's context does
                // not keep it open.
                connection.Close();
            }
        }

        /// <summary>
        /// Configures the SQLite database to use the rollback journal (not WAL),
        /// so the database file is not locked and .sqlite files can be moved.
        /// </summary>
        private static async Task UseRollbackJournalAsync(DbConnection connection)
        {
            try
            {
                using var command = connection.CreateCommand();
                // journal_mode=DELETE is stored in the database file, so it stays in effect for
                // later connections too.
                command.CommandText = "PRAGMA journal_mode=DELETE;";
                await command.ExecuteScalarAsync();
            }
            catch (DbException)
            {
                // Must not fail - database will still work in WAL mode if needed
            }
        }

        /// <summary>
        /// Checks if the ShelfGames table needs migration from old schema to new schema.
        /// Tables that are already current only get their missing columns and tables added.
        /// </summary>
        private static async Task<bool> NeedsMigrationAsync(DbConnection connection)
        {
            // Check if the table exists and has the old schema structure
            // We do this by checking for the presence of Id column
            var checkCommand = connection.CreateCommand();
            checkCommand.CommandText = "PRAGMA table_info(ShelfGames)";

            var columns = new HashSet<string>();
            using (var reader = await checkCommand.ExecuteReaderAsync())
            {
                while (await reader.ReadAsync())
                {
                    var columnName = reader.GetString(1); // Column 1 is name in PRAGMA table_info
                    columns.Add(columnName);
                }
            }

            // Always: collapse the Retired ownership status into Owned.
            // Idempotent (no-op once clean).
            if (columns.Contains("OwnershipStatus"))
            {
                var fixStatus = connection.CreateCommand();
                fixStatus.CommandText =
                    "UPDATE ShelfGames SET OwnershipStatus = 'Owned' WHERE OwnershipStatus = 'Retired'";
                await fixStatus.ExecuteNonQueryAsync();
            }

            // Tables that already have the Id column only need the columns and
            // tables that were introduced later.
            if (columns.Contains("Id"))
            {
                // Only one or two marker columns of each group are checked here. Each helper then
                // checks every column in its group on its own, so a partly added group is still
                // completed.
                if (!columns.Contains("CustomArtworkPath") || !columns.Contains("UseCustomArtwork"))
                {
                    await AddCustomArtworkColumnsAsync(connection);
                }
                if (!columns.Contains("GenresJson") || !columns.Contains("ReleaseDatesJson"))
                {
                    await AddFullDetailsColumnsAsync(connection);
                }
                if (!columns.Contains("GenresOverride"))
                {
                    await AddFieldOverrideColumnsAsync(connection);
                }
                if (!columns.Contains("IgdbRating"))
                {
                    await AddGameMetadataColumnsAsync(connection);
                }
                if (!columns.Contains("MediaFormat"))
                {
                    await AddMediaFormatColumnAsync(connection);
                }
                // This flag is true only on the run where Completeness is created. That makes the
                // physical-only reset below a one-time step, not one that repeats on every
                // startup.
                bool completenessColumnJustAdded = false;
                if (!columns.Contains("Completeness"))
                {
                    await AddCompletenessColumnAsync(connection);
                    completenessColumnJustAdded = true;
                }
                if (!columns.Contains("Condition"))
                {
                    await AddConditionColumnAsync(connection);
                }
                // Rows whose MediaType is not Physical have their physical-only fields reset here,
                // once.
                if (completenessColumnJustAdded)
                {
                    // We've just added this column — any row whose MediaType is not Physical
                    // must have its physical-only fields reset. The flag matters: normalizing
                    // unconditionally would reset legitimate Digital rows on every app restart.
                    await NormalizePhysicalOnlyFieldsAsync(connection);
                }
                if (!columns.Contains("PurchasePrice"))
                {
                    await AddShelfGamePurchasePriceColumnAsync(connection);
                }
                if (!columns.Contains("Edition"))
                {
                    await AddShelfGameEditionColumnAsync(connection);
                }
                if (!columns.Contains("IsCustomGame"))
                {
                    await AddShelfGameIsCustomGameColumnAsync(connection);
                }
                if (!columns.Contains("NameOverride"))
                {
                    var addNameOverrideCommand = connection.CreateCommand();
                    addNameOverrideCommand.CommandText = "ALTER TABLE ShelfGames ADD COLUMN NameOverride TEXT NULL";
                    await addNameOverrideCommand.ExecuteNonQueryAsync();
                }
                // The order matters. The table is created first because every later Ensure step
                // returns early when OwnedPlatforms is absent. The custom-logo and ownership
                // columns are added before the version rebuild, so those old values exist by name
                // when the rebuild copies rows. The edition and console-photo columns are added
                // after it, because the rebuilt table does not declare them.
                await EnsureOwnedPlatformsTableAsync(connection);
                await EnsureOwnedPlatformCustomLogoColumnsAsync(connection);
                await EnsureOwnedPlatformOwnershipColumnsAsync(connection);
                await EnsureOwnedPlatformVersionColumnsAsync(connection);
                await EnsureOwnedPlatformFieldOverrideColumnsAsync(connection);
                await EnsureOwnedPlatformMetadataColumnsAsync(connection);
                await EnsureOwnedPlatformEditionColumnAsync(connection);
                await EnsureOwnedPlatformConsolePhotoColumnsAsync(connection);
                await EnsurePlatformSpineStylesTableAsync(connection);
                await EnsureEditionBadgeStylesTableAsync(connection);
                await EnsureGameTriviaTableAsync(connection);
                await EnsureGameVoiceActorsTableAsync(connection);
                // A table with an Id column is already in the current layout. Only the additive
                // steps above apply, and the full rebuild is skipped.
                return false;
            }

            // The ShelfGames table has no Id column, so it still has the original layout. The
            // caller rebuilds it.
            return true;
        }

        /// <summary>
        /// Adds the custom-artwork columns to ShelfGames if they don't already exist.
        /// </summary>
        private static async Task AddCustomArtworkColumnsAsync(DbConnection connection)
        {
            var command = connection.CreateCommand();
            if (!await ColumnExistsAsync(connection, "CustomArtworkPath"))
            {
                command.CommandText = "ALTER TABLE ShelfGames ADD COLUMN CustomArtworkPath TEXT NULL";
                await command.ExecuteNonQueryAsync();
            }
            if (!await ColumnExistsAsync(connection, "UseCustomArtwork"))
            {
                // SQLite's ADD COLUMN accepts NOT NULL only with a non-null DEFAULT. The DEFAULT 0
                // also fills every existing row.
                command.CommandText = "ALTER TABLE ShelfGames ADD COLUMN UseCustomArtwork INTEGER NOT NULL DEFAULT 0";
                await command.ExecuteNonQueryAsync();
            }
        }

        /// <summary>
        /// Adds the full-details JSON columns to ShelfGames if they don't already exist.
        /// </summary>
        private static async Task AddFullDetailsColumnsAsync(DbConnection connection)
        {
            string[] detailsColumns =
            {
                "GenresJson", "ThemesJson", "GameModesJson", "PlayerPerspectivesJson",
                "InvolvedCompaniesJson", "ScreenshotsJson", "VideosJson", "ArtworksJson",
                "WebsitesJson", "SimilarGamesJson", "ReleaseDatesJson"
            };
            foreach (var column in detailsColumns)
            {
                if (!await ColumnExistsAsync(connection, column))
                {
                    var command = connection.CreateCommand();
                    // Column names are interpolated only from the fixed array above, never from
                    // input.
                    command.CommandText = $"ALTER TABLE ShelfGames ADD COLUMN {column} TEXT NULL";
                    await command.ExecuteNonQueryAsync();
                }
            }
        }

        /// <summary>
        /// Adds the per-field override columns to ShelfGames if they don't already exist.
        /// </summary>
        private static async Task AddFieldOverrideColumnsAsync(DbConnection connection)
        {
            string[] overrideColumns =
            {
                "GenresOverride", "DeveloperOverride", "PublisherOverride",
                "FirstReleaseDateOverride", "ThemesOverride", "GameModesOverride",
                "PlayerPerspectivesOverride", "SummaryOverride"
            };
            foreach (var column in overrideColumns)
            {
                if (!await ColumnExistsAsync(connection, column))
                {
                    var command = connection.CreateCommand();
                    command.CommandText = $"ALTER TABLE ShelfGames ADD COLUMN {column} TEXT NULL";
                    await command.ExecuteNonQueryAsync();
                }
            }
        }

        /// <summary>
        /// Adds the further game-metadata columns (text and rating columns with their overrides)
        /// to ShelfGames if they don't already exist.
        /// </summary>
        private static async Task AddGameMetadataColumnsAsync(DbConnection connection)
        {
            string[] textColumns =
            {
                "Category", "CategoryOverride", "ReleaseStatus", "ReleaseStatusOverride",
                "Storyline", "StorylineOverride", "FranchisesJson", "Franchise", "FranchiseOverride",
                "KeywordsJson", "KeywordsOverride", "AlternativeNamesJson", "AlternativeNamesOverride",
                "MultiplayerModesJson", "MultiplayerModesOverride",
                "AgeRatingsJson", "AgeRatingsOverride", "RelatedTitlesJson", "RelatedTitlesOverride"
            };
            foreach (var column in textColumns)
            {
                if (!await ColumnExistsAsync(connection, column))
                {
                    var command = connection.CreateCommand();
                    command.CommandText = $"ALTER TABLE ShelfGames ADD COLUMN {column} TEXT NULL";
                    await command.ExecuteNonQueryAsync();
                }
            }

            string[] realColumns =
            {
                "IgdbRating", "IgdbRatingOverride", "AggregatedRating", "AggregatedRatingOverride"
            };
            foreach (var column in realColumns)
            {
                if (!await ColumnExistsAsync(connection, column))
                {
                    var command = connection.CreateCommand();
                    command.CommandText = $"ALTER TABLE ShelfGames ADD COLUMN {column} REAL NULL";
                    await command.ExecuteNonQueryAsync();
                }
            }
        }

        /// <summary>
        /// Adds the MediaFormat column to ShelfGames if it doesn't already exist.
        /// Physical-copy-only field.
        /// </summary>
        private static async Task AddMediaFormatColumnAsync(DbConnection connection)
        {
            if (!await ColumnExistsAsync(connection, "MediaFormat"))
            {
                var command = connection.CreateCommand();
                // The 'Unknown' default fills every existing row in the same step that adds the
                // column.
                command.CommandText = "ALTER TABLE ShelfGames ADD COLUMN MediaFormat TEXT NOT NULL DEFAULT 'Unknown'";
                await command.ExecuteNonQueryAsync();
            }
        }

        /// <summary>
        /// Adds the Completeness column to ShelfGames if it doesn't already exist.
        /// Physical-copy-only field.
        /// </summary>
        private static async Task AddCompletenessColumnAsync(DbConnection connection)
        {
            if (!await ColumnExistsAsync(connection, "Completeness"))
            {
                var command = connection.CreateCommand();
                command.CommandText = "ALTER TABLE ShelfGames ADD COLUMN Completeness TEXT NOT NULL DEFAULT 'Unknown'";
                await command.ExecuteNonQueryAsync();
            }
        }

        /// <summary>
        /// Adds the per-game physical Condition column to ShelfGames if it doesn't already exist.
        /// </summary>
        private static async Task AddConditionColumnAsync(DbConnection connection)
        {
            if (!await ColumnExistsAsync(connection, "Condition"))
            {
                var command = connection.CreateCommand();
                command.CommandText = "ALTER TABLE ShelfGames ADD COLUMN Condition TEXT NOT NULL DEFAULT 'Unknown'";
                await command.ExecuteNonQueryAsync();
            }
        }

        /// <summary>
        /// Resets MediaFormat / Completeness / Condition to 'Unknown' for every ShelfGames row whose
        /// MediaType is not Physical. Safe to run more than once, but callers gate it behind a
        /// first-time-added flag so it doesn't undo a Digital-game edit of these fields on every startup.
        /// </summary>
        private static async Task NormalizePhysicalOnlyFieldsAsync(DbConnection connection)
        {
            var command = connection.CreateCommand();
            command.CommandText =
                "UPDATE ShelfGames SET MediaFormat = 'Unknown', Completeness = 'Unknown', Condition = 'Unknown' " +
                "WHERE MediaType <> 'Physical' AND (MediaFormat <> 'Unknown' OR Completeness <> 'Unknown' OR Condition <> 'Unknown')";
            await command.ExecuteNonQueryAsync();
        }

        /// <summary>
        /// Adds the PurchasePrice column to ShelfGames if it doesn't already exist.
        /// </summary>
        private static async Task AddShelfGamePurchasePriceColumnAsync(DbConnection connection)
        {
            if (!await ColumnExistsAsync(connection, "PurchasePrice"))
            {
                var command = connection.CreateCommand();
                command.CommandText = "ALTER TABLE ShelfGames ADD COLUMN PurchasePrice REAL NULL";
                await command.ExecuteNonQueryAsync();
            }
        }

        /// <summary>
        /// Adds the <c>Edition</c> column to ShelfGames (default 'Standard') if it doesn't already
        /// exist, and replaces the (IgdbId, OwnedPlatformId, MediaType) unique index with one that
        /// also includes Edition, so several editions of one game can sit on the same platform.
        /// </summary>
        private static async Task AddShelfGameEditionColumnAsync(DbConnection connection)
        {
            if (await ColumnExistsAsync(connection, "Edition"))
            {
                return;
            }

            // Older tables carry a table-level UNIQUE(IgdbId, OwnedPlatformId, MediaType) constraint
            // that no index drop removes, so strip it from the table first. No-op on tables that
            // never had the constraint.
            await RemoveInlineGameUniqueConstraintIfPresentAsync(connection);

            var addCommand = connection.CreateCommand();
            addCommand.CommandText = "ALTER TABLE ShelfGames ADD COLUMN Edition TEXT NOT NULL DEFAULT 'Standard'";
            await addCommand.ExecuteNonQueryAsync();

            var dropOldIndexCommand = connection.CreateCommand();
            // The older three-column index is dropped, because a unique index without Edition
            // would still block a second edition.
            dropOldIndexCommand.CommandText = "DROP INDEX IF EXISTS \"IX_ShelfGames_IgdbId_OwnedPlatformId_MediaType\"";
            await dropOldIndexCommand.ExecuteNonQueryAsync();

            var indexCommand = connection.CreateCommand();
            indexCommand.CommandText = @"
CREATE UNIQUE INDEX IX_ShelfGames_IgdbId_OwnedPlatformId_MediaType_Edition
    ON ShelfGames(IgdbId, OwnedPlatformId, MediaType, Edition)";
            await indexCommand.ExecuteNonQueryAsync();
        }

        /// <summary>
        /// Adds the IsCustomGame flag column and converts the ShelfGames unique index from a plain
        /// one to a partial one (<c>WHERE IsCustomGame = 0</c>) if the column doesn't already exist,
        /// so manually added games are left out of the uniqueness check.
        /// </summary>
        private static async Task AddShelfGameIsCustomGameColumnAsync(DbConnection connection)
        {
            if (await ColumnExistsAsync(connection, "IsCustomGame"))
            {
                return;
            }

            var addCommand = connection.CreateCommand();
            addCommand.CommandText = "ALTER TABLE ShelfGames ADD COLUMN IsCustomGame INTEGER NOT NULL DEFAULT 0";
            await addCommand.ExecuteNonQueryAsync();

            // Flipping the index from plain → partial requires dropping and recreating
            // (SQLite can't ALTER an index). No backfill needed: every existing row already has
            // IsCustomGame = 0 from the column's DEFAULT.
            var dropOldIndexCommand = connection.CreateCommand();
            // The full index was created without a WHERE clause in the Edition step. It is dropped
            // and recreated under the same name with the filter.
            dropOldIndexCommand.CommandText = "DROP INDEX IF EXISTS \"IX_ShelfGames_IgdbId_OwnedPlatformId_MediaType_Edition\"";
            await dropOldIndexCommand.ExecuteNonQueryAsync();

            var indexCommand = connection.CreateCommand();
            indexCommand.CommandText = @"
CREATE UNIQUE INDEX IX_ShelfGames_IgdbId_OwnedPlatformId_MediaType_Edition
    ON ShelfGames(IgdbId, OwnedPlatformId, MediaType, Edition)
    WHERE IsCustomGame = 0";
            await indexCommand.ExecuteNonQueryAsync();
        }

        /// <summary>
        /// Removes a legacy table-level <c>UNIQUE(IgdbId, OwnedPlatformId, MediaType)</c> constraint
        /// if the ShelfGames table still has one, by rebuilding the table from its own stored CREATE
        /// sql (stripping just that constraint) and copying every row across. The row-count check
        /// before the final swap aborts the whole operation (rolling back) rather than ever dropping
        /// the original table after a short or failed copy.
        /// </summary>
        private static async Task RemoveInlineGameUniqueConstraintIfPresentAsync(DbConnection connection)
        {
            var readSqlCommand = connection.CreateCommand();
            readSqlCommand.CommandText = "SELECT sql FROM sqlite_master WHERE type='table' AND name='ShelfGames'";
            // ExecuteScalar returns null when sqlite_master has no ShelfGames row. In that case
            // there is nothing to strip.
            var createSql = (string?)await readSqlCommand.ExecuteScalarAsync();

            if (createSql == null)
            {
                return;
            }

            // The pattern includes the leading comma, so the constraint entry is removed without
            // leaving a dangling comma. Whitespace and case may vary, as in ", unique ( IgdbId ,
            // OwnedPlatformId , MediaType )". Unique constraints on any other column set are kept.
            var stripped = System.Text.RegularExpressions.Regex.Replace(
                createSql,
                @",\s*UNIQUE\s*\(\s*IgdbId\s*,\s*OwnedPlatformId\s*,\s*MediaType\s*\)",
                "",
                System.Text.RegularExpressions.RegexOptions.IgnoreCase);

            // If the replacement changed nothing, the table has no such constraint and needs no
            // rebuild.
            if (stripped == createSql)
            {
                return;
            }

            // Reuse the original column/constraint list under a temporary table name.
            int openParen = stripped.IndexOf('(');
            // Without an opening parenthesis there is no column list to reuse, so the table is
            // left as it is.
            if (openParen < 0)
            {
                return; // Unexpected shape; skip rather than guess
            }

            // The temporary table reuses everything from the first '(' of the stored CREATE sql,
            // so it gets the same columns in the same order. For example, "CREATE TABLE
            // "ShelfGames" (Id ..., Edition ...)" becomes "CREATE TABLE ShelfGames_edition_rebuild
            // (Id ..., Edition ...)". The positional copy below depends on that identical order.
            var rebuildSql = "CREATE TABLE ShelfGames_edition_rebuild " + stripped.Substring(openParen);

            var beginCommand = connection.CreateCommand();
            beginCommand.CommandText = "BEGIN TRANSACTION";
            // The count, the copy, the drop and the rename form one unit. Either the swap
            // completes or nothing changes.
            await beginCommand.ExecuteNonQueryAsync();

            try
            {
                var countBeforeCommand = connection.CreateCommand();
                countBeforeCommand.CommandText = "SELECT COUNT(*) FROM ShelfGames";
                // SQLite returns COUNT(*) as a 64-bit integer, so the result is unboxed to long.
                var beforeCount = (long)(await countBeforeCommand.ExecuteScalarAsync() ?? 0L);

                var rebuildCommand = connection.CreateCommand();
                rebuildCommand.CommandText = rebuildSql;
                await rebuildCommand.ExecuteNonQueryAsync();

                var copyCommand = connection.CreateCommand();
                // SELECT * copies by position, not by name. This only works because the rebuild
                // table was created from this table's own column list, so column N maps to column
                // N.
                copyCommand.CommandText = "INSERT INTO ShelfGames_edition_rebuild SELECT * FROM ShelfGames";
                await copyCommand.ExecuteNonQueryAsync();

                var countAfterCommand = connection.CreateCommand();
                countAfterCommand.CommandText = "SELECT COUNT(*) FROM ShelfGames_edition_rebuild";
                var afterCount = (long)(await countAfterCommand.ExecuteScalarAsync() ?? 0L);

                // A short copy must never reach the DROP below. Throwing here lands in the catch,
                // which rolls back and leaves the original table and its rows untouched.
                if (afterCount != beforeCount)
                {
                    throw new InvalidOperationException(
                        $"ShelfGames rebuild row count mismatch ({beforeCount} before, {afterCount} after) — aborting rather than risk data loss.");
                }

                var dropCommand = connection.CreateCommand();
                dropCommand.CommandText = "DROP TABLE ShelfGames";
                await dropCommand.ExecuteNonQueryAsync();

                var renameCommand = connection.CreateCommand();
                renameCommand.CommandText = "ALTER TABLE ShelfGames_edition_rebuild RENAME TO ShelfGames";
                await renameCommand.ExecuteNonQueryAsync();

                var commitCommand = connection.CreateCommand();
                commitCommand.CommandText = "COMMIT";
                await commitCommand.ExecuteNonQueryAsync();
            }
            catch
            {
                try
                {
                    var rollbackCommand = connection.CreateCommand();
                    rollbackCommand.CommandText = "ROLLBACK";
                    await rollbackCommand.ExecuteNonQueryAsync();
                }
                catch
                {
                    // Ignore rollback failures, preserve original exception
                }
                // The original exception is rethrown so that startup stops with the real cause.
                throw;
            }
        }

        /// <summary>
        /// Checks whether a column exists in the ShelfGames table.
        /// </summary>
        private static async Task<bool> ColumnExistsAsync(DbConnection connection, string columnName)
        {
            var checkCommand = connection.CreateCommand();
            checkCommand.CommandText = "PRAGMA table_info(ShelfGames)";
            using (var reader = await checkCommand.ExecuteReaderAsync())
            {
                while (await reader.ReadAsync())
                {
                    // The name is compared exactly (ordinal, case-sensitive).
                    if (reader.GetString(1) == columnName)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Creates the OwnedPlatforms table, with a partial unique index on IgdbVersionId,
        /// if it doesn't exist yet. Safe to call repeatedly.
        /// </summary>
        private static async Task EnsureOwnedPlatformsTableAsync(DbConnection connection)
        {
            var checkCommand = connection.CreateCommand();
            checkCommand.CommandText = "SELECT name FROM sqlite_master WHERE type='table' AND name='OwnedPlatforms'";
            // A missing table gives no row, so ExecuteScalar returns null.
            var tableExists = await checkCommand.ExecuteScalarAsync() != null;

            if (!tableExists)
            {
                var createCommand = connection.CreateCommand();
                createCommand.CommandText = @"
CREATE TABLE OwnedPlatforms (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    IgdbPlatformId INTEGER NOT NULL,
    IgdbVersionId INTEGER NULL,
    VersionName TEXT NULL,
    PlatformName TEXT,
    Abbreviation TEXT,
    AlternativeName TEXT,
    Generation INTEGER,
    Summary TEXT,
    LogoImageId TEXT,
    IgdbUrl TEXT,
    AcquisitionDate TEXT,
    Condition TEXT NOT NULL DEFAULT 'Unknown',
    OwnershipStatus TEXT NOT NULL DEFAULT 'Owned',
    PurchasePrice REAL NULL,
    FirmwareVersion TEXT,
    StorageLocation TEXT,
    PersonalNotes TEXT,
    DateAdded TEXT NOT NULL,
    AbbreviationOverride TEXT NULL,
    AlternativeNameOverride TEXT NULL,
    GenerationOverride INTEGER NULL,
    SummaryOverride TEXT NULL,
    Category TEXT NULL,
    CategoryOverride TEXT NULL,
    PlatformFamily TEXT NULL,
    PlatformFamilyOverride TEXT NULL,
    WebsitesJson TEXT NULL,
    WebsitesOverride TEXT NULL,
    Cpu TEXT NULL,
    CpuOverride TEXT NULL,
    Graphics TEXT NULL,
    GraphicsOverride TEXT NULL,
    Memory TEXT NULL,
    MemoryOverride TEXT NULL,
    Storage TEXT NULL,
    StorageOverride TEXT NULL,
    Os TEXT NULL,
    OsOverride TEXT NULL,
    Output TEXT NULL,
    OutputOverride TEXT NULL,
    Resolutions TEXT NULL,
    ResolutionsOverride TEXT NULL,
    Sound TEXT NULL,
    SoundOverride TEXT NULL,
    Media TEXT NULL,
    MediaOverride TEXT NULL,
    Connectivity TEXT NULL,
    ConnectivityOverride TEXT NULL,
    MainManufacturer TEXT NULL,
    MainManufacturerOverride TEXT NULL,
    CompaniesJson TEXT NULL,
    CompaniesOverride TEXT NULL
)";
                await createCommand.ExecuteNonQueryAsync();

                var indexCommand = connection.CreateCommand();
                // The filter exempts rows with a null IgdbVersionId, so any number of platforms
                // without a version can coexist. Rows with a non-null IgdbVersionId must be
                // unique.
                indexCommand.CommandText = @"
CREATE UNIQUE INDEX IX_OwnedPlatforms_IgdbVersionId
    ON OwnedPlatforms(IgdbVersionId)
    WHERE IgdbVersionId IS NOT NULL";
                await indexCommand.ExecuteNonQueryAsync();
            }
        }

        /// <summary>
        /// Adds the CustomLogoPath + UseCustomLogo columns to OwnedPlatforms if they don't
        /// already exist, matching the CustomArtworkPath/UseCustomArtwork pattern for
        /// platform records.
        /// </summary>
        private static async Task EnsureOwnedPlatformCustomLogoColumnsAsync(DbConnection connection)
        {
            // Every OwnedPlatforms helper checks for the table first, so it stays a no-op if the
            // table does not exist.
            var checkCommand = connection.CreateCommand();
            checkCommand.CommandText = "SELECT name FROM sqlite_master WHERE type='table' AND name='OwnedPlatforms'";
            var tableExists = await checkCommand.ExecuteScalarAsync() != null;
            if (!tableExists)
            {
                return;
            }

            var columns = new HashSet<string>();
            var pragmaCommand = connection.CreateCommand();
            pragmaCommand.CommandText = "PRAGMA table_info(OwnedPlatforms)";
            using (var reader = await pragmaCommand.ExecuteReaderAsync())
            {
                while (await reader.ReadAsync())
                {
                    columns.Add(reader.GetString(1));
                }
            }

            if (!columns.Contains("CustomLogoPath"))
            {
                var addCommand = connection.CreateCommand();
                addCommand.CommandText = "ALTER TABLE OwnedPlatforms ADD COLUMN CustomLogoPath TEXT NULL";
                await addCommand.ExecuteNonQueryAsync();
            }
            if (!columns.Contains("UseCustomLogo"))
            {
                var addCommand = connection.CreateCommand();
                // The DEFAULT 0 is required for NOT NULL on ADD COLUMN and sets every existing
                // platform to "not using a custom logo".
                addCommand.CommandText = "ALTER TABLE OwnedPlatforms ADD COLUMN UseCustomLogo INTEGER NOT NULL DEFAULT 0";
                await addCommand.ExecuteNonQueryAsync();
            }
        }

        /// <summary>
        /// Adds the ConsolePhotoPath + UseConsolePhoto columns to OwnedPlatforms if they don't
        /// already exist.
        /// </summary>
        private static async Task EnsureOwnedPlatformConsolePhotoColumnsAsync(DbConnection connection)
        {
            var checkCommand = connection.CreateCommand();
            checkCommand.CommandText = "SELECT name FROM sqlite_master WHERE type='table' AND name='OwnedPlatforms'";
            var tableExists = await checkCommand.ExecuteScalarAsync() != null;
            if (!tableExists)
            {
                return;
            }

            var columns = new HashSet<string>();
            var pragmaCommand = connection.CreateCommand();
            pragmaCommand.CommandText = "PRAGMA table_info(OwnedPlatforms)";
            using (var reader = await pragmaCommand.ExecuteReaderAsync())
            {
                while (await reader.ReadAsync())
                {
                    columns.Add(reader.GetString(1));
                }
            }

            if (!columns.Contains("ConsolePhotoPath"))
            {
                var addCommand = connection.CreateCommand();
                addCommand.CommandText = "ALTER TABLE OwnedPlatforms ADD COLUMN ConsolePhotoPath TEXT NULL";
                await addCommand.ExecuteNonQueryAsync();
            }
            if (!columns.Contains("UseConsolePhoto"))
            {
                var addCommand = connection.CreateCommand();
                addCommand.CommandText = "ALTER TABLE OwnedPlatforms ADD COLUMN UseConsolePhoto INTEGER NOT NULL DEFAULT 0";
                await addCommand.ExecuteNonQueryAsync();
            }
        }

        /// <summary>
        /// Adds the OwnershipStatus + PurchasePrice columns to OwnedPlatforms if they don't already
        /// exist.
        /// </summary>
        private static async Task EnsureOwnedPlatformOwnershipColumnsAsync(DbConnection connection)
        {
            var checkCommand = connection.CreateCommand();
            checkCommand.CommandText = "SELECT name FROM sqlite_master WHERE type='table' AND name='OwnedPlatforms'";
            var tableExists = await checkCommand.ExecuteScalarAsync() != null;
            if (!tableExists)
            {
                return;
            }

            var columns = new HashSet<string>();
            var pragmaCommand = connection.CreateCommand();
            pragmaCommand.CommandText = "PRAGMA table_info(OwnedPlatforms)";
            using (var reader = await pragmaCommand.ExecuteReaderAsync())
            {
                while (await reader.ReadAsync())
                {
                    columns.Add(reader.GetString(1));
                }
            }

            if (!columns.Contains("OwnershipStatus"))
            {
                var addCommand = connection.CreateCommand();
                // Existing platform rows get 'Owned' through the DEFAULT.
                addCommand.CommandText = "ALTER TABLE OwnedPlatforms ADD COLUMN OwnershipStatus TEXT NOT NULL DEFAULT 'Owned'";
                await addCommand.ExecuteNonQueryAsync();
            }
            if (!columns.Contains("PurchasePrice"))
            {
                var addCommand = connection.CreateCommand();
                addCommand.CommandText = "ALTER TABLE OwnedPlatforms ADD COLUMN PurchasePrice REAL NULL";
                await addCommand.ExecuteNonQueryAsync();
            }
        }

        /// <summary>
        /// Adds the Edition column to OwnedPlatforms if it doesn't already exist.
        /// </summary>
        private static async Task EnsureOwnedPlatformEditionColumnAsync(DbConnection connection)
        {
            var checkCommand = connection.CreateCommand();
            checkCommand.CommandText = "SELECT name FROM sqlite_master WHERE type='table' AND name='OwnedPlatforms'";
            var tableExists = await checkCommand.ExecuteScalarAsync() != null;
            if (!tableExists)
            {
                return;
            }

            var columns = new HashSet<string>();
            var pragmaCommand = connection.CreateCommand();
            pragmaCommand.CommandText = "PRAGMA table_info(OwnedPlatforms)";
            using (var reader = await pragmaCommand.ExecuteReaderAsync())
            {
                while (await reader.ReadAsync())
                {
                    columns.Add(reader.GetString(1));
                }
            }

            if (!columns.Contains("Edition"))
            {
                var addCommand = connection.CreateCommand();
                // Existing platforms become 'Standard' through the column default.
                addCommand.CommandText = "ALTER TABLE OwnedPlatforms ADD COLUMN Edition TEXT NOT NULL DEFAULT 'Standard'";
                await addCommand.ExecuteNonQueryAsync();
            }
        }

        /// <summary>
        /// Adds the four per-field nullable override columns to OwnedPlatforms if they don't already
        /// exist. Safe to call repeatedly; no constraint changes needed.
        /// </summary>
        private static async Task EnsureOwnedPlatformFieldOverrideColumnsAsync(DbConnection connection)
        {
            var checkCommand = connection.CreateCommand();
            checkCommand.CommandText = "SELECT name FROM sqlite_master WHERE type='table' AND name='OwnedPlatforms'";
            var tableExists = await checkCommand.ExecuteScalarAsync() != null;
            if (!tableExists)
            {
                return;
            }

            var columns = new HashSet<string>();
            var pragmaCommand = connection.CreateCommand();
            pragmaCommand.CommandText = "PRAGMA table_info(OwnedPlatforms)";
            using (var reader = await pragmaCommand.ExecuteReaderAsync())
            {
                while (await reader.ReadAsync())
                {
                    columns.Add(reader.GetString(1));
                }
            }

            // Add the four override columns if missing
            if (!columns.Contains("AbbreviationOverride"))
            {
                var addCommand = connection.CreateCommand();
                addCommand.CommandText = "ALTER TABLE OwnedPlatforms ADD COLUMN AbbreviationOverride TEXT NULL";
                await addCommand.ExecuteNonQueryAsync();
            }
            if (!columns.Contains("AlternativeNameOverride"))
            {
                var addCommand = connection.CreateCommand();
                addCommand.CommandText = "ALTER TABLE OwnedPlatforms ADD COLUMN AlternativeNameOverride TEXT NULL";
                await addCommand.ExecuteNonQueryAsync();
            }
            if (!columns.Contains("GenerationOverride"))
            {
                var addCommand = connection.CreateCommand();
                addCommand.CommandText = "ALTER TABLE OwnedPlatforms ADD COLUMN GenerationOverride INTEGER NULL";
                await addCommand.ExecuteNonQueryAsync();
            }
            if (!columns.Contains("SummaryOverride"))
            {
                var addCommand = connection.CreateCommand();
                addCommand.CommandText = "ALTER TABLE OwnedPlatforms ADD COLUMN SummaryOverride TEXT NULL";
                await addCommand.ExecuteNonQueryAsync();
            }
        }

        /// <summary>
        /// Adds the further platform-metadata columns to OwnedPlatforms if they don't already
        /// exist — idempotent, no row rebuild needed.
        /// </summary>
        private static async Task EnsureOwnedPlatformMetadataColumnsAsync(DbConnection connection)
        {
            var checkCommand = connection.CreateCommand();
            checkCommand.CommandText = "SELECT name FROM sqlite_master WHERE type='table' AND name='OwnedPlatforms'";
            var tableExists = await checkCommand.ExecuteScalarAsync() != null;
            if (!tableExists)
            {
                return;
            }

            var columns = new HashSet<string>();
            var pragmaCommand = connection.CreateCommand();
            pragmaCommand.CommandText = "PRAGMA table_info(OwnedPlatforms)";
            using (var reader = await pragmaCommand.ExecuteReaderAsync())
            {
                while (await reader.ReadAsync())
                {
                    columns.Add(reader.GetString(1));
                }
            }

            string[] textColumns =
            {
                "Category", "CategoryOverride", "PlatformFamily", "PlatformFamilyOverride",
                "WebsitesJson", "WebsitesOverride",
                "Cpu", "CpuOverride", "Graphics", "GraphicsOverride",
                "Memory", "MemoryOverride", "Storage", "StorageOverride",
                "Os", "OsOverride", "Output", "OutputOverride",
                "Resolutions", "ResolutionsOverride", "Sound", "SoundOverride",
                "Media", "MediaOverride", "Connectivity", "ConnectivityOverride",
                "MainManufacturer", "MainManufacturerOverride",
                "CompaniesJson", "CompaniesOverride"
            };
            foreach (var column in textColumns)
            {
                if (!columns.Contains(column))
                {
                    var addCommand = connection.CreateCommand();
                    addCommand.CommandText = $"ALTER TABLE OwnedPlatforms ADD COLUMN {column} TEXT NULL";
                    await addCommand.ExecuteNonQueryAsync();
                }
            }
        }

        /// <summary>
        /// Ensures the OwnedPlatforms table has IgdbVersionId + VersionName columns and a unique
        /// index keyed on IgdbVersionId. If the pre-versions table is detected (UNIQUE constraint
        /// on IgdbPlatformId), rebuilds it without that constraint. Safe to call repeatedly.
        /// </summary>
        private static async Task EnsureOwnedPlatformVersionColumnsAsync(DbConnection connection)
        {
            // Check if table exists at all
            var checkCommand = connection.CreateCommand();
            checkCommand.CommandText = "SELECT name FROM sqlite_master WHERE type='table' AND name='OwnedPlatforms'";
            var tableExists = await checkCommand.ExecuteScalarAsync() != null;
            if (!tableExists)
            {
                // Returns early when the table does not exist.
                return; // table will be created by EnsureOwnedPlatformsTableAsync
            }

            // Check for the old UNIQUE constraint by reading the DDL of the table
            var ddlCommand = connection.CreateCommand();
            ddlCommand.CommandText = "SELECT sql FROM sqlite_master WHERE type='table' AND name='OwnedPlatforms'";
            var ddl = (string?)await ddlCommand.ExecuteScalarAsync();

            // This is a plain substring test. Only the exact spelling "UNIQUE(IgdbPlatformId)",
            // with no spaces, is detected as the pre-versions layout.
            if (ddl != null && ddl.Contains("UNIQUE(IgdbPlatformId)"))
            {
                // Need to rebuild table without old UNIQUE constraint
                await RebuildOwnedPlatformsWithoutUniqueConstraintAsync(connection);
                // The rebuilt table already declares IgdbVersionId, VersionName and the index, so
                // the column and index checks below are not needed.
                return; // rebuild includes the new columns + index
            }

            // Table exists; check columns individually
            var columns = new HashSet<string>();
            var pragmaCommand = connection.CreateCommand();
            pragmaCommand.CommandText = "PRAGMA table_info(OwnedPlatforms)";
            using (var reader = await pragmaCommand.ExecuteReaderAsync())
            {
                while (await reader.ReadAsync())
                {
                    columns.Add(reader.GetString(1));
                }
            }

            if (!columns.Contains("IgdbVersionId"))
            {
                var addCommand = connection.CreateCommand();
                addCommand.CommandText = "ALTER TABLE OwnedPlatforms ADD COLUMN IgdbVersionId INTEGER NULL";
                await addCommand.ExecuteNonQueryAsync();
            }
            if (!columns.Contains("VersionName"))
            {
                var addCommand = connection.CreateCommand();
                addCommand.CommandText = "ALTER TABLE OwnedPlatforms ADD COLUMN VersionName TEXT NULL";
                await addCommand.ExecuteNonQueryAsync();
            }

            // Ensure the unique index on IgdbVersionId exists
            var indexCheckCommand = connection.CreateCommand();
            indexCheckCommand.CommandText = "SELECT name FROM sqlite_master WHERE type='index' AND name='IX_OwnedPlatforms_IgdbVersionId'";
            var indexExists = await indexCheckCommand.ExecuteScalarAsync() != null;
            if (!indexExists)
            {
                var dropCommand = connection.CreateCommand();
                // The old index on IgdbPlatformId is dropped, so one platform can be owned in
                // several versions. Uniqueness then moves to IgdbVersionId.
                dropCommand.CommandText = "DROP INDEX IF EXISTS \"IX_OwnedPlatforms_IgdbPlatformId\"";
                await dropCommand.ExecuteNonQueryAsync();

                var createCommand = connection.CreateCommand();
                createCommand.CommandText = @"
CREATE UNIQUE INDEX IX_OwnedPlatforms_IgdbVersionId
    ON OwnedPlatforms(IgdbVersionId)
    WHERE IgdbVersionId IS NOT NULL";
                await createCommand.ExecuteNonQueryAsync();
            }
        }

        /// <summary>
        /// Rebuilds the OwnedPlatforms table without the legacy UNIQUE(IgdbPlatformId) constraint,
        /// copying all existing data inside its own transaction.
        /// </summary>
        private static async Task RebuildOwnedPlatformsWithoutUniqueConstraintAsync(DbConnection connection)
        {
            var cmd = connection.CreateCommand();
            cmd.CommandText = "BEGIN TRANSACTION";
            // The same command object is reused for every statement, so each step sets CommandText
            // before it runs.
            await cmd.ExecuteNonQueryAsync();

            try
            {
                // Get list of columns in the existing table to dynamically build the INSERT
                var columns = new List<string>();
                var pragmaCommand = connection.CreateCommand();
                pragmaCommand.CommandText = "PRAGMA table_info(OwnedPlatforms)";
                using (var reader = await pragmaCommand.ExecuteReaderAsync())
                {
                    while (await reader.ReadAsync())
                    {
                        columns.Add(reader.GetString(1));
                    }
                }

                cmd.CommandText = @"
CREATE TABLE OwnedPlatforms_new (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    IgdbPlatformId INTEGER NOT NULL,
    IgdbVersionId INTEGER NULL,
    VersionName TEXT NULL,
    PlatformName TEXT,
    Abbreviation TEXT,
    AlternativeName TEXT,
    Generation INTEGER,
    Summary TEXT,
    LogoImageId TEXT,
    IgdbUrl TEXT,
    AcquisitionDate TEXT,
    Condition TEXT NOT NULL DEFAULT 'Unknown',
    OwnershipStatus TEXT NOT NULL DEFAULT 'Owned',
    PurchasePrice REAL NULL,
    FirmwareVersion TEXT,
    StorageLocation TEXT,
    PersonalNotes TEXT,
    DateAdded TEXT NOT NULL,
    CustomLogoPath TEXT NULL,
    UseCustomLogo INTEGER NOT NULL DEFAULT 0,
    AbbreviationOverride TEXT NULL,
    AlternativeNameOverride TEXT NULL,
    GenerationOverride INTEGER NULL,
    SummaryOverride TEXT NULL,
    Category TEXT NULL,
    CategoryOverride TEXT NULL,
    PlatformFamily TEXT NULL,
    PlatformFamilyOverride TEXT NULL,
    WebsitesJson TEXT NULL,
    WebsitesOverride TEXT NULL,
    Cpu TEXT NULL,
    CpuOverride TEXT NULL,
    Graphics TEXT NULL,
    GraphicsOverride TEXT NULL,
    Memory TEXT NULL,
    MemoryOverride TEXT NULL,
    Storage TEXT NULL,
    StorageOverride TEXT NULL,
    Os TEXT NULL,
    OsOverride TEXT NULL,
    Output TEXT NULL,
    OutputOverride TEXT NULL,
    Resolutions TEXT NULL,
    ResolutionsOverride TEXT NULL,
    Sound TEXT NULL,
    SoundOverride TEXT NULL,
    Media TEXT NULL,
    MediaOverride TEXT NULL,
    Connectivity TEXT NULL,
    ConnectivityOverride TEXT NULL,
    MainManufacturer TEXT NULL,
    MainManufacturerOverride TEXT NULL,
    CompaniesJson TEXT NULL,
    CompaniesOverride TEXT NULL
)";
                await cmd.ExecuteNonQueryAsync();

                // Copy data from old table to new
                var columnList = string.Join(", ", columns);
                // The column names come from the old table, so every one of them must also exist
                // in OwnedPlatforms_new. If any is missing, the INSERT fails and the whole rebuild
                // rolls back. New-table columns that the old table lacks take their declared
                // defaults, such as UseCustomLogo = 0.
                cmd.CommandText = $"INSERT INTO OwnedPlatforms_new ({columnList}) SELECT {columnList} FROM OwnedPlatforms";
                await cmd.ExecuteNonQueryAsync();

                // Drop old table
                cmd.CommandText = "DROP TABLE OwnedPlatforms";
                await cmd.ExecuteNonQueryAsync();

                // Rename new table
                cmd.CommandText = "ALTER TABLE OwnedPlatforms_new RENAME TO OwnedPlatforms";
                await cmd.ExecuteNonQueryAsync();

                // Create unique index on IgdbVersionId
                cmd.CommandText = @"
CREATE UNIQUE INDEX IX_OwnedPlatforms_IgdbVersionId
    ON OwnedPlatforms(IgdbVersionId)
    WHERE IgdbVersionId IS NOT NULL";
                await cmd.ExecuteNonQueryAsync();

                cmd.CommandText = "COMMIT";
                await cmd.ExecuteNonQueryAsync();
            }
            catch
            {
                try
                {
                    cmd.CommandText = "ROLLBACK";
                    await cmd.ExecuteNonQueryAsync();
                }
                catch
                {
                    // Ignore rollback failures, preserve original exception
                }
                throw;
            }
        }

        /// <summary>
        /// Creates the PlatformSpineStyles table, with a case-insensitive unique index on
        /// PlatformName, if it doesn't exist yet. A no-op when the table already exists.
        /// </summary>
        private static async Task EnsurePlatformSpineStylesTableAsync(DbConnection connection)
        {
            var checkCommand = connection.CreateCommand();
            checkCommand.CommandText = "SELECT name FROM sqlite_master WHERE type='table' AND name='PlatformSpineStyles'";
            var tableExists = await checkCommand.ExecuteScalarAsync() != null;

            if (!tableExists)
            {
                var createCommand = connection.CreateCommand();
                createCommand.CommandText = @"
CREATE TABLE PlatformSpineStyles (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    PlatformName TEXT NOT NULL,
    BackgroundColorOverride TEXT NULL,
    ForegroundColorOverride TEXT NULL,
    AbbreviationOverride TEXT NULL
)";
                await createCommand.ExecuteNonQueryAsync();

                var indexCommand = connection.CreateCommand();
                indexCommand.CommandText = @"
CREATE UNIQUE INDEX IX_PlatformSpineStyles_PlatformName
    ON PlatformSpineStyles(PlatformName COLLATE NOCASE)";
                await indexCommand.ExecuteNonQueryAsync();
            }
        }

        /// <summary>
        /// Creates the EditionBadgeStyles table, with a case-insensitive unique index on
        /// EditionName, if it doesn't exist yet. A no-op when the table already exists.
        /// </summary>
        private static async Task EnsureEditionBadgeStylesTableAsync(DbConnection connection)
        {
            var checkCommand = connection.CreateCommand();
            checkCommand.CommandText = "SELECT name FROM sqlite_master WHERE type='table' AND name='EditionBadgeStyles'";
            var tableExists = await checkCommand.ExecuteScalarAsync() != null;

            if (!tableExists)
            {
                var createCommand = connection.CreateCommand();
                createCommand.CommandText = @"
CREATE TABLE EditionBadgeStyles (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    EditionName TEXT NOT NULL,
    BackgroundColorOverride TEXT NULL,
    ForegroundColorOverride TEXT NULL,
    LabelOverride TEXT NULL
)";
                await createCommand.ExecuteNonQueryAsync();

                var indexCommand = connection.CreateCommand();
                indexCommand.CommandText = @"
CREATE UNIQUE INDEX IX_EditionBadgeStyles_EditionName
    ON EditionBadgeStyles(EditionName COLLATE NOCASE)";
                await indexCommand.ExecuteNonQueryAsync();
            }
        }

        /// <summary>
        /// Creates the GameTrivia table, with an index on ShelfGameId, if it doesn't exist yet.
        /// A no-op when the table already exists.
        /// </summary>
        private static async Task EnsureGameTriviaTableAsync(DbConnection connection)
        {
            var checkCommand = connection.CreateCommand();
            checkCommand.CommandText = "SELECT name FROM sqlite_master WHERE type='table' AND name='GameTrivia'";
            var tableExists = await checkCommand.ExecuteScalarAsync() != null;

            if (!tableExists)
            {
                var createCommand = connection.CreateCommand();
                createCommand.CommandText = @"
CREATE TABLE GameTrivia (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    ShelfGameId INTEGER NOT NULL,
    Text TEXT NOT NULL,
    SortOrder INTEGER NOT NULL,
    CONSTRAINT FK_GameTrivia_ShelfGames_ShelfGameId FOREIGN KEY (ShelfGameId)
        REFERENCES ShelfGames (Id) ON DELETE CASCADE
)";
                await createCommand.ExecuteNonQueryAsync();

                var indexCommand = connection.CreateCommand();
                // The non-unique index speeds up lookups of all trivia for one game. One game may
                // have many entries.
                indexCommand.CommandText = "CREATE INDEX IX_GameTrivia_ShelfGameId ON GameTrivia(ShelfGameId)";
                await indexCommand.ExecuteNonQueryAsync();
            }
        }

        /// <summary>
        /// Creates the GameVoiceActors table, with an index on ShelfGameId, if it doesn't exist yet.
        /// A no-op when the table already exists.
        /// </summary>
        private static async Task EnsureGameVoiceActorsTableAsync(DbConnection connection)
        {
            var checkCommand = connection.CreateCommand();
            checkCommand.CommandText = "SELECT name FROM sqlite_master WHERE type='table' AND name='GameVoiceActors'";
            var tableExists = await checkCommand.ExecuteScalarAsync() != null;

            if (!tableExists)
            {
                var createCommand = connection.CreateCommand();
                createCommand.CommandText = @"
CREATE TABLE GameVoiceActors (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    ShelfGameId INTEGER NOT NULL,
    ActorName TEXT NOT NULL,
    CharacterName TEXT NULL,
    SortOrder INTEGER NOT NULL,
    CONSTRAINT FK_GameVoiceActors_ShelfGames_ShelfGameId FOREIGN KEY (ShelfGameId)
        REFERENCES ShelfGames (Id) ON DELETE CASCADE
)";
                await createCommand.ExecuteNonQueryAsync();

                var indexCommand = connection.CreateCommand();
                // Many voice actors can belong to one game, so this index is not unique.
                indexCommand.CommandText = "CREATE INDEX IX_GameVoiceActors_ShelfGameId ON GameVoiceActors(ShelfGameId)";
                await indexCommand.ExecuteNonQueryAsync();
            }
        }

        /// <summary>
        /// Rebuilds a ShelfGames table that predates the Id column into the layout with an
        /// Id primary key and per-platform rows.
        /// </summary>
        private static async Task PerformSchemaMigrationAsync(DbConnection connection)
        {
            var command = connection.CreateCommand();
            // The create, copy, drop and rename run as one transaction, so a failure leaves the
            // old-layout table as it was.
            command.CommandText = "BEGIN TRANSACTION";
            await command.ExecuteNonQueryAsync();

            try
            {
                // Create new table with correct primary key and multi-platform support
                command.CommandText = @"
CREATE TABLE ShelfGames_new (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    IgdbId INTEGER NOT NULL,
    OwnedPlatformId INTEGER NOT NULL DEFAULT 0,
    OwnedPlatformName TEXT,
    MediaType TEXT NOT NULL DEFAULT 'Unknown',
    Name TEXT,
    CoverImageId TEXT,
    Genre TEXT,
    PlatformsJson TEXT,
    FirstReleaseDate TEXT,
    Summary TEXT,
    IgdbUrl TEXT,
    GenresJson TEXT,
    ThemesJson TEXT,
    GameModesJson TEXT,
    PlayerPerspectivesJson TEXT,
    InvolvedCompaniesJson TEXT,
    ScreenshotsJson TEXT,
    VideosJson TEXT,
    ArtworksJson TEXT,
    WebsitesJson TEXT,
    SimilarGamesJson TEXT,
    ReleaseDatesJson TEXT,
    DateAdded TEXT NOT NULL,
    OwnershipStatus TEXT NOT NULL,
    DateAcquired TEXT,
    PurchasePrice REAL NULL,
    LoanStatus TEXT NOT NULL,
    LoanedTo TEXT,
    BorrowedFrom TEXT,
    DateLoaned TEXT,
    ExpectedReturnDate TEXT,
    ReturnedDate TEXT,
    UserRating INTEGER,
    PlayStatus TEXT NOT NULL,
    PersonalNotes TEXT,
    CustomArtworkPath TEXT,
    UseCustomArtwork INTEGER NOT NULL DEFAULT 0,
    GenresOverride TEXT NULL,
    DeveloperOverride TEXT NULL,
    PublisherOverride TEXT NULL,
    FirstReleaseDateOverride TEXT NULL,
    ThemesOverride TEXT NULL,
    GameModesOverride TEXT NULL,
    PlayerPerspectivesOverride TEXT NULL,
    SummaryOverride TEXT NULL,
    IgdbRating REAL NULL,
    IgdbRatingOverride REAL NULL,
    AggregatedRating REAL NULL,
    AggregatedRatingOverride REAL NULL,
    Category TEXT NULL,
    CategoryOverride TEXT NULL,
    ReleaseStatus TEXT NULL,
    ReleaseStatusOverride TEXT NULL,
    Storyline TEXT NULL,
    StorylineOverride TEXT NULL,
    FranchisesJson TEXT NULL,
    Franchise TEXT NULL,
    FranchiseOverride TEXT NULL,
    KeywordsJson TEXT NULL,
    KeywordsOverride TEXT NULL,
    AlternativeNamesJson TEXT NULL,
    AlternativeNamesOverride TEXT NULL,
    MultiplayerModesJson TEXT NULL,
    MultiplayerModesOverride TEXT NULL,
    AgeRatingsJson TEXT NULL,
    AgeRatingsOverride TEXT NULL,
    RelatedTitlesJson TEXT NULL,
    RelatedTitlesOverride TEXT NULL,
    MediaFormat TEXT NOT NULL DEFAULT 'Unknown',
    Completeness TEXT NOT NULL DEFAULT 'Unknown',
    Condition TEXT NOT NULL DEFAULT 'Unknown',
    UNIQUE(IgdbId, OwnedPlatformId, MediaType)
)";
                await command.ExecuteNonQueryAsync();

                // Migrate existing data with a default OwnedPlatformId derived from
                // the first element of PlatformsJson (if it's there)
                command.CommandText = @"
INSERT INTO ShelfGames_new (
    IgdbId, OwnedPlatformId, OwnedPlatformName, MediaType,
    Name, CoverImageId, Genre, PlatformsJson, FirstReleaseDate, Summary, IgdbUrl, DateAdded,
    OwnershipStatus, DateAcquired, LoanStatus, LoanedTo, BorrowedFrom, DateLoaned,
    ExpectedReturnDate, ReturnedDate, UserRating, PlayStatus, PersonalNotes,
    CustomArtworkPath, UseCustomArtwork
)
SELECT
    IgdbId,
    COALESCE(CAST(json_extract(PlatformsJson, '$[0].id') AS INTEGER), 0),
    COALESCE(json_extract(PlatformsJson, '$[0].name'), 'Unknown'),
    'Unknown' as MediaType,
    Name, CoverImageId, Genre, PlatformsJson, FirstReleaseDate, Summary, IgdbUrl, DateAdded,
    OwnershipStatus, DateAcquired, LoanStatus, LoanedTo, BorrowedFrom, DateLoaned,
    ExpectedReturnDate, ReturnedDate, UserRating, PlayStatus, PersonalNotes,
    NULL, 0
FROM ShelfGames
ORDER BY IgdbId";
                await command.ExecuteNonQueryAsync();

                // Replace old table
                command.CommandText = "DROP TABLE ShelfGames";
                await command.ExecuteNonQueryAsync();

                // The rename happens only after the old table is dropped, because the name
                // ShelfGames must be free.
                command.CommandText = "ALTER TABLE ShelfGames_new RENAME TO ShelfGames";
                await command.ExecuteNonQueryAsync();

                // Commit transaction
                command.CommandText = "COMMIT";
                await command.ExecuteNonQueryAsync();
            }
            catch (Exception)
            {
                // CommandText is set before the inner try, so only the ROLLBACK itself can fail
                // there. That failure is swallowed in favor of the original exception.
                command.CommandText = "ROLLBACK";
                try
                {
                    await command.ExecuteNonQueryAsync();
                }
                catch
                {
                    // Ignore rollback failures, preserve original exception
                }
                throw;
            }
        }
    }
}
