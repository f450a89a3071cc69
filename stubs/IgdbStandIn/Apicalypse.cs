// Part of the IGDB stand-in (see Program.cs): runs an Apicalypse query over stored records.
// Clauses: fields/exclude (ignored: records are stored expanded), search "text", where with
// = != ~ > < >= <= joined by & and |, sort field asc|desc, limit (default 10), offset.
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace IgdbStandIn;

/// <summary>
/// Runs a query body against a list of stored JSON records. Run splits the body on top-level
/// semicolons into clauses and turns each where clause into a predicate built by Where and
/// Comparison. It then filters by the search words, applies every predicate, sorts, pages with
/// offset and limit, and returns deep clones. Leaves resolves dotted field paths through nested
/// objects and arrays. CompareValues orders the decimals, booleans and strings that Scalar and
/// Literal produce, and puts null after any value. A malformed clause or value throws
/// FormatException.
/// </summary>
internal static class Apicalypse
{
    public static JsonArray Run(JsonArray records, string body)
    {
        string? search = null;
        var conditions = new List<Func<JsonNode, bool>>();
        (string Field, bool Descending)? sort = null;
        int limit = 10, offset = 0;

        foreach (var clause in SplitTopLevel(body, ';').Select(c => c.Trim()).Where(c => c.Length > 0))
        {
            var match = Regex.Match(clause, @"^(\w+)\s*(.*)$", RegexOptions.Singleline);
            var rest = match.Groups[2].Value.Trim();
            switch (match.Groups[1].Value.ToLowerInvariant())
            {
                case "fields" or "exclude": break;
                case "search": search = Literal(rest) as string ?? throw new FormatException("search takes a quoted text"); break;
                case "where": conditions.Add(Where(rest)); break;
                case "sort":
                    var parts = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    sort = (parts[0], parts.Length > 1 && parts[1].Equals("desc", StringComparison.OrdinalIgnoreCase));
                    break;
                case "limit": limit = int.Parse(rest, CultureInfo.InvariantCulture); break;
                case "offset": offset = int.Parse(rest, CultureInfo.InvariantCulture); break;
                default: throw new FormatException($"Unknown clause '{clause}'");
            }
        }

        IEnumerable<JsonNode> rows = records.Select(r => r!);
        if (search != null)
        {
            // Every word must appear in the name; exact names come first, then names that start
            // with the text, then the rest, each group by name.
            var words = search.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            rows = rows.Where(r => words.All(w => Name(r).Contains(w, StringComparison.OrdinalIgnoreCase)))
                .OrderBy(r => Name(r).Equals(search.Trim(), StringComparison.OrdinalIgnoreCase) ? 0
                    : Name(r).StartsWith(search.Trim(), StringComparison.OrdinalIgnoreCase) ? 1 : 2)
                .ThenBy(Name, StringComparer.OrdinalIgnoreCase);
        }
        rows = rows.Where(r => conditions.All(c => c(r)));
        if (sort is { } s)
        {
            var comparer = Comparer<object?>.Create(CompareValues);
            rows = s.Descending
                ? rows.OrderByDescending(r => Leaves(r, s.Field).FirstOrDefault(), comparer)
                : rows.OrderBy(r => Leaves(r, s.Field).FirstOrDefault(), comparer);
        }
        return new JsonArray(rows.Skip(offset).Take(limit).Select(r => r.DeepClone()).ToArray());
    }

    private static string Name(JsonNode record) => record["name"]?.GetValue<string>() ?? "";

    /// <summary>Alternatives split on |, each an &amp;-joined list of comparisons.</summary>
    private static Func<JsonNode, bool> Where(string expression)
    {
        var alternatives = SplitTopLevel(expression, '|')
            .Select(a => SplitTopLevel(a, '&').Select(Comparison).ToList())
            .ToList();
        return record => alternatives.Any(all => all.All(c => c(record)));
    }

