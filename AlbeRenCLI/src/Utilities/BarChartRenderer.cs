using System.Text;

using AlbeRen.AlbeRenServices.Models;

namespace AlbeRen.AlbeRenCLI.Utilities;

/// <summary>
/// Renders a horizontal ASCII bar chart of value frequencies as a single pre-built string
/// (count + percentage per row). Bars scale relative to the largest count,
/// cap at <see cref="MaxBarWidth"/> and are fitted to the console width: the bar column width is computed
/// from <paramref name="consoleWidth"/> after the label and count columns are measured.
/// e.g.
/// Genres
///   Shooter    ███████████████████████████████████████████ 77 (54%)
///   RPG        ████████████████████████ 42 (30%)
/// </summary>
public static class BarChartRenderer
{
    private const string Indent = "  ";
    private const char BarChar = '█';
    private const int MaxBarWidth = 60;
    private const int MinBarWidth = 4;    // minimum width of the bar column
    private const int MinLabelWidth = 8;  // minimum width of the label column
    private const int ColumnGap = 2;

    public static string Render(string title, IReadOnlyList<ChartCount> counts, int consoleWidth)
    {
        StringBuilder chart = new StringBuilder();
        chart.AppendLine(title);

        if (counts.Count == 0)
        {
            chart.AppendLine(Indent + "(no data)");
            return chart.ToString();
        }

        int maxLineWidth = Math.Max(1, consoleWidth - 1);
        int total   = counts.Sum(c => c.Count);
        int maxCount = counts.Max(c => c.Count);
        string[] percentTexts = counts.Select(c => FormatPercent(c.Count, total)).ToArray();

        // Width of everything except the label and the bars: indent, gaps and the count/percent tail.
        int maxCountLen = counts.Max(c => c.Count.ToString().Length);
        int maxPercentLen = percentTexts.Max(p => p.Length);
        // The indent, the gap after the label, and the gaps before the count and the percentage.
        int fixedWidth = Indent.Length + ColumnGap + (ColumnGap + maxCountLen + ColumnGap + maxPercentLen);

        // Bar width: whatever the console allows after label + gaps + counts, clamped to [MinBarWidth, MaxBarWidth].
        int maxLabelLen = Math.Max(MinLabelWidth, counts.Max(c => c.Label.Length));
        // Bars are kept between 4 and 60 wide even if the line then exceeds the console width; the
        // label column absorbs the excess below.
        int barWidth = Math.Clamp(maxLineWidth - fixedWidth - maxLabelLen, MinBarWidth, MaxBarWidth);

        // If the line is still too long, trim the label column.
        int overflow = fixedWidth + maxLabelLen + barWidth - maxLineWidth;
        if (overflow > 0)
        {
            maxLabelLen = Math.Max(MinLabelWidth, maxLabelLen - overflow);
        }

        for (int i = 0; i < counts.Count; i++)
        {
            ChartCount entry = counts[i];

            // Bars scale to the largest count: with maxCount 77, a count of 42 and width 43 gives
            // 42/77*43 = 23.45, rounded to 23.
            int bars = maxCount == 0 ? 0 : (int)Math.Round((double)entry.Count / maxCount * barWidth, MidpointRounding.AwayFromZero);
            // Any non-zero count gets at least one bar, so small entries stay visible.
            if (entry.Count > 0 && bars == 0) bars = 1;

            string label = TableRenderer.Truncate(entry.Label, maxLabelLen).PadRight(maxLabelLen);

            StringBuilder line = new StringBuilder();
            line.Append(Indent);
            line.Append(label);
            line.Append(new string(' ', ColumnGap));
            line.Append(new string(BarChar, bars).PadRight(barWidth));
            line.Append(new string(' ', ColumnGap));
            line.Append(entry.Count.ToString().PadRight(maxCountLen));
            line.Append(new string(' ', ColumnGap));
            line.Append(percentTexts[i]);

            // Trailing padding is removed so short lines carry no spaces to the console edge.
            chart.AppendLine(line.ToString().TrimEnd());
        }

        return chart.ToString();
    }

    private static string FormatPercent(int count, int total)
    {
        if (total == 0 || count == 0)
            return "(0%)";

        double pct = 100.0 * count / total;
        // Shares below half a percent show as "<1%" instead of rounding to a misleading 0%.
        if (pct < 0.5)
        {
            return "(<1%)";
        }
        // Midpoint rounding away from zero makes 12.5% show as 13%.
        return $"({Math.Round(pct, MidpointRounding.AwayFromZero):0}%)";
    }
}
