using System;
using System.Linq;

namespace AlbeRen.AlbeRenCLI.Utilities;

/// <summary>
/// Maps the shorthand a person naturally types in the REPL onto real command forms: <c>help</c> and
/// <c>version</c> written as words rather than flags. Kept apart from the REPL loop so the mapping can
/// be asserted directly.
/// </summary>
public static class ReplAliases
{
    public static string[] Normalize(string[] tokens)
    {
        // Every rule below reads tokens[0], so an empty array has to return first.
        if (tokens.Length == 0) return tokens;

        var head = tokens[0];

        // a leading `help` reads as `--help` for whatever follows (`help add` becomes `add --help`)
        if (string.Equals(head, "help", StringComparison.OrdinalIgnoreCase))
            return tokens.Skip(1).Append("--help").ToArray();

        // Trailing form: `<context...> help` is also `--help` when none of the other tokens is an
        // option, so `shelf help` and `shelf add help` both ask for help on what precedes them.
        if (tokens.Length > 1
            && string.Equals(tokens[^1], "help", StringComparison.OrdinalIgnoreCase)
            && tokens[..^1].All(t => !t.StartsWith('-')))
        {
            return tokens[..^1].Append("--help").ToArray();
        }

        // bare `version` reads as `--version`
        if (tokens.Length == 1 && string.Equals(head, "version", StringComparison.OrdinalIgnoreCase))
            return ["--version"];

        return tokens;
    }
}
