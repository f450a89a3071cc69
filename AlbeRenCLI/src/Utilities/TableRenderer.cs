using System.Text;

namespace AlbeRen.AlbeRenCLI.Utilities;

/// <summary>
/// Renders results as a fixed-width table that fits the console without wrapping.
/// Column widths are computed from the actual data and then squeezed (longest column
/// shrinks first) until the whole table fits the console width; any values that are
/// cut short can be read with the <c>--output details</c> listing. When a narrow
/// window cannot show every column, the lowest-priority columns are dropped (their
/// names are called out) rather than shrinking the remaining ones into unreadable
/// fragments.
/// </summary>
public static class TableRenderer
{
    private const string Ellipsis = "...";
    private const string Separator = " | ";

    // Shrink floor / priority scale: columns in a window too narrow for the full set
    // are dropped, lowest priority first. A KEY column (priority >= KeyColumnPriority)
    // shrinks down to a readable floor.
    private const int MinShrinkWidth = 8;
    private const int KeyColumnPriority = 8;
    private const int KeyColumnMinWidth = 24;

    /// <summary>
    /// Builds the table text (header, rule, data rows) for the given columns. Every value is
    /// a plain <c>string</c>. Headers and cells that do not fit are truncated with an ellipsis.
    /// </summary>
    public static string Render(IReadOnlyList<Column> columns, IEnumerable<string[]> rows, int consoleWidth)
    {
        // Every row is padded or cut to exactly one cell per column, with null cells as empty
        // strings and line breaks turned into spaces, so later indexing by column never goes out
        // of range and no row spills onto a second line.
        var data = rows.Select(r => Normalize(r, columns.Count)).ToList();

        // A one-character right margin keeps rows from landing exactly on the console width,
        // preventing the terminal's implicit wrap from splitting them across two lines.
        var budget = Math.Max(1, consoleWidth - 1);
        // Widths holds one entry per visible column, in the same order as visible, not one per
        // original column.
        var (visible, widths) = Fit(columns, data, budget);

        var sb = new StringBuilder();
        AppendRow(sb, columns, visible, widths, columns.Select(c => c.Header).ToArray(), headerRow: true);
        // The rule joins with "-+-", which is as long as the " | " separator, so its crosses sit
        // under the header bars.
        sb.AppendLine(string.Join("-+-", widths.Select(w => new string('-', w))));
        foreach (var row in data)
            AppendRow(sb, columns, visible, widths, row, headerRow: false);

        // Columns dropped by Fit are listed by header so the user knows something is missing.
        var hidden = Enumerable.Range(0, columns.Count).Except(visible).Select(i => columns[i].Header).ToList();
        if (hidden.Count > 0)
        {
            var names = string.Join(", ", hidden);
            var note = "(hidden: " + names + " - use --output details)";
            // When even the note does not fit, the hint is dropped first and the rest is then
            // clipped to the budget.
            if (note.Length > budget)
                note = "(hidden: " + names + ")";
            sb.AppendLine(Truncate(note, budget));
        }

        return sb.ToString();
    }

    public static void Write(IReadOnlyList<Column> columns, IEnumerable<string[]> rows, int consoleWidth)
        => Console.Write(Render(columns, rows, consoleWidth));

    /// <summary>
    /// The lossy clip applied by every narrow fit: at most <paramref name="maxWidth"/>
    /// characters total, with a trailing ellipsis when anything was cut and room allows.
    /// </summary>
    public static string Truncate(string? value, int maxWidth)
    {
        value ??= string.Empty;
        if (value.Length <= maxWidth)
            return value;
        // With no room for the ellipsis the value is cut bare; a negative width yields an empty
        // string rather than throwing.
        if (maxWidth <= Ellipsis.Length)
            return value[..Math.Max(0, maxWidth)];
        // For example, "Chrono Trigger" at width 10 becomes "Chrono ..." (seven characters plus
        // the ellipsis).
        return value[..(maxWidth - Ellipsis.Length)] + Ellipsis;
    }

    private static string[] Normalize(string[] row, int columnCount)
    {
        var cells = new string[columnCount];
        for (var i = 0; i < columnCount; i++)
        {
            var value = i < row.Length ? row[i] : null;
            cells[i] = (value ?? string.Empty).Replace('\r', ' ').Replace('\n', ' ');
        }
        return cells;
    }

