using AlbeRen.AlbeRenServices.Data;
using AlbeRen.AlbeRenServices.Models;
using Microsoft.EntityFrameworkCore;

namespace AlbeRen.AlbeRenServices;

/// <summary>
/// Repository implementation for reading and persisting shelf data in the local SQLite database.
/// </summary>
public class ShelfRepository : IShelfRepository
{
    private readonly AlbeRenDbContext _context;

    /// <summary>
    /// Initializes a new instance of the <see cref="ShelfRepository"/> class.
    /// </summary>
    /// <param name="context">The database context that provides access to shelf data.</param>
    public ShelfRepository(AlbeRenDbContext context)
    {
        _context = context ?? throw new ArgumentNullException(nameof(context));
    }

    /// <summary>
    /// Ensures that the underlying SQLite database and schema exist.
    /// </summary>
    /// <returns>A task that completes once the database is initialized.</returns>
    public async Task EnsureCreatedAsync()
    {
        // EnsureCreated builds the schema only when the database does not exist. It applies no
        // migrations and does not alter an existing database.
        await _context.Database.EnsureCreatedAsync();
    }

    /// <summary>
    /// Retrieves all shelf games ordered by sort title (custom override 
    /// falls back to the item's name).
    /// </summary>
    /// <returns>A list of all shelf games.</returns>
    public async Task<List<ShelfGame>> GetAllAsync()
    {
        // An empty-string override falls back to Name, so such games sort under their catalogue
        // name.
        return await ShelfGamesWithDetails()
            .OrderBy(g => g.NameOverride != null && g.NameOverride != "" ? g.NameOverride : g.Name)
            .ToListAsync();
    }

    /// <summary>
    /// Base queryable for all ShelfGame reads. Eagerly loads the Trivia and
    /// VoiceActors child collections so the detail view can render every
    /// stored value without extra round-trips, and uses a split query to keep
    /// the cross-join of child rows manageable as those collections grow.
    /// </summary>
    private IQueryable<ShelfGame> ShelfGamesWithDetails()
    {
        // A split query issues a separate SQL statement for each included collection instead of
        // one joined result.
        return _context.ShelfGames
            .Include(g => g.Trivia)
            .Include(g => g.VoiceActors)
            .AsSplitQuery();
    }

    /// <summary>
    /// Retrieves a specific shelf game by its IGDB identifier.
    /// </summary>
    public async Task<ShelfGame?> GetByIdAsync(long igdbId)
    {
        // Several copies can share an IGDB id. With no ordering, the copy returned is not fixed;
        // use GetByIgdbIdAsync to get all of them.
        return await ShelfGamesWithDetails()
            .FirstOrDefaultAsync(g => g.IgdbId == igdbId);
    }

    /// <summary>
    /// Retrieves all shelf game records associated with the specified IGDB identifier.
    /// </summary>
    /// <remarks>Multiple records may share the same IGDB identifier, such as when the same game is
    /// stored in different editions or on different platforms. The results are ordered by the name of the owned
    /// platform in ascending order.</remarks>
    /// <param name="igdbId">The IGDB identifier to search for.</param>
    /// <returns>A list of shelf game records that match the specified IGDB identifier, ordered by owned platform name. The
    /// list will be empty if no matches are found.</returns>
    public async Task<List<ShelfGame>> GetByIgdbIdAsync(long igdbId)
    {
        // Copies of one game are ordered by the platform they are owned on.
        return await ShelfGamesWithDetails()
            .Where(g => g.IgdbId == igdbId)
            .OrderBy(g => g.OwnedPlatformName)
            .ToListAsync();
    }

    /// <summary>
    /// Retrieves a specific shelf game directly using its internal SQLite database key.
    /// </summary>
    public async Task<ShelfGame?> GetBySurrogateIdAsync(long id)
    {
        // FindAsync returns an already tracked instance without querying the database. The
        // IsLoaded checks then avoid reloading collections that are already present.
        var game = await _context.ShelfGames.FindAsync(id);
        if (game != null)
        {
            var entry = _context.Entry(game);
            if (!entry.Collection(g => g.Trivia).IsLoaded)
            {
                await entry.Collection(g => g.Trivia).LoadAsync();
            }
            if (!entry.Collection(g => g.VoiceActors).IsLoaded)
            {
                await entry.Collection(g => g.VoiceActors).LoadAsync();
            }
        }
        return game;
    }

