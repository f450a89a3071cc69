using AlbeRen.AlbeRenServices.Data;
using AlbeRen.AlbeRenServices.Models;
using Microsoft.EntityFrameworkCore;

namespace AlbeRen.AlbeRenServices
{
    /// <summary>
    /// Entity Framework-backed repository for EditionBadgeStyle, the edition twin of
    /// PlatformSpineStyleRepository.
    /// </summary>
    public class EditionBadgeStyleRepository : IEditionBadgeStyleRepository
    {
        /// <summary>
        /// Single context for the repository's lifetime; every call below saves through it.
        /// </summary>
        private readonly AlbeRenDbContext _context;

        public EditionBadgeStyleRepository(AlbeRenDbContext context)
        {
            _context = context ?? throw new ArgumentNullException(nameof(context));
        }

        public async Task EnsureCreatedAsync()
        {
            // EF creates the database and schema only when the database does not exist yet; an
            // existing database is left as it is, even if its tables differ from the model.
            await _context.Database.EnsureCreatedAsync();
        }

        public async Task<List<EditionBadgeStyle>> GetAllAsync()
        {
            return await _context.EditionBadgeStyles
                .OrderBy(s => s.EditionName)
                .ToListAsync();
        }

        /// <summary>
        /// Lowercasing both sides makes "Collector's Edition" and "collector's edition" the same
        /// key.
        /// </summary>
        public async Task<EditionBadgeStyle?> GetByEditionNameAsync(string editionName)
        {
            // Case-insensitive, like the spine styles' platform-name lookup.
            return await _context.EditionBadgeStyles
                .FirstOrDefaultAsync(s => s.EditionName.ToLower() == editionName.ToLower());
        }

        public async Task SaveAsync(EditionBadgeStyle style)
        {
            ArgumentNullException.ThrowIfNull(style);
            // Upsert by name: an existing row keeps its casing and takes the three override values.
            var existing = await GetByEditionNameAsync(style.EditionName);
            if (existing == null)
            {
                // The caller's instance is the one added and tracked, so it is what
                // SaveChangesAsync writes.
                _context.EditionBadgeStyles.Add(style);
            }
            else
            {
                existing.BackgroundColorOverride = style.BackgroundColorOverride;
                existing.ForegroundColorOverride = style.ForegroundColorOverride;
                existing.LabelOverride = style.LabelOverride;
            }
            // One save covers both the insert and the update path.
            await _context.SaveChangesAsync();
        }

        public async Task<bool> DeleteAsync(string editionName)
        {
            var record = await GetByEditionNameAsync(editionName);
            // An unknown name deletes nothing and saves nothing.
            if (record == null) return false;
            _context.EditionBadgeStyles.Remove(record);
            await _context.SaveChangesAsync();
            return true;
        }
    }
}