    private static Func<JsonNode, bool> Comparison(string text)
    {
        text = text.Trim();
        if (text.StartsWith('(') && text.EndsWith(')')) text = text[1..^1].Trim();
        var match = Regex.Match(text, @"^([A-Za-z_][\w.]*)\s*(!=|>=|<=|=|~|>|<)\s*(.+)$", RegexOptions.Singleline);
        if (!match.Success) throw new FormatException($"Cannot read the condition '{text}'");
        var (field, op, raw) = (match.Groups[1].Value, match.Groups[2].Value, match.Groups[3].Value);

        if (op == "~")
        {
            // *"x"* means contains; "x"* starts with; *"x" ends with; "x" alone is equal (any case).
            var quoted = Regex.Match(raw, "^(\\*?)\"(.*)\"(\\*?)$", RegexOptions.Singleline);
            if (!quoted.Success) throw new FormatException($"~ takes a quoted text: '{raw}'");
            var pattern = Regex.Escape(quoted.Groups[2].Value);
            pattern = (quoted.Groups[1].Length > 0 ? ".*" : "") + pattern + (quoted.Groups[3].Length > 0 ? ".*" : "");
            var regex = new Regex($"^{pattern}$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            return record => Leaves(record, field).OfType<string>().Any(regex.IsMatch);
        }

        var values = raw.StartsWith('(') && raw.EndsWith(')')
            ? SplitTopLevel(raw[1..^1], ',').Select(v => Literal(v.Trim())).ToList()
            : [Literal(raw)];
        return op switch
        {
            "=" => record => Matches(record, field, values),
            "!=" => record => !Matches(record, field, values),
            _ => record => Leaves(record, field).Any(leaf => values.Any(v => leaf != null && v != null && op switch
            {
                ">" => CompareValues(leaf, v) > 0,
                "<" => CompareValues(leaf, v) < 0,
                ">=" => CompareValues(leaf, v) >= 0,
                _ => CompareValues(leaf, v) <= 0
            }))
        };
    }

    private static bool Matches(JsonNode record, string field, List<object?> values)
    {
        var leaves = Leaves(record, field).ToList();
        return values.Any(v => v == null ? leaves.All(l => l == null) : leaves.Any(l => l != null && CompareValues(l, v) == 0));
    }

    /// <summary>The values at a dotted path, arrays flattened; an object stands for its id.</summary>
    private static IEnumerable<object?> Leaves(JsonNode? node, string path)
    {
        var dot = path.IndexOf('.');
        var head = dot < 0 ? path : path[..dot];
        foreach (var item in node is JsonArray array ? (IEnumerable<JsonNode?>)array : new[] { node })
        {
            var child = item is JsonObject obj ? obj[head] : null;
            if (child == null) { yield return null; continue; }
            IEnumerable<object?> found = dot >= 0 ? Leaves(child, path[(dot + 1)..])
                : (child is JsonArray list ? (IEnumerable<JsonNode?>)list : new[] { child }).Select(Scalar);
            foreach (var value in found) yield return value;
        }
    }

    private static object? Scalar(JsonNode? node) => node switch
    {
        JsonObject obj => Scalar(obj["id"]),
        JsonValue v when v.GetValueKind() == JsonValueKind.Number => v.GetValue<decimal>(),
        JsonValue v when v.GetValueKind() == JsonValueKind.String => v.GetValue<string>(),
        JsonValue v when v.GetValueKind() is JsonValueKind.True or JsonValueKind.False => v.GetValue<bool>(),
        _ => null
    };

    private static object? Literal(string text)
    {
        if (text == "null") return null;
        if (text is "true" or "false") return text == "true";
        if (text.Length >= 2 && text[0] == '"' && text[^1] == '"') return text[1..^1];
        return decimal.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var number)
            ? number
            : throw new FormatException($"Cannot read the value '{text}'");
    }

    private static int CompareValues(object? a, object? b) => (a, b) switch
    {
        (null, null) => 0,
        (null, _) => 1,
        (_, null) => -1,
        (decimal x, decimal y) => x.CompareTo(y),
        (bool x, bool y) => x.CompareTo(y),
        _ => string.Compare(a.ToString(), b.ToString(), StringComparison.OrdinalIgnoreCase)
    };

    /// <summary>Splits on a separator that is outside quotes and parentheses.</summary>
    private static IEnumerable<string> SplitTopLevel(string text, char separator)
    {
        var depth = 0;
        var quoted = false;
        var start = 0;
        for (var i = 0; i < text.Length; i++)
        {
            var c = text[i];
            if (c == '"' && (i == 0 || text[i - 1] != '\\')) quoted = !quoted;
            else if (!quoted && c == '(') depth++;
            else if (!quoted && c == ')') depth--;
            else if (!quoted && depth == 0 && c == separator)
            {
                yield return text[start..i];
                start = i + 1;
            }
        }
        yield return text[start..];
    }
}
