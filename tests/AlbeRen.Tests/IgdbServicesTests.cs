/*
 * Exercises the IGDB-backed game search, platform search, credential check and image cache, all
 * through one shared client built from TestSupport's credential pair. Searches are checked for
 * result order, paging by count and offset, restriction to a platform, and id lookups that give
 * null for an id with no record. Credential checks compare whole result records, and the cache is
 * checked by downloading an image and then resolving a display path to it.
 */
using AlbeRen.AlbeRenServices;
using AlbeRen.AlbeRenServices.Auth;
using IGDB;

namespace AlbeRen.Tests;

/// <summary>Runs under stubs/with-igdb-stand-in.sh, which answers for IGDB's hosts.</summary>
public class IgdbServicesTests
{
    /// <summary>
    /// Static, so every test in the class reuses one client; each service receives it through its
    /// constructor.
    /// </summary>
    private static readonly IGDBClient Client = new(TestSupport.ClientId, TestSupport.ClientSecret);

    [Fact]
    public async Task GameSearch_FindsTitlesInOrder_PagesThem_AndRestrictsToAPlatform()
    {
        var games = new GameSearchService(Client);

        // Arguments are title, count 10, offset 0; the expected names are in alphabetical order,
        // which the paging check below depends on.
        var all = await games.SearchGamesByTitleAsync("zelda", 10, 0);
        Assert.Equal(["The Legend of Zelda: A Link to the Past", "The Legend of Zelda: Breath of the Wild",
            "The Legend of Zelda: Majora's Mask", "The Legend of Zelda: Ocarina of Time"], all.Select(g => g.Name));
        // Count 2 from offset 2 must equal the last two entries of the first page, so paging keeps
        // the ordering of the unpaged query.
        var secondPage = await games.SearchGamesByTitleAsync("zelda", 2, 2);
        Assert.Equal(all.Skip(2).Select(g => g.Name), secondPage.Select(g => g.Name));

        // Adding platform id 130 narrows the same title search to a single game.
        var onSwitch = await games.SearchGamesByTitleOnPlatformAsync("zelda", 130, 10, 0);
        Assert.Equal("The Legend of Zelda: Breath of the Wild", Assert.Single(onSwitch).Name);

        var ocarina = await games.SearchGameByIdAsync(1029);
        // Takes the first involved company flagged as developer; the ! relies on the lookup for
        // 1029 having found a record.
        Assert.Equal("Nintendo EAD", ocarina!.InvolvedCompanies.Values.First(c => c.Developer == true).Company.Value.Name);
        // An id with no record yields null rather than an exception.
        Assert.Null(await games.SearchGameByIdAsync(999999));
    }

    [Fact]
    public async Task PlatformSearch_MatchesPartOfTheName_AndLooksUpById()
    {
        var platforms = new PlatformSearchService(Client);

        var nintendo = await platforms.SearchPlatformsByNameAsync("nintendo");
        Assert.Equal(["Nintendo 64", "Nintendo GameCube", "Nintendo Switch", "Super Nintendo Entertainment System"],
            nintendo.Select(p => p.Name));

        // Version names are read in the order of the platform's Versions collection.
        var gba = await platforms.SearchPlatformByIdAsync(24);
        Assert.Equal(["Game Boy Advance", "Game Boy Advance SP"], gba!.Versions.Values.Select(v => v.Name));
        Assert.Null(await platforms.SearchPlatformByIdAsync(999999));
    }

    [Fact]
    public async Task CredentialValidation_AcceptsTheKnownPair_AndReportsWhyOthersFail()
    {
        var validator = new CredentialValidationService();

        // Results compare by value: success carries a null message, a wrong secret carries a
        // reason text, and a whitespace-only secret counts as missing.
        Assert.Equal(new CredentialValidationResult(true, null), await validator.ValidateAsync(TestSupport.ClientId, TestSupport.ClientSecret));
        Assert.Equal(new CredentialValidationResult(false, "invalid client secret"), await validator.ValidateAsync(TestSupport.ClientId, "wrong"));
        Assert.Equal(new CredentialValidationResult(false, "Both Client ID and Client Secret are required."), await validator.ValidateAsync(TestSupport.ClientId, " "));
    }

    [Fact]
    public async Task CoverArtCache_StoresADownloadWhereTheDisplayPathFindsIt_AndAnUnknownImageFailsQuietly()
    {
        var cache = new CoverArtCacheManager(TestSupport.NewTempDir());
        // Before anything is downloaded, the display path resolves to null; every call here passes
        // null and false as the first two arguments.
        Assert.Null(cache.ResolveDisplayCoverPath(null, false, "cothe-le1029"));

        await cache.CacheCoverArtAsync("cothe-le1029");
        Assert.True(File.Exists(cache.ResolveDisplayCoverPath(null, false, "cothe-le1029")));

        // A logo recache returns true and the logo then resolves; for an image id the server does
        // not know, recache returns false without throwing and no path resolves.
        Assert.True(await cache.RecachePlatformLogoAsync("plgbasp"));
        Assert.NotNull(cache.ResolveDisplayLogoPath(null, false, "plgbasp"));
        Assert.False(await cache.RecacheCoverArtAsync("no-such-image"));
        Assert.Null(cache.ResolveDisplayCoverPath(null, false, "no-such-image"));
    }
}