    /// <summary>
    /// Determines if an IGDB game exists in the target shelf. Also checks 
    /// with matching media type and edition to allow multiple copies.
    /// </summary>
    public async Task<bool> ExistsAsync(long igdbId, long ownedPlatformId, string mediaType = "Unknown", string edition = "Standard")
    {
        // The TryParse result is ignored. An unparseable media type string leaves parsedMediaType
        // at the enum's zero value, and the query then matches against that value.
        System.Enum.TryParse<MediaType>(mediaType, out var parsedMediaType);
        // A blank edition is treated as "Standard", so it matches rows stored with that value.
        // Edition is compared with plain equality, not LIKE.
        var normalizedEdition = string.IsNullOrWhiteSpace(edition) ? "Standard" : edition;
        // An entry counts as existing only when all four fields match. The same game with a
        // different platform, media type or edition is treated as a separate copy.
        return await _context.ShelfGames.AnyAsync(g =>
            g.IgdbId == igdbId &&
            g.OwnedPlatformId == ownedPlatformId &&
            g.MediaType == parsedMediaType &&
            g.Edition == normalizedEdition);
    }

    /// <summary>
    /// Determines whether a custom item with the same name and metadata profile exists.
    /// </summary>
    public async Task<bool> ExistsCustomAsync(string name, string ownedPlatformName, MediaType mediaType, string edition)
    {
        var normalizedEdition = string.IsNullOrWhiteSpace(edition) ? "Standard" : edition;
        var trimmedName = name?.Trim() ?? "";
        var trimmedPlatform = ownedPlatformName?.Trim() ?? "";

        // LIKE without wildcards matches the whole string, case-insensitively for ASCII in SQLite.
        // The effective name is NameOverride when it is non-empty, otherwise Name. An empty
        // trimmed name only matches an empty effective name.
        return await _context.ShelfGames
            .Where(g => g.IsCustomGame)
            .AnyAsync(g =>
                (g.NameOverride != null && g.NameOverride != "" ? g.NameOverride : g.Name) != null &&
                EF.Functions.Like(g.NameOverride != null && g.NameOverride != "" ? g.NameOverride : g.Name, trimmedName) &&
                g.OwnedPlatformName != null && EF.Functions.Like(g.OwnedPlatformName, trimmedPlatform) &&
                g.MediaType == mediaType &&
                g.Edition == normalizedEdition);
    }

    /// <summary>
    /// Finds an existing item with a matching name, platform and edition but another media type.
    /// </summary>
    public async Task<ShelfGame?> FindPossibleCrossTypeDuplicateAsync(string name, string ownedPlatformName, MediaType mediaType, string edition)
    {
        var normalizedEdition = string.IsNullOrWhiteSpace(edition) ? "Standard" : edition;
        var trimmedName = name?.Trim() ?? "";
        var trimmedPlatform = ownedPlatformName?.Trim() ?? "";

        // This differs from ExistsCustomAsync because it is not limited to custom games. A custom
        // item can therefore match an IGDB entry, or the reverse. With no ordering, the row
        // returned among several matches is not fixed.
        return await ShelfGamesWithDetails()
            .FirstOrDefaultAsync(g =>
                (g.NameOverride != null && g.NameOverride != "" ? g.NameOverride : g.Name) != null &&
                EF.Functions.Like(g.NameOverride != null && g.NameOverride != "" ? g.NameOverride : g.Name, trimmedName) &&
                g.OwnedPlatformName != null && EF.Functions.Like(g.OwnedPlatformName, trimmedPlatform) &&
                g.MediaType != mediaType &&
                g.Edition == normalizedEdition);
    }

    /// <summary>
    /// Adds a new game to the local database.
    /// </summary>
    /// <param name="game">The game item to store.</param>
    /// <returns>A task that completes once the game is stored.</returns>
    public async Task AddAsync(ShelfGame game)
    {
        ArgumentNullException.ThrowIfNull(game);
        _context.ShelfGames.Add(game);
        await _context.SaveChangesAsync();
    }

