/*
 * Checks that adding an IGDB platform record together with one of its versions stores one
 * owned-platform row, and that adding the same version a second time is refused. HandheldPlatform
 * builds the record in memory, so the test needs no network. The test opens a fresh migrated
 * SQLite file, wraps it in the repository and service, adds the platform and reads it back through
 * LoadPlatformsAsync. The assertions show that logo, summary, CPU and manufacturer come from the
 * version, while family, category and websites come from the platform.
 */
using AlbeRen.AlbeRenServices;
using AlbeRen.AlbeRenServices.Models;
using IGDB;
using IGDB.Models;

namespace AlbeRen.Tests;

public class PlatformManagementTests
{
    /// <summary>
    /// Internal static so other tests can reuse it; the platform and its version carry different
    /// logo ids, which lets the assertions tell which one the mapping took.
    /// </summary>
    internal static Platform HandheldPlatform() => new()
    {
        Id = 24,
        Name = "Game Boy Advance",
        Abbreviation = "GBA",
        Generation = 6,
        Url = "https://www.igdb.com/platforms/gba",
        PlatformLogo = new IdentityOrValue<PlatformLogo>(new PlatformLogo { ImageId = "family-logo" }),
        PlatformType = new IdentityOrValue<PlatformType>(new PlatformType { Name = "portable_console" }),
        PlatformFamily = new IdentityOrValue<PlatformFamily>(new PlatformFamily { Name = "Nintendo" }),
        Websites = new IdentitiesOrValues<PlatformWebsite>([new PlatformWebsite { Url = "https://a.example" }, new PlatformWebsite { Url = "https://b.example" }]),
        Versions = new IdentitiesOrValues<PlatformVersion>([new PlatformVersion
        {
            // Version id 240 differs from platform id 24 so both ids can be checked separately on
            // the stored row.
            Id = 240,
            Name = "Game Boy Advance SP",
            Summary = "A front-lit, folding model.",
            CPU = "ARM7TDMI",
            PlatformLogo = new IdentityOrValue<PlatformLogo>(new PlatformLogo { ImageId = "sp-logo" }),
            MainManufacturer = new IdentityOrValue<PlatformVersionCompany>(new PlatformVersionCompany { Company = new IdentityOrValue<Company>(new Company { Name = "Nintendo" }) }),
            Companies = new IdentitiesOrValues<PlatformVersionCompany>([
                new PlatformVersionCompany { Company = new IdentityOrValue<Company>(new Company { Name = "Nintendo" }), Manufacturer = true },
                new PlatformVersionCompany { Company = new IdentityOrValue<Company>(new Company { Name = "Sharp" }) }])
        }])
    };

    [Fact]
    public async Task AddPlatform_MapsTheIgdbRecordAndItsVersion_AndRefusesTheSameVersionTwice()
    {
        using var context = await TestSupport.OpenDatabaseAsync(Path.Combine(TestSupport.NewTempDir(), "shelf.db"));
        var service = new PlatformManagementService(new PlatformRepository(context));
        var platform = HandheldPlatform();
        var version = platform.Versions.Values[0];

        // An empty edition is passed here and reads back as Standard.
        await service.AddPlatformAsync(platform, version, PlatformCondition.Good, purchasePrice: 59.99m,
            ownershipStatus: PlatformOwnershipStatus.Wishlist, edition: "");

        var owned = Assert.Single(await service.LoadPlatformsAsync());
        Assert.Equal((24L, 240L, "Game Boy Advance SP"), (owned.IgdbPlatformId, owned.IgdbVersionId!.Value, owned.VersionName));
        Assert.Equal("sp-logo", owned.LogoImageId);
        Assert.Equal("A front-lit, folding model.", owned.Summary);
        // The platform type name portable_console maps to the PortableConsole enum value.
        Assert.Equal(PlatformCategory.PortableConsole, owned.Category);
        Assert.Equal(("Nintendo", "ARM7TDMI", "Nintendo"), (owned.PlatformFamily, owned.Cpu, owned.MainManufacturer));
        Assert.Equal((PlatformCondition.Good, PlatformOwnershipStatus.Wishlist, 59.99m, "Standard"),
            (owned.Condition, owned.OwnershipStatus, owned.PurchasePrice!.Value, owned.Edition));
        // Websites and companies are stored as JSON columns; the display helpers join the entries
        // in stored order with a comma and a space.
        Assert.Equal("https://a.example, https://b.example", OwnedPlatformMapper.DeserializeWebsitesDisplay(owned.WebsitesJson));
        Assert.Equal("Nintendo, Sharp", OwnedPlatformMapper.DeserializeCompaniesListDisplay(owned.CompaniesJson));

        // This second add uses defaults for every optional argument, so a different condition,
        // price and status do not get the same version past the duplicate check.
        var error = await Assert.ThrowsAsync<InvalidOperationException>(() => service.AddPlatformAsync(platform, version));
        Assert.Equal("'Game Boy Advance SP' is already in your collection.", error.Message);
    }
}
