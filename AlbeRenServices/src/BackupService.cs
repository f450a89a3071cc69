using AlbeRen.AlbeRenServices.Models;
using Newtonsoft.Json;

namespace AlbeRen.AlbeRenServices;

/// <summary>
/// One item of a backup that is already on the shelf: a game (IsGame) or a platform.
/// </summary>
public class ImportConflict
{
    public bool IsGame { get; init; }
    public string Label { get; init; } = "";
}

/// <summary>
/// Counts of what an import did; ToString is the one-line summary the callers print.
/// </summary>
public class ImportResult
{
    public int GamesAdded { get; set; }
    public int GamesUpdated { get; set; }
    public int GamesSkipped { get; set; }
    public int PlatformsAdded { get; set; }
    public int PlatformsUpdated { get; set; }
    public int PlatformsSkipped { get; set; }

    public override string ToString() =>
        $"Games: {GamesAdded} added, {GamesUpdated} updated, {GamesSkipped} skipped. " +
        $"Platforms: {PlatformsAdded} added, {PlatformsUpdated} updated, {PlatformsSkipped} skipped.";
}

/// <summary>
/// Writes the whole shelf (games with trivia and cast, owned platforms) to a JSON ShelfBackup and
/// reads it back. A backup platform matches a stored one by version id, or by platform id when it
/// has no version (the rule PlatformManagementService adds by); a game matches by the fields of
/// ShelfRepository's duplicate checks (its OwnedPlatformId is the IGDB platform id).
/// </summary>
public class BackupService : IBackupService
{
    private static readonly JsonSerializerSettings Settings = new()
    {
        Formatting = Formatting.Indented,
        ObjectCreationHandling = ObjectCreationHandling.Replace
    };

    private readonly IShelfRepository _shelfRepository;
    private readonly IPlatformRepository _platformRepository;

    public BackupService(IShelfRepository shelfRepository, IPlatformRepository platformRepository)
    {
        _shelfRepository = shelfRepository ?? throw new ArgumentNullException(nameof(shelfRepository));
        _platformRepository = platformRepository ?? throw new ArgumentNullException(nameof(platformRepository));
    }

    public async Task ExportAsync(string outputPath)
    {
        var backup = new ShelfBackup
        {
            ExportedAt = DateTimeOffset.UtcNow,
            Games = await _shelfRepository.GetAllAsync(),
            Platforms = await _platformRepository.GetAllAsync()
        };
        await File.WriteAllTextAsync(outputPath, JsonConvert.SerializeObject(backup, Settings));
    }

    public async Task<(List<ImportConflict> Conflicts, ShelfBackup Backup)> GetConflictsAsync(string inputPath)
    {
        var plan = await PlanAsync(inputPath);
        var conflicts = plan.Platforms.Where(p => p.Existing != null)
            .Select(p => new ImportConflict { IsGame = false, Label = PlatformLabel(p.Item) })
            .Concat(plan.Games.Where(g => g.Existing != null)
                .Select(g => new ImportConflict { IsGame = true, Label = GameLabel(g.Item) }))
            .ToList();
        return (conflicts, plan.Backup);
    }

    /// <summary>
    /// Overwrite replaces each stored item that conflicts with the backup's copy (keeping its id);
    /// any other strategy merges: conflicts keep the stored copy. Items without a conflict are added.
    /// </summary>
    public async Task<ImportResult> ImportAsync(string inputPath, ImportStrategy strategy)
    {
        var overwrite = strategy == ImportStrategy.Overwrite;
        var plan = await PlanAsync(inputPath);
        var result = new ImportResult();
        foreach (var (item, existing) in plan.Platforms)
        {
            if (existing == null)
            {
                item.Id = 0;
                await _platformRepository.AddAsync(item);
                result.PlatformsAdded++;
            }
            else if (overwrite)
            {
                var id = existing.Id;
                JsonConvert.PopulateObject(JsonConvert.SerializeObject(item, Settings), existing, Settings);
                existing.Id = id;
                await _platformRepository.UpdateAsync(existing);
                result.PlatformsUpdated++;
            }
            else
            {
                result.PlatformsSkipped++;
            }
        }

        foreach (var (item, existing) in plan.Games)
        {
            item.Trivia.ForEach(t => { t.Id = 0; t.ShelfGameId = 0; });
            item.VoiceActors.ForEach(a => { a.Id = 0; a.ShelfGameId = 0; });
            if (existing == null)
            {
                item.Id = 0;
                await _shelfRepository.AddAsync(item);
                result.GamesAdded++;
            }
            else if (overwrite)
            {
                var id = existing.Id;
                JsonConvert.PopulateObject(JsonConvert.SerializeObject(item, Settings), existing, Settings);
                existing.Id = id;
                existing.Trivia.ForEach(t => t.ShelfGameId = id);
                existing.VoiceActors.ForEach(a => a.ShelfGameId = id);
                await _shelfRepository.UpdateAsync(existing);
                result.GamesUpdated++;
            }
            else
            {
                result.GamesSkipped++;
            }
        }
        return result;
    }

    private sealed record ImportPlan(
        ShelfBackup Backup,
        List<(OwnedPlatform Item, OwnedPlatform? Existing)> Platforms,
        List<(ShelfGame Item, ShelfGame? Existing)> Games);

    /// <summary>
    /// Reads the backup and pairs each of its items with the stored item it conflicts with, if any.
    /// Reads only; nothing is written.
    /// </summary>
    private async Task<ImportPlan> PlanAsync(string inputPath)
    {
        var backup = JsonConvert.DeserializeObject<ShelfBackup>(await File.ReadAllTextAsync(inputPath), Settings)
            ?? throw new InvalidDataException($"'{inputPath}' is not a shelf backup.");
        if (backup.SchemaVersion > new ShelfBackup().SchemaVersion)
            throw new InvalidDataException($"Backup schema version {backup.SchemaVersion} is newer than this program supports.");

        var storedPlatforms = await _platformRepository.GetAllAsync();
        var platforms = backup.Platforms
            .Select(p => (p, storedPlatforms.FirstOrDefault(s => p.IgdbVersionId.HasValue
                ? s.IgdbVersionId == p.IgdbVersionId
                : s.IgdbPlatformId == p.IgdbPlatformId)))
            .ToList();
        var storedGames = await _shelfRepository.GetAllAsync();
        var games = backup.Games
            .Select(g => (g, storedGames.FirstOrDefault(s => SameGame(s, g))))
            .ToList();

        return new ImportPlan(backup, platforms, games);
    }

    private static bool SameGame(ShelfGame stored, ShelfGame item)
    {
        if (stored.MediaType != item.MediaType || stored.Edition != item.Edition || stored.IsCustomGame != item.IsCustomGame)
            return false;
        return item.IsCustomGame
            ? string.Equals(stored.EffectiveName, item.EffectiveName, StringComparison.OrdinalIgnoreCase)
              && string.Equals(stored.OwnedPlatformName, item.OwnedPlatformName, StringComparison.OrdinalIgnoreCase)
            : stored.IgdbId == item.IgdbId && stored.OwnedPlatformId == item.OwnedPlatformId;
    }

    private static string GameLabel(ShelfGame game) =>
        $"{game.EffectiveName} ({game.OwnedPlatformName ?? "no platform"}, {game.MediaType}, {game.Edition})";

    private static string PlatformLabel(OwnedPlatform platform) =>
        string.IsNullOrWhiteSpace(platform.VersionName) ? platform.PlatformName : $"{platform.PlatformName} ({platform.VersionName})";
}