    /// <summary>
    /// Removes a game from the local database by its database key.
    /// </summary>
    /// <param name="id">The database key of the shelf entry.</param>
    /// <returns><c>true</c> when the game existed and was removed; otherwise <c>false</c>.</returns>
    public async Task<bool> RemoveAsync(long id)
    {
        var entity = await _context.ShelfGames.FindAsync(id);
        if (entity == null)
        {
            return false;
        }

        _context.ShelfGames.Remove(entity);
        await _context.SaveChangesAsync();
        return true;
    }

    /// <summary>
    /// Updates an existing game's persisted values.
    /// </summary>
    /// <param name="game">The modified game item to update.</param>
    /// <returns>A task that completes once the game has been updated.</returns>
    public async Task UpdateAsync(ShelfGame game)
    {
        ArgumentNullException.ThrowIfNull(game);

        // Remove trivia facts that no longer exist in the edited game's list.
        // Entries with a non-zero Id that are still present are kept;
        // entries with Id == 0 are new and will be inserted by EF Core.
        var keepTrivia = game.Trivia
            .Where(t => t.Id != 0)
            .Select(t => t.Id)
            .ToList();

        // Contains over the kept ids becomes an IN clause. If keepTrivia is empty, every stored
        // trivia row for this game is removed.
        var triviaToRemove = await _context.GameTrivia
            .Where(t => t.ShelfGameId == game.Id && !keepTrivia.Contains(t.Id))
            .ToListAsync();

        _context.GameTrivia.RemoveRange(triviaToRemove);

        // Same pattern for voice actors.
        var keepActors = game.VoiceActors
            .Where(a => a.Id != 0)
            .Select(a => a.Id)
            .ToList();

        var actorsToRemove = await _context.GameVoiceActors
            .Where(a => a.ShelfGameId == game.Id && !keepActors.Contains(a.Id))
            .ToListAsync();

        _context.GameVoiceActors.RemoveRange(actorsToRemove);

        // The removals above are queued before Update so that a single SaveChanges commits the
        // deletions, inserts and updates together.
        _context.ShelfGames.Update(game);
        await _context.SaveChangesAsync();
    }

