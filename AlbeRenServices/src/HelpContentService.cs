using System.Reflection;
using System.Text.RegularExpressions;
using AlbeRen.AlbeRenServices.Configuration;
using AlbeRen.AlbeRenServices.Models;
using Markdig;

namespace AlbeRen.AlbeRenServices;

/// <summary>
/// The in-app help: markdown pages embedded in this assembly (Help/*.md), compiled to HTML files
/// in a cache folder under the shared app-data folder. A page's children are the pages it links
/// to, in link order; a page that no other page links to is a top-level topic.
/// </summary>
public class HelpContentService : IHelpContentService
{
    private static readonly Regex PageLink = new(@"\]\(([\w\-]+)\.md\)");
    private static readonly Regex FirstHeading = new(@"^#\s+(.+)$", RegexOptions.Multiline);
    private readonly Assembly _assembly = typeof(HelpContentService).Assembly;

    public IReadOnlyList<HelpTopic> GetTopicTree()
    {
        var pages = _assembly.GetManifestResourceNames().Where(n => n.EndsWith(".md")).Order()
            .ToDictionary(n => n, ReadPage);
        var linked = pages.Values.SelectMany(LinkedPages).ToHashSet();
        // Each page appears once, under the first page that reaches it, so links back up the tree
        // do not loop.
        var placed = new HashSet<string>();

        HelpTopic Build(string file)
        {
            placed.Add(file);
            var children = LinkedPages(pages[file]).Where(pages.ContainsKey).Where(c => !placed.Contains(c)).ToList();
            children.ForEach(c => placed.Add(c));
            var id = Path.GetFileNameWithoutExtension(file);
            return new HelpTopic
            {
                Id = id,
                Title = TitleOf(pages[file], id),
                SourceFileName = file,
                Children = children.Select(Build).ToList()
            };
        }

        return pages.Keys.Where(f => !linked.Contains(f)).Select(Build).ToList();
    }

    public string GetCacheFolder() => Path.Combine(AppConfigurationHelper.SharedAppDataPath, "help");

    public string GetTopicUrl(HelpTopic topic) => new Uri(HtmlPath(topic.Id)).AbsoluteUri;

    public string GetTopicSourceText(HelpTopic topic) => ReadPage(topic.SourceFileName);

    /// <summary>Writes every page as {id}.html, with links between pages pointing at the HTML files.</summary>
    public void EnsureContentCompiled()
    {
        Directory.CreateDirectory(GetCacheFolder());
        foreach (var file in _assembly.GetManifestResourceNames().Where(n => n.EndsWith(".md")))
        {
            var markdown = PageLink.Replace(ReadPage(file), "]($1.html)");
            var title = TitleOf(markdown, file);
            File.WriteAllText(HtmlPath(Path.GetFileNameWithoutExtension(file)),
                $"<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"><title>{System.Net.WebUtility.HtmlEncode(title)}</title></head>\n" +
                $"<body>\n{Markdown.ToHtml(markdown)}</body></html>\n");
        }
    }

    private string HtmlPath(string id) => Path.Combine(GetCacheFolder(), id + ".html");

    private string ReadPage(string file)
    {
        using var stream = _assembly.GetManifestResourceStream(file)
            ?? throw new FileNotFoundException($"No help page named '{file}'.");
        using var reader = new StreamReader(stream);
        return reader.ReadToEnd();
    }

    /// <summary>The page's first H1, or the fallback when it has none.</summary>
    private static string TitleOf(string markdown, string fallback)
        => FirstHeading.Match(markdown) is { Success: true } heading ? heading.Groups[1].Value.Trim() : fallback;

    private static IEnumerable<string> LinkedPages(string markdown)
        => PageLink.Matches(markdown).Select(m => m.Groups[1].Value + ".md");
}
