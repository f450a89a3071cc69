/*
 * Stores per-platform spine style overrides through AlbeRenDbContext and looks rows up by platform
 * name, ignoring case. SaveAsync is an upsert built on that lookup, and DeleteAsync uses the same
 * lookup. EnsureCreatedAsync creates the database schema when it is absent, so it belongs before
 * the other calls.
 */
using AlbeRen.AlbeRenServices.Data;
using AlbeRen.AlbeRenServices.Models;
using Microsoft.EntityFrameworkCore;

namespace AlbeRen.AlbeRenServices
{
    /// <summary>
    /// Entity Framework-backed repository for PlatformSpineStyle.
    /// </summary>
    public class PlatformSpineStyleRepository : IPlatformSpineStyleRepository
    {
        private readonly AlbeRenDbContext _context;

        public PlatformSpineStyleRepository(AlbeRenDbContext context)
        {
            _context = context ?? throw new ArgumentNullException(nameof(context));
        }

        public async Task EnsureCreatedAsync()
        {
            await _context.Database.EnsureCreatedAsync();
        }

        public async Task<List<PlatformSpineStyle>> GetAllAsync()
        {
            return await _context.PlatformSpineStyles
                .OrderBy(s => s.PlatformName)
                .ToListAsync();
        }

        public async Task<PlatformSpineStyle?> GetByPlatformNameAsync(string platformName)
        {
            // Both sides are lowered, so "ps5" finds a row stored as "PS5". If several rows differ
            // only by case, whichever row the query returns first is used.
            return await _context.PlatformSpineStyles
                .FirstOrDefaultAsync(s => s.PlatformName.ToLower() == platformName.ToLower());
        }

        public async Task SaveAsync(PlatformSpineStyle style)
        {
            ArgumentNullException.ThrowIfNull(style);
            var existing = await GetByPlatformNameAsync(style.PlatformName);
            if (existing == null)
            {
                _context.PlatformSpineStyles.Add(style);
            }
            else
            {
                // The existing row keeps its own name and identity, and only the three overrides
                // are copied. The passed-in instance is not attached to the context.
                existing.BackgroundColorOverride = style.BackgroundColorOverride;
                existing.ForegroundColorOverride = style.ForegroundColorOverride;
                existing.AbbreviationOverride = style.AbbreviationOverride;
            }
            await _context.SaveChangesAsync();
        }

        public async Task<bool> DeleteAsync(string platformName)
        {
            var record = await GetByPlatformNameAsync(platformName);
            // When no row matches, the method returns false without calling SaveChangesAsync.
            if (record == null) return false;
            _context.PlatformSpineStyles.Remove(record);
            await _context.SaveChangesAsync();
            return true;
        }
    }
}
