/*
 * Checks PlatformRepository's filtering and sorting over four stored platforms, and the static
 * helpers that layer user overrides over IGDB values on an OwnedPlatform. The first test stores
 * the rows once and runs each filter through the local Names helper, which keeps only the platform
 * names for comparison. The second test works on an unsaved object, setting, reading back and
 * reverting overrides directly on it.
 */
using AlbeRen.AlbeRenServices;
using AlbeRen.AlbeRenServices.FieldEditing;
using AlbeRen.AlbeRenServices.Models;

namespace AlbeRen.Tests;

/// <summary>The rules under the platform jobs: filters and sorting, field overrides.</summary>
public class PlatformRulesTests
{
    /// <summary>
    /// Midnight UTC, so date bounds that fall on a stored date compare exactly.
    /// </summary>
    private static DateTimeOffset Day(int year, int month, int day) => new(year, month, day, 0, 0, 0, TimeSpan.Zero);

    [Fact]
    public async Task Filters_NarrowOnEachField_AndSortsRunByTheChosenFieldAndDirection()
    {
        using var context = await TestSupport.OpenDatabaseAsync(Path.Combine(TestSupport.NewTempDir(), "shelf.db"));
        var repository = new PlatformRepository(context);
        // Local factory; DateAdded is derived as id % 28 + 1, which keeps the day within 1..28 and
        // so valid in any month: id 4 gives the 5th and id 21 the 22nd.
        OwnedPlatform Owned(long id, string name, PlatformCondition condition, decimal? price, string? location, DateTimeOffset? acquired,
            PlatformOwnershipStatus status = PlatformOwnershipStatus.Owned) => new()
            {
                IgdbPlatformId = id, PlatformName = name, Condition = condition, PurchasePrice = price, StorageLocation = location,
                AcquisitionDate = acquired, OwnershipStatus = status, DateAdded = Day(2024, 1, (int)id % 28 + 1)
            };
        foreach (var platform in new[]
        {
            Owned(4, "Nintendo 64", PlatformCondition.Good, 80m, "Shelf A", Day(2019, 6, 1)),
            Owned(7, "PlayStation", PlatformCondition.Fair, 30m, "Shelf B", Day(2015, 3, 1)),
            Owned(19, "Super Nintendo", PlatformCondition.Mint, null, null, null, PlatformOwnershipStatus.Wishlist),
            Owned(21, "Nintendo GameCube", PlatformCondition.Good, 120m, "Drawer", Day(2021, 8, 9))
        })
            await repository.AddAsync(platform);

        async Task<string[]> Names(PlatformFilter filter) => (await repository.GetFilteredAsync(filter)).Select(p => p.PlatformName).ToArray();

        // An empty filter returns every row, here in name order.
        Assert.Equal(["Nintendo 64", "Nintendo GameCube", "PlayStation", "Super Nintendo"], await Names(new PlatformFilter()));
        // Name matching ignores case and matches any part of the name.
        Assert.Equal(["Nintendo 64", "Nintendo GameCube", "Super Nintendo"], await Names(new PlatformFilter { NameContains = "nintendo" }));
        Assert.Equal(["Nintendo 64", "Nintendo GameCube"], await Names(new PlatformFilter { Condition = PlatformCondition.Good }));
        Assert.Equal(["Super Nintendo"], await Names(new PlatformFilter { OwnershipStatus = PlatformOwnershipStatus.Wishlist }));
        // Storage location also matches ignoring case and on a part of the text: 'shelf' finds
        // Shelf A and Shelf B but neither Drawer nor the null location.
        Assert.Equal(["Nintendo 64", "PlayStation"], await Names(new PlatformFilter { StorageLocation = "shelf" }));
        // Both price bounds are inclusive: 30 and 80 pass, while 120 and the null price drop out.
        Assert.Equal(["Nintendo 64", "PlayStation"], await Names(new PlatformFilter { MinPrice = 30m, MaxPrice = 80m }));
        // The from bound includes a date equal to it (2019-06-01); the 2015 date and the null date
        // drop out.
        Assert.Equal(["Nintendo 64", "Nintendo GameCube"], await Names(new PlatformFilter { AcquisitionDateFrom = Day(2019, 6, 1), AcquisitionDateTo = Day(2021, 12, 31) }));

        // Descending by price gives 120, 80, 30, with the null price last.
        Assert.Equal(["Nintendo GameCube", "Nintendo 64", "PlayStation", "Super Nintendo"],
            await Names(new PlatformFilter { SortBy = PlatformSortField.PurchasePrice, SortDescending = true }));
        // Ascending by acquisition date puts the null date first, then 2015, 2019 and 2021.
        Assert.Equal(["Super Nintendo", "PlayStation", "Nintendo 64", "Nintendo GameCube"],
            await Names(new PlatformFilter { SortBy = PlatformSortField.AcquisitionDate }));
        // Descending by storage location gives Shelf B, Shelf A, Drawer, with the null location
        // last.
        Assert.Equal(["PlayStation", "Nintendo 64", "Nintendo GameCube", "Super Nintendo"],
            await Names(new PlatformFilter { SortBy = PlatformSortField.StorageLocation, SortDescending = true }));
    }

    [Fact]
    public void FieldOverrides_WinOverIgdbValuesUntilReverted()
    {
        // These are the IGDB values the overrides are compared against.
        var platform = new OwnedPlatform { PlatformName = "Nintendo 64", Abbreviation = "N64", Generation = 5, Summary = "From IGDB" };

        Assert.True(OwnedPlatformFieldOverrides.TrySetOverride(platform, "Abbreviation", "Ultra 64", out _));
        // "0" is accepted as an integer override, and the effective generation becomes 0 instead
        // of 5.
        Assert.True(OwnedPlatformFieldOverrides.TrySetOverride(platform, "Generation", "0", out _));
        Assert.True(OwnedPlatformFieldOverrides.TrySetOverride(platform, "Category", "PortableConsole", out _));
        // A whitespace-only value still reports success, yet the effective Summary stays the IGDB
        // text and Summary is absent from the overridden names below.
        Assert.True(OwnedPlatformFieldOverrides.TrySetOverride(platform, "Summary", "  ", out _));
        // A failed parse names the value and the field in its error and leaves the earlier
        // override of 0 in place.
        Assert.False(OwnedPlatformFieldOverrides.TrySetOverride(platform, "Generation", "fifth", out var error));
        Assert.Equal("'fifth' is not a valid integer for field 'Generation'.", error);
        // Category takes an enum member name such as PortableConsole; an unknown name is rejected.
        Assert.False(OwnedPlatformFieldOverrides.TrySetOverride(platform, "Category", "Toaster", out _));

        Assert.Equal(("Ultra 64", (int?)0, "From IGDB"), (OwnedPlatformFieldOverrides.GetEffectiveAbbreviation(platform),
            OwnedPlatformFieldOverrides.GetEffectiveGeneration(platform), OwnedPlatformFieldOverrides.GetEffectiveSummary(platform)));
        Assert.Equal(["Abbreviation", "Category", "Generation"], OwnedPlatformFieldOverrides.GetOverriddenFieldNames(platform).Order());

        // Reverting a set field returns true and restores the IGDB value; an unknown field name
        // returns false.
        Assert.True(OwnedPlatformFieldOverrides.TryRevertField(platform, "Generation"));
        Assert.False(OwnedPlatformFieldOverrides.TryRevertField(platform, "Colour"));
        Assert.Equal(5, OwnedPlatformFieldOverrides.GetEffectiveGeneration(platform));
    }
}
