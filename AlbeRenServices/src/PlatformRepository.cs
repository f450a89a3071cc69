/*
 * Persists and queries owned platform records through an Entity Framework Core context that the
 * repository holds for its lifetime. Lookups read the OwnedPlatforms set directly, and each write
 * method saves changes at once, so callers never commit separately. Filtered queries build a
 * database query from optional criteria and a sort field, load the results, then apply date
 * sorting and date-range filters in memory.
 */
using AlbeRen.AlbeRenServices.Data;
using AlbeRen.AlbeRenServices.Models;
using Microsoft.EntityFrameworkCore;

namespace AlbeRen.AlbeRenServices;

public class PlatformRepository : IPlatformRepository
{
    private readonly AlbeRenDbContext _context;

    public PlatformRepository(AlbeRenDbContext context)
    {
        // A null context is rejected here, so every method below can use the context without
        // checking it.
        _context = context ?? throw new ArgumentNullException(nameof(context));
    }

    public async Task EnsureCreatedAsync()
    {
        // Creates the database and schema if they are missing; it does not apply migrations.
        await _context.Database.EnsureCreatedAsync();
    }

    public async Task<List<OwnedPlatform>> GetAllAsync()
    {
        return await _context.OwnedPlatforms.OrderBy(p => p.PlatformName).ToListAsync();
    }

    public async Task<OwnedPlatform?> GetByIdAsync(long id)
    {
        // FindAsync checks entities this context already tracks before it queries the database,
        // and returns null when no row has that key.
        return await _context.OwnedPlatforms.FindAsync(id);
    }

    public async Task<OwnedPlatform?> GetByIgdbIdAsync(long igdbPlatformId)
    {
        // If several rows share an IGDB platform id, the first match is returned, and with no
        // ordering which row that is can vary.
        return await _context.OwnedPlatforms.FirstOrDefaultAsync(p => p.IgdbPlatformId == igdbPlatformId);
    }

    public async Task<bool> ExistsAsync(long igdbPlatformId)
    {
        return await _context.OwnedPlatforms.AnyAsync(p => p.IgdbPlatformId == igdbPlatformId);
    }

    public async Task<bool> ExistsByVersionIdAsync(long igdbVersionId)
    {
        return await _context.OwnedPlatforms.AnyAsync(p => p.IgdbVersionId == igdbVersionId);
    }

    public async Task AddAsync(OwnedPlatform platform)
    {
        ArgumentNullException.ThrowIfNull(platform);
        _context.OwnedPlatforms.Add(platform);
        await _context.SaveChangesAsync();
    }

    public async Task<bool> RemoveAsync(long id)
    {
        // An unknown id returns false rather than throwing.
        var entity = await _context.OwnedPlatforms.FindAsync(id);
        if (entity is null)
            return false;
        _context.OwnedPlatforms.Remove(entity);
        await _context.SaveChangesAsync();
        return true;
    }

    public async Task UpdateAsync(OwnedPlatform platform)
    {
        ArgumentNullException.ThrowIfNull(platform);
        // Update marks the entity as modified, so on save all of its columns are written, even for
        // an instance this context was not already tracking.
        _context.OwnedPlatforms.Update(platform);
        await _context.SaveChangesAsync();
    }

    public async Task<List<OwnedPlatform>> GetFilteredAsync(PlatformFilter filter)
    {
        ArgumentNullException.ThrowIfNull(filter);

        IQueryable<OwnedPlatform> query = _context.OwnedPlatforms.AsQueryable();

        if (filter.NameContains != null)
        {
            // Matches a substring: a NameContains of "Sega" becomes the pattern "%Sega%". Rows
            // with a null name are excluded.
            query = query.Where(p => p.PlatformName != null
                && EF.Functions.Like(p.PlatformName, string.Format("%{0}%", filter.NameContains)));
        }

        if (filter.Condition.HasValue)
        {
            // Enum values are compared as integers.
            query = query.Where(p => (int)p.Condition == (int)filter.Condition.Value);
        }

        if (filter.OwnershipStatus.HasValue)
        {
            query = query.Where(p => (int)p.OwnershipStatus == (int)filter.OwnershipStatus.Value);
        }

        if (filter.StorageLocation != null)
        {
            query = query.Where(p => p.StorageLocation != null
                && EF.Functions.Like(p.StorageLocation, string.Format("%{0}%", filter.StorageLocation)));
        }

        if (filter.MinPrice.HasValue)
        {
            // Rows with no purchase price are dropped whenever either bound is set; a MinPrice of
            // 50 with a MaxPrice of 100 keeps prices from 50 to 100 inclusive.
            query = query.Where(p => p.PurchasePrice != null && p.PurchasePrice >= filter.MinPrice.Value);
        }

        if (filter.MaxPrice.HasValue)
        {
            query = query.Where(p => p.PurchasePrice != null && p.PurchasePrice <= filter.MaxPrice.Value);
        }

        // Any other sort field, including AcquisitionDate and DateAdded, falls back to ordering by
        // PlatformName at this stage.
        query = filter.SortBy switch
        {
            PlatformSortField.Condition => filter.SortDescending
                ? query.OrderByDescending(p => p.Condition)
                : query.OrderBy(p => p.Condition),
            PlatformSortField.StorageLocation => filter.SortDescending
                ? query.OrderByDescending(p => p.StorageLocation)
                : query.OrderBy(p => p.StorageLocation),
            PlatformSortField.OwnershipStatus => filter.SortDescending
                ? query.OrderByDescending(p => p.OwnershipStatus)
                : query.OrderBy(p => p.OwnershipStatus),
            PlatformSortField.PurchasePrice => filter.SortDescending
                ? query.OrderByDescending(p => p.PurchasePrice)
                : query.OrderBy(p => p.PurchasePrice),
            _ => filter.SortDescending
                ? query.OrderByDescending(p => p.PlatformName)
                : query.OrderBy(p => p.PlatformName)
        };

        // Runs the query against the database; every step after this works on the in-memory list.
        var list = await query.ToListAsync();

        // For AcquisitionDate or DateAdded, the name order from the database is re-sorted in
        // memory; LINQ's OrderBy is stable, so rows with equal dates keep their name order.
        list = filter.SortBy switch
        {
            PlatformSortField.AcquisitionDate => filter.SortDescending
                ? list.OrderByDescending(p => p.AcquisitionDate).ToList()
                : list.OrderBy(p => p.AcquisitionDate).ToList(),
            PlatformSortField.DateAdded => filter.SortDescending
                ? list.OrderByDescending(p => p.DateAdded).ToList()
                : list.OrderBy(p => p.DateAdded).ToList(),
            _ => list
        };

        // Both date bounds are inclusive and drop rows that have no acquisition date.
        if (filter.AcquisitionDateFrom.HasValue)
        {
            list = list
                .Where(p => p.AcquisitionDate.HasValue && p.AcquisitionDate.Value >= filter.AcquisitionDateFrom.Value)
                .ToList();
        }

        if (filter.AcquisitionDateTo.HasValue)
        {
            list = list
                .Where(p => p.AcquisitionDate.HasValue && p.AcquisitionDate.Value <= filter.AcquisitionDateTo.Value)
                .ToList();
        }

        return list;
    }
}