    /// <summary>
    /// Picks the visible columns and their widths: start from natural widths, shrink the
    /// widest column toward its priority-dependent floor until the table fits, then drop
    /// the lowest-priority columns until the rest fit.
    /// </summary>
    private static (List<int> Visible, int[] Widths) Fit(
        IReadOnlyList<Column> columns, List<string[]> data, int budget)
    {
        var natural = new int[columns.Count];
        for (var i = 0; i < columns.Count; i++)
            natural[i] = Math.Max(columns[i].Header.Length, data.Select(r => r[i].Length).DefaultIfEmpty(0).Max());

        var visible = Enumerable.Range(0, columns.Count).ToList();
        while (true)
        {
            // Widths restart from natural values after each drop, so space freed by a dropped
            // column goes back to the survivors.
            var widths = visible.Select(i => natural[i]).ToArray();
            var separatorTotal = Separator.Length * (visible.Count - 1);

            // Shrink the widest shrinkable column toward its floor (ties go to the lowest
            // priority) until the table fits the console.
            while (widths.Sum() > budget - separatorTotal)
            {
                var shrinkIndex = -1;
                var longestSlack = 0;
                for (var p = 0; p < visible.Count; p++)
                {
                    // Slack is how far a column can still shrink; a column already at or below its
                    // floor has none and is never picked.
                    var slack = widths[p] - FloorFor(columns[visible[p]], natural[visible[p]]);
                    // Ties go to the lower priority only when there is positive slack, and
                    // shrinkIndex is set by then, so the index is never -1 here.
                    if (slack > longestSlack
                        || (slack == longestSlack && slack > 0
                            && columns[visible[p]].Priority < columns[visible[shrinkIndex]].Priority))
                    {
                        shrinkIndex = p;
                        longestSlack = slack;
                    }
                }
                if (shrinkIndex == -1)
                    break; // every visible column is at its floor
                // Shrinking one character at a time keeps wide columns evening out; for example,
                // widths 30 and 20 both shrink until they meet, then alternate.
                widths[shrinkIndex]--;
            }

            // A single column is always returned, even when it cannot fit.
            if (widths.Sum() <= budget - separatorTotal || visible.Count == 1)
            {
                // The last surviving column takes whatever width remains (it may already be
                // narrower than its floor when the window is very small; Truncate handles that).
                if (widths.Sum() > budget - separatorTotal)
                    widths[0] = Math.Max(1, budget - separatorTotal);
                return (visible, widths);
            }

            // Even at the floors the columns do not all fit: drop the lowest-priority column
            // (the rightmost at a tie) and try again.
            var drop = visible.OrderBy(i => columns[i].Priority).ThenByDescending(i => i).First();
            visible.Remove(drop);
        }
    }

    /// <summary>
    /// A key column keeps 24 characters while others keep at least 8 or their header length, and
    /// the floor never exceeds the natural width. For example, a Name column 40 wide has a floor of
    /// 24, while a "Rating" column 6 wide has a floor of 6.
    /// </summary>
    private static int FloorFor(Column column, int naturalWidth)
        => Math.Min(naturalWidth,
            column.Priority >= KeyColumnPriority ? KeyColumnMinWidth : Math.Max(MinShrinkWidth, column.Header.Length));

    private static void AppendRow(StringBuilder sb, IReadOnlyList<Column> columns, List<int> visible,
        int[] widths, string[] cells, bool headerRow)
    {
        var rendered = new string[visible.Count];
        for (var part = 0; part < visible.Count; part++)
        {
            var column = columns[visible[part]];
            var cell = Truncate(cells[visible[part]], widths[part]);
            // Numbers right-align (so they line up in a ranked table); padding is added only
            // while filling the cell, never baked into the data.
            rendered[part] = column.RightAlign && !headerRow
                ? cell.PadLeft(widths[part])
                : cell.PadRight(widths[part]);
        }
        // TrimEnd removes the trailing padding of the last cell, so lines carry no trailing
        // spaces.
        sb.AppendLine(string.Join(Separator, rendered).TrimEnd());
    }

    public sealed record Column(string Header, bool RightAlign = false, int Priority = 1);
}
