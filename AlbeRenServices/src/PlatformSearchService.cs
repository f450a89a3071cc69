/*
 * Sends query strings to the IGDB platforms endpoint through the injected IGDBClient and returns
 * the deserialized Platform records. Both lookups begin with the shared PlatformFields selection,
 * so a name search and an id lookup return records with the same nested data. The name search is
 * paged and sorted by name, and the id lookup returns one record or null.
 */
using IGDB;
using IGDB.Models;
using System.Threading.Tasks;
using Platform = IGDB.Models.Platform;

namespace AlbeRen.AlbeRenServices
{
    public class PlatformSearchService : IPlatformSearchService
    {
        private IGDBClient _client;

        // The recurring field selection used across all platform queries.
        private const string PlatformFields =
            "fields name,abbreviation,alternative_name,generation,summary,url," +
            "platform_logo.image_id," +
            "versions.name,versions.platform_logo.image_id," +
            "versions.platform_version_release_dates.date," +
            "versions.summary," +
            "platform_type.name,platform_family.name," +
            "websites.url,websites.category," +
            "versions.cpu,versions.graphics,versions.memory,versions.storage," +
            "versions.os,versions.output,versions.resolutions,versions.sound," +
            "versions.media,versions.connectivity," +
            "versions.main_manufacturer.company.name," +
            "versions.companies.company.name,versions.companies.developer,versions.companies.manufacturer;";

        public PlatformSearchService(IGDBClient client)
        {
            _client = client;
        }

        public async Task<Platform[]> SearchPlatformsByNameAsync(string name, int limit = 10, int offset = 0)
        {
            // Double quotes are removed because the name is placed inside a quoted literal in the
            // query, and a stray quote would end that literal early.
            var safeName = name?.Replace("\"", string.Empty);

            // The asterisks on both sides match the text anywhere in a platform name. Limit and
            // offset page the name-sorted results, so limit 10 with offset 20 returns the third
            // page of ten.
            var query = $"{PlatformFields} " +
                $"where name ~ *\"{safeName}\"*; " +
                $"sort name asc; " +
                $"limit {limit}; " +
                $"offset {offset};";

            return await _client.QueryAsync<Platform>(endpoint: "platforms", query: query);
        }

        public async Task<Platform?> SearchPlatformByIdAsync(long id)
        {
            var query = $"{PlatformFields} " +
                $"where id = {id};";

            var results = await _client.QueryAsync<Platform>(endpoint: "platforms", query: query);
            // If no row has this id, the result is null rather than an exception.
            return results.FirstOrDefault();
        }
    }
}