    /// <summary>
    /// Retrieves shelf games that match the provided search and filter criteria from the SQL database.
    /// </summary>
    /// <param name="filter">The criteria used to filter and sort the result set. Cannot be null.</param>
    /// <returns>A list of shelf games that satisfy the specified filter criteria. The list will be empty if no games match the
    /// filter.</returns>
    public async Task<List<ShelfGame>> GetFilteredAsync(ShelfFilter filter)
    {
        ArgumentNullException.ThrowIfNull(filter);

        var query = ShelfGamesWithDetails();

        // --- Text search filters (SQL LIKE is inherently case-insensitive for latin chars) ---
        if (filter.NameContains != null)
        {
            // Here an override made only of whitespace falls back to Name because of the Trim.
            // GetAllAsync and the name sort do not trim, so they would still use such an override.
            query = query.Where(g =>
                (g.NameOverride != null && g.NameOverride.Trim() != "") ? EF.Functions.Like(g.NameOverride, $"%{filter.NameContains}%") :
                (g.Name != null && EF.Functions.Like(g.Name, $"%{filter.NameContains}%")));
        }

        if (filter.Genre != null)
        {
            // A non-empty GenresOverride is the only field searched. Genre and GenresJson are
            // checked only when there is no override.
            query = query.Where(g => 
                !string.IsNullOrEmpty(g.GenresOverride) ? EF.Functions.Like(g.GenresOverride, $"%{filter.Genre}%") :
                ((g.Genre != null && EF.Functions.Like(g.Genre, $"%{filter.Genre}%")) ||
                (g.GenresJson != null && EF.Functions.Like(g.GenresJson, $"%{filter.Genre}%"))));
        }

        if (filter.PlatformName != null)
        {
            query = query.Where(g =>
                g.OwnedPlatformName != null && EF.Functions.Like(g.OwnedPlatformName, $"%{filter.PlatformName}%"));
        }

        // --- Enum filters ---
        if (filter.OwnershipStatus.HasValue)
        {
            query = query.Where(g => g.OwnershipStatus == filter.OwnershipStatus);
        }

        if (filter.LoanStatus.HasValue)
        {
            query = query.Where(g => g.LoanStatus == filter.LoanStatus);
        }

        if (filter.PlayStatus.HasValue)
        {
            query = query.Where(g => g.PlayStatus == filter.PlayStatus);
        }

        // --- Rating filters ---
        if (filter.MinRating.HasValue)
        {
            // When a rating bound is set, unrated games are excluded. A minimum of 3 keeps only
            // ratings from 3 upward and drops nulls.
            query = query.Where(g => g.UserRating != null && g.UserRating >= filter.MinRating);
        }

        if (filter.MaxRating.HasValue)
        {
            query = query.Where(g => g.UserRating != null && g.UserRating <= filter.MaxRating);
        }

        // --- Notes filter ---
        if (filter.NotesContains != null)
        {
            query = query.Where(g =>
                g.PersonalNotes != null &&
                EF.Functions.Like(g.PersonalNotes, $"%{filter.NotesContains}%"));
        }

        // --- Media metadata filters ---
        if (filter.MediaType.HasValue)
        {
            query = query.Where(g => g.MediaType == filter.MediaType.Value);
        }

        if (filter.MediaFormat.HasValue)
        {
            query = query.Where(g => g.MediaFormat == filter.MediaFormat.Value);
        }

        if (filter.Completeness.HasValue)
        {
            query = query.Where(g => g.Completeness == filter.Completeness.Value);
        }

        if (filter.Condition.HasValue)
        {
            query = query.Where(g => g.Condition == filter.Condition.Value);
        }

        if (filter.MinPrice.HasValue)
        {
            // When a price bound is set, entries without a purchase price are excluded.
            query = query.Where(g => g.PurchasePrice != null && g.PurchasePrice >= filter.MinPrice);
        }

        if (filter.MaxPrice.HasValue)
        {
            query = query.Where(g => g.PurchasePrice != null && g.PurchasePrice <= filter.MaxPrice);
        }

        if (filter.Edition != null)
        {
            query = query.Where(g => EF.Functions.Like(g.Edition, $"%{filter.Edition}%"));
        }

        // --- Sorting (applied after filtering so it only sorts the result set) ---
        query = filter.SortBy switch
        {
            ShelfSortField.UserRating => filter.SortDescending ? query.OrderByDescending(g => g.UserRating) : query.OrderBy(g => g.UserRating),
            ShelfSortField.Genre => filter.SortDescending ? query.OrderByDescending(g => g.Genre) : query.OrderBy(g => g.Genre),
            ShelfSortField.Platform => filter.SortDescending ? query.OrderByDescending(g => g.OwnedPlatformName) : query.OrderBy(g => g.OwnedPlatformName),
            ShelfSortField.LoanStatus => filter.SortDescending ? query.OrderByDescending(g => g.LoanStatus) : query.OrderBy(g => g.LoanStatus),
            ShelfSortField.PlayStatus => filter.SortDescending ? query.OrderByDescending(g => g.PlayStatus) : query.OrderBy(g => g.PlayStatus),
            ShelfSortField.MediaType => filter.SortDescending ? query.OrderByDescending(g => g.MediaType) : query.OrderBy(g => g.MediaType),
            ShelfSortField.MediaFormat => filter.SortDescending ? query.OrderByDescending(g => g.MediaFormat) : query.OrderBy(g => g.MediaFormat),
            ShelfSortField.Completeness => filter.SortDescending ? query.OrderByDescending(g => g.Completeness) : query.OrderBy(g => g.Completeness),
            ShelfSortField.Condition => filter.SortDescending ? query.OrderByDescending(g => g.Condition) : query.OrderBy(g => g.Condition),
            ShelfSortField.OwnershipStatus => filter.SortDescending ? query.OrderByDescending(g => g.OwnershipStatus) : query.OrderBy(g => g.OwnershipStatus),
            ShelfSortField.PurchasePrice => filter.SortDescending ? query.OrderByDescending(g => g.PurchasePrice) : query.OrderBy(g => g.PurchasePrice),
            ShelfSortField.Edition => filter.SortDescending ? query.OrderByDescending(g => g.Edition) : query.OrderBy(g => g.Edition),
            _ => filter.SortDescending ? query.OrderByDescending(g => g.NameOverride != null && g.NameOverride != "" ? g.NameOverride : g.Name) : query.OrderBy(g => g.NameOverride != null && g.NameOverride != "" ? g.NameOverride : g.Name),
        };

        // Everything below this point runs in memory. Every row that passes the SQL filters is
        // loaded with its trivia and voice actors before the year and acquisition-date filters can
        // drop it.
        var results = await query.ToListAsync();

        // --- Date range filters are applied after materialisation ---
        if (filter.ReleaseYearFrom.HasValue)
        {
            // Both year bounds are inclusive. From 2000 to 2005 keeps releases from 2000 through
            // 2005, and entries with no release date are always dropped.
            results = results.Where(g =>
                g.EffectiveFirstReleaseDate.HasValue &&
                g.EffectiveFirstReleaseDate.Value.Year >= filter.ReleaseYearFrom.Value).ToList();
        }

        if (filter.ReleaseYearTo.HasValue)
        {
            results = results.Where(g =>
                g.EffectiveFirstReleaseDate.HasValue &&
                g.EffectiveFirstReleaseDate.Value.Year <= filter.ReleaseYearTo.Value).ToList();
        }

        if (filter.DateAcquiredFrom.HasValue)
        {
            // Entries without an acquisition date are dropped whenever either acquisition bound is
            // set.
            results = results.Where(g =>
                g.DateAcquired.HasValue &&
                g.DateAcquired.Value >= filter.DateAcquiredFrom.Value).ToList();
        }

        if (filter.DateAcquiredTo.HasValue)
        {
            results = results.Where(g =>
                g.DateAcquired.HasValue &&
                g.DateAcquired.Value <= filter.DateAcquiredTo.Value).ToList();
        }

        // --- Date sorting: also applied in memory ---
        results = filter.SortBy switch
        {
            ShelfSortField.ReleaseDate => filter.SortDescending
                ? results.OrderByDescending(g => g.EffectiveFirstReleaseDate).ToList()
                : results.OrderBy(g => g.EffectiveFirstReleaseDate).ToList(),
            ShelfSortField.DateAdded => filter.SortDescending
                ? results.OrderByDescending(g => g.DateAdded).ToList()
                : results.OrderBy(g => g.DateAdded).ToList(),
            ShelfSortField.DateAcquired => filter.SortDescending
                ? results.OrderByDescending(g => g.DateAcquired).ToList()
                : results.OrderBy(g => g.DateAcquired).ToList(),
            _ => results
        };

        return results;
    }

