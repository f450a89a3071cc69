using System.CommandLine;
using System.CommandLine.Invocation;
using AlbeRen.AlbeRenServices;
using AlbeRen.AlbeRenServices.Models;

namespace AlbeRen.AlbeRenCLI.Utilities;

/// <summary>
/// The owner statistics (the <c>stats</c> command): ASCII bar charts over the collection's
/// structured owner metadata plus a top-rated table. The data access lives in
/// <see cref="IStatsService"/>; this class only composes and renders.
/// </summary>
public static class StatsCommand
{
    /// <summary>Default size of the top-rated list (overridden by <c>--top</c>).</summary>
    private const int DefaultTopRatedCount = 10;

    /// <summary>The catch-all category: every chart and the top-rated table in one view.</summary>
    private const string AllCategories = "all";

    /// <summary>The single category that draws only the top-rated table and uses <c>--top</c>.</summary>
    private const string TopRatedCategory = "top-rated";

    /// <summary>Values accepted by <c>--top</c>.</summary>
    public static readonly int[] TopRatedCountOptions = [10, 25, 50];

    /// <summary>One owner-metadata bar chart and the data query behind it.</summary>
    private sealed record BarCategory(
        string Key,
        string Title,
        Func<IStatsService, Task<List<ChartCount>>> Load);

    /// <summary>The bar charts, in display order.</summary>
    private static readonly BarCategory[] BarCategories =
    [
        new("platform", "Games by Platform", s => s.GetPlatformCountsAsync()),
        new("media-type", "Physical vs. Digital", s => s.GetMediaTypeCountsAsync()),
        new("media-format", "Physical Media Format", s => s.GetMediaFormatCountsAsync()),
        new("completeness", "Physical Completeness", s => s.GetCompletenessCountsAsync()),
        new("genre", "Genre Distribution", s => s.GetGenreCountsAsync()),
        new("edition", "Edition", s => s.GetEditionCountsAsync()),
        new("play-status", "Play Status", s => s.GetPlayStatusCountsAsync()),
        new("loan-status", "Loan Status", s => s.GetLoanStatusCountsAsync()),
        new("release-decade", "Games by Release Decade", s => s.GetReleaseDecadeCountsAsync()),
    ];

    /// <summary>Every accepted <c>--category</c> value, in display order.</summary>
    public static IReadOnlyList<string> CategoryNames { get; } =
        [AllCategories, .. BarCategories.Select(c => c.Key), TopRatedCategory];

    public static Command Create(IStatsService statsService)
    {
        var command = new Command("stats", "Show collection statistics as ASCII charts and a top-rated table");

        var categoryOption = new Option<string>(
            ["--category", "-c"],
            () => AllCategories,
            $"Statistic to show: {string.Join(", ", CategoryNames)} (default: {AllCategories}).");
        var topOption = new Option<int>(
            ["--top", "-t"],
            () => DefaultTopRatedCount,
            $"Number of games in the top-rated list: {string.Join(", ", TopRatedCountOptions)} (default: {DefaultTopRatedCount}).");

        command.AddOption(categoryOption);
        command.AddOption(topOption);

        command.SetHandler(async (InvocationContext ctx) =>
        {
            // The fallback covers a null value from the parser.
            var category = ctx.ParseResult.GetValueForOption(categoryOption) ?? AllCategories;
            // Any integer parses here; it is checked against TopRatedCountOptions in HandleAsync.
            var top = ctx.ParseResult.GetValueForOption(topOption);

            await HandleAsync(statsService, category, top, CommandHelper.GetConsoleWidth());
        });

        return command;
    }

    /// <summary>
    /// Renders the requested statistic. Validates the category and <c>--top</c> before any
    /// data access; an empty collection is handled before any chart is built.
    /// </summary>
    public static async Task HandleAsync(IStatsService statsService, string category, int top, int consoleWidth)
    {
        // Matching ignores case and surrounding spaces, but the error message echoes the raw
        // input.
        var key = (category ?? AllCategories).Trim().ToLowerInvariant();
        if (!CategoryNames.Contains(key))
        {
            Console.WriteLine($"Invalid category '{category}'. Supported values are: {string.Join(", ", CategoryNames)}.");
            return;
        }
        // --top is checked even when the chosen category does not use it.
        if (!TopRatedCountOptions.Contains(top))
        {
            Console.WriteLine($"Invalid --top value '{top}'. Supported values are: {string.Join(", ", TopRatedCountOptions)}.");
            return;
        }

        // The platform counts query is needed for the emptiness check and the platform
        // chart; fetch it once and reuse it for the "all" view.
        var platformCounts = await statsService.GetPlatformCountsAsync();
        // The sum of platform counts is taken as the collection size for the header and the
        // emptiness check.
        var total = platformCounts.Sum(c => c.Count);
        if (total == 0)
        {
            Console.WriteLine("Your shelf is empty - add some games to see statistics.");
            return;
        }

        var showAll = key == AllCategories;
        if (showAll)
            Console.WriteLine($"=== Collection Statistics — {total} games ===");

        var first = true;
        foreach (var bar in BarCategories)
        {
            if (!showAll && key != bar.Key)
                continue;

            // In the "all" view a blank line follows the header before every section; in a
            // single-category view there is no leading blank line.
            if (!first || showAll)
                Console.WriteLine();
            first = false;

            // The platform chart reuses the counts already fetched, so that query runs only once.
            var counts = bar.Key == "platform" ? platformCounts : await bar.Load(statsService);
            Console.Write(BarChartRenderer.Render(bar.Title, counts, consoleWidth));
        }

        // "all" appends the table after every chart; "top-rated" matches no bar key, so it shows
        // only the table.
        if (showAll || key == TopRatedCategory)
        {
            // With "top-rated" alone, first is still true, so no blank line comes before the
            // table.
            if (!first || showAll)
                Console.WriteLine();
            await WriteTopRatedAsync(statsService, top, consoleWidth);
        }
    }

    private static async Task WriteTopRatedAsync(IStatsService statsService, int top, int consoleWidth)
    {
        // Games come in the order the service returns them, and the rank column numbers them from
        // 1 in that order.
        var games = await statsService.GetTopRatedGamesAsync(top);

        Console.WriteLine($"Top-Rated Games (showing top {top})");
        if (games.Count == 0)
        {
            Console.WriteLine("  (no rated games)");
            return;
        }

        // The platform column has the lowest priority, so it drops first when a narrow
        // window cannot show everything else.
        var columns = new[]
        {
            new TableRenderer.Column("#", RightAlign: true, Priority: 9),
            new TableRenderer.Column("Name", Priority: 8),
            new TableRenderer.Column("Platform", Priority: 5),
            new TableRenderer.Column("Rating", RightAlign: true, Priority: 7),
        };

        var rows = games.Select((g, i) => new[]
        {
            (i + 1).ToString(),
            g.EffectiveName ?? "",
            g.OwnedPlatformName ?? "Unknown",
            $"{g.UserRating}/10",
        });

        TableRenderer.Write(columns, rows, consoleWidth);
    }
}
