/*
 * Exercises two services the desktop program creates at startup. Edition badge styles are keyed by
 * edition name and stored in a throwaway database. The help content's markdown pages form a topic
 * tree and are compiled to HTML files in a cache folder.
 */
using AlbeRen.AlbeRenServices;
using AlbeRen.AlbeRenServices.Models;

namespace AlbeRen.Tests;

/// <summary>The services the desktop program creates in App.OnStartup: edition badge styles and help.</summary>
public class DesktopServicesTests
{
    [Fact]
    public async Task EditionBadgeStyles_SaveReadListAndDeleteByEditionName()
    {
        using var context = await TestSupport.OpenDatabaseAsync(Path.Combine(TestSupport.NewTempDir(), "shelf.db"));
        var service = new EditionBadgeStyleService(new EditionBadgeStyleRepository(context));
        // InitializeAsync runs before any save or read.
        await service.InitializeAsync();

        await service.SaveAsync(new EditionBadgeStyle { EditionName = "Steelbook", BackgroundColorOverride = "#202020" });
        await service.SaveAsync(new EditionBadgeStyle { EditionName = "Collector's", LabelOverride = "CE" });
        // Edition names match case-insensitively, so saving "steelbook" replaces the colours of
        // the "Steelbook" style while the first spelling of the name is kept.
        await service.SaveAsync(new EditionBadgeStyle { EditionName = "steelbook", BackgroundColorOverride = "#C0C0C0", ForegroundColorOverride = "#000000" });

        var steelbook = await service.GetByEditionNameAsync("STEELBOOK");
        Assert.Equal(("Steelbook", "#C0C0C0", "#000000"), (steelbook!.EditionName, steelbook.BackgroundColorOverride, steelbook.ForegroundColorOverride));
        // LoadAllAsync returns the styles ordered by edition name.
        Assert.Equal(["Collector's", "Steelbook"], (await service.LoadAllAsync()).Select(s => s.EditionName));

        // Delete also matches regardless of case and returns true only when a style was removed,
        // so the second call returns false.
        Assert.True(await service.DeleteAsync("collector's"));
        Assert.False(await service.DeleteAsync("Collector's"));
        Assert.Null(await service.GetByEditionNameAsync("Collector's"));
        // A null name throws rather than returning null.
        await Assert.ThrowsAsync<ArgumentNullException>(() => service.GetByEditionNameAsync(null!));
    }

    [Fact]
    public void Help_BuildsTheTopicTreeFromThePages_AndCompilesEachToAnHtmlFile()
    {
        var help = new HelpContentService();

        // The tree has one root page with six child pages in this order, and child index 4 is
        // Backup and restore.
        var root = Assert.Single(help.GetTopicTree());
        Assert.Equal(("alberen", "AlbeRen Help", "alberen.md"), (root.Id, root.Title, root.SourceFileName));
        Assert.Equal(["Your shelf", "Searching and adding games", "Platforms", "Statistics", "Backup and restore", "Settings"],
            root.Children.Select(c => c.Title));
        Assert.StartsWith("# Backup and restore", help.GetTopicSourceText(root.Children[4]));

        // Compilation runs before the URLs are read. Each topic then has a file: URL under the
        // cache folder, and its heading is the HTML-encoded title.
        help.EnsureContentCompiled();
        foreach (var topic in root.Children.Prepend(root))
        {
            var url = new Uri(help.GetTopicUrl(topic));
            Assert.True(url.IsFile);
            Assert.StartsWith(help.GetCacheFolder(), url.LocalPath);
            Assert.Contains($"<h1>{System.Net.WebUtility.HtmlEncode(topic.Title)}</h1>", File.ReadAllText(url.LocalPath));
        }
        // Links between pages point at the compiled .html names, and markdown bold becomes strong.
        Assert.Contains("<a href=\"shelf.html\">Your shelf</a>", File.ReadAllText(new Uri(help.GetTopicUrl(root)).LocalPath));
        Assert.Contains("<strong>Export</strong>", File.ReadAllText(new Uri(help.GetTopicUrl(root.Children[4])).LocalPath));
    }
}