    /// <summary>
    /// Returns every distinct genre across the shelf — user-provided override
    /// first, falling back to the IGDB cached JSON array.
    /// Populated from the database and sorted alphabetically.
    /// </summary>
    public async Task<List<string>> GetDistinctGenresAsync()
    {
        var all = await _context.ShelfGames
            .Select(g => new { g.GenresOverride, g.GenresJson })
            .ToListAsync();

        // Genres that differ only in case collapse to the first spelling seen. The final OrderBy
        // uses the default culture-sensitive comparer.
        var unique = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        foreach (var entry in all)
        {
            foreach (var genre in ShelfGameMapper.DeserializeEffectiveGenres(entry.GenresOverride, entry.GenresJson))
            {
                unique.Add(genre);
            }
        }

        return unique.OrderBy(g => g).ToList();
    }

    /// <summary>
    /// Returns every distinct user-owned platform name on the shelf,
    /// sorted alphabetically.
    /// </summary>
    public async Task<List<string>> GetDistinctPlatformsAsync()
    {
        var all = await _context.ShelfGames
            .Where(g => g.OwnedPlatformName != null)
            .Select(g => g.OwnedPlatformName)
            .ToListAsync();

        // Distinct with this comparer keeps the first spelling met. "PS5" and "ps5" yield a single
        // entry.
        return all.Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(p => p).ToList();
    }

    /// <summary>
    /// Returns every distinct edition string across the shelf entries,
    /// sorted alphabetically.
    /// </summary>
    public async Task<List<string>> GetDistinctEditionsAsync()
    {
        var all = await _context.ShelfGames
            .Select(g => g.Edition)
            .ToListAsync();

        return all.Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(e => e).ToList();
    }
}
