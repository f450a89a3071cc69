using System;
using System.Collections.Generic;
using System.Text;

namespace AlbeRen.AlbeRenCLI.Utilities;

/// <summary>
/// Splits REPL input into argument tokens, shell-style: whitespace separates arguments and quoted sections are kept intact so a value with spaces can be passed as a single token.
/// </summary>
public static class InputTokenizer
{
    public static string[] Tokenize(string? input)
    {
        // Null or empty input gives no tokens. Whitespace-only input also ends up empty.
        if (string.IsNullOrEmpty(input)) return [];

        var tokens = new List<string>();
        var token = new StringBuilder();
        var inQuotes = false;

        for (var i = 0; i < input.Length; i++)
        {
            var c = input[i];

            // Quote characters are dropped, and an unmatched quote keeps the rest of the line as
            // one token. A pair of quotes with nothing inside produces no token, because empty
            // tokens are never added.
            if (c == '"')
            {
                inQuotes = !inQuotes;
                continue;
            }

            if (char.IsWhiteSpace(c) && !inQuotes)
            {
                if (token.Length > 0)
                {
                    tokens.Add(token.ToString());
                    token.Clear();
                }
                continue;
            }

            token.Append(c);
        }

        if (token.Length > 0) tokens.Add(token.ToString());
        return tokens.ToArray();
    }
}
