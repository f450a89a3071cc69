using IGDB.Models;
using Platform = IGDB.Models.Platform;

namespace AlbeRen.AlbeRenServices
{
    /// <summary>
    /// Convenience wrappers around <see cref="IPlatformSearchService"/> for callers that
    /// want a single-record lookup when only the user-entered name is known.
    /// </summary>
    public static class PlatformSearchServiceExtensions
    {
        /// <summary>
        /// Searches IGDB for platforms whose name matches the supplied value and returns the
        /// first result with name OR abbreviation equal to the input (case-insensitive).
        /// Falls back to the first overall hit when nothing matches exactly. Returns null
        /// when IGDB had nothing.
        /// </summary>
        public static async System.Threading.Tasks.Task<Platform?> ResolveByNameAsync(
            this IPlatformSearchService service,
            string name)
        {
            System.ArgumentNullException.ThrowIfNull(service);

            // Blank input returns null without sending a request.
            if (string.IsNullOrWhiteSpace(name)) return null;

            var trimmed = name.Trim();

            // Only the first ten alphabetical hits are checked for an exact match. An exact name
            // beyond the tenth falls through to hits[0].
            var hits = await service.SearchPlatformsByNameAsync(trimmed, limit: 10);
            if (hits == null || hits.Length == 0) return null;

            // A null Name or Abbreviation just fails the comparison, since string.Equals accepts
            // null.
            var exact = hits.FirstOrDefault(p =>
                string.Equals(p.Name, trimmed, System.StringComparison.OrdinalIgnoreCase) ||
                string.Equals(p.Abbreviation, trimmed, System.StringComparison.OrdinalIgnoreCase));

            return exact ?? hits[0];
        }
    }
}
