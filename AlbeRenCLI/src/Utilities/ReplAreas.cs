using System;
using System.Collections.Generic;
using System.CommandLine;
using System.Linq;

namespace AlbeRen.AlbeRenCLI.Utilities;

/// <summary>What the REPL should do with a line typed inside a selected area, before any of it runs.</summary>
public enum ReplAreaAction
{
    /// <summary>Parse the tokens as usual.</summary>
    Invoke,

    /// <summary>Change the selected area to <see cref="ReplAreaResolution.Area"/> and run nothing.</summary>
    Navigate,

    /// <summary>Stay put; show <see cref="ReplAreaResolution.Message"/>. Nothing was run.</summary>
    Message,
}

/// <summary>
/// The outcome of resolving one REPL line against the selected area. <see cref="Tokens"/> is what gets
/// parsed when <see cref="Action"/> is <see cref="ReplAreaAction.Invoke"/>.
/// </summary>
public sealed record ReplAreaResolution(ReplAreaAction Action, IReadOnlyList<string> Area, string[] Tokens, string? Message = null);

/// <summary>
/// How the REPL's selected area — the "cd into a section" style — turns typed lines into commands.
/// Selecting <c>shelf</c> changes the prompt, takes <c>..</c>/<c>/</c> as navigation, and makes
/// <c>games</c> mean <c>shelf games</c> without spelling <c>shelf</c> every time.
/// </summary>
public static class ReplAreas
{
    /// <summary>The prompt for a selected area: <c>alberen shelf&gt; </c>, or plain <c>alberen&gt; </c> at the top.</summary>
    public static string BuildPrompt(IReadOnlyList<string> area) =>
        area.Count == 0 ? "alberen> " : $"alberen {string.Join(' ', area)}> ";

    public static ReplAreaResolution Resolve(Command root, IReadOnlyList<string> area, string[] tokens)
    {
        // Empty input is passed through as an Invoke so the caller decides what a blank line does.
        if (tokens.Length == 0) return new(ReplAreaAction.Invoke, area, tokens);

        // The selected area is a real node of the tree, so resolution and descending share one walk.
        var current = Descend(root, area) ?? root;
        var head = tokens[0];

        // Navigation verbs. `..` climbs one level; `/` jumps back to the top from anywhere, and so does
        // `home` unless the selected area has a subcommand of that name.
        if (tokens.Length == 1)
        {
            if (head == "..")
            {
                return area.Count == 0
                    ? new(ReplAreaAction.Message, area, tokens, "Already at the top level.")
                    : new(ReplAreaAction.Navigate, area.Take(area.Count - 1).ToArray(), tokens);
            }

            // && binds tighter than ||, so "/" always goes to the top, while "home" only does when
            // the current area has no subcommand called home.
            if (head == "/" || head.Equals("home", StringComparison.OrdinalIgnoreCase) && FindChild(current, head) is null)
                return new(ReplAreaAction.Navigate, [], tokens);
        }

        // A leading slash runs the line once as a full command from the top, ignoring the selected area.
        var pinnedEscape = false;
        // A lone "/" was already handled above. This branch needs at least one character after the
        // slash, e.g. "/add" becomes "add".
        if (head.Length > 1 && head[0] == '/')
        {
            pinnedEscape = true;
            tokens = [head[1..], .. tokens[1..]];
            head = tokens[0];
        }

        string[] effective;
        // "--version" is checked before the general '-' rule so it is not prefixed with the area,
        // where it would not resolve.
        if (pinnedEscape || area.Count == 0 || head == "--version")
        {
            // An escaped full command or root-level invocation gets no selection applied. `--version`
            // is a root option, usable from anywhere.
            effective = tokens;
        }
        else if (head.StartsWith('-') || FindChild(current, head) is not null)
        {
            // An option or a real subcommand of the selected area is read below that area.
            effective = [.. area, .. tokens];
        }
        else
        {
            // Anything else is not part of the selected area and is read as typed from the top.
            effective = tokens;
        }

        // A line without options that names a command with subcommands of its own selects that
        // command as the new area instead of running it.
        if (effective.All(t => !t.StartsWith('-')))
        {
            var descended = Descend(root, effective);
            if (descended?.Subcommands.Count > 0)
                return new(ReplAreaAction.Navigate, effective, effective);
        }

        return new(ReplAreaAction.Invoke, area, effective);
    }

    private static Command? Descend(Command root, IReadOnlyList<string> path)
    {
        var current = root;
        foreach (var token in path)
        {
            var child = FindChild(current, token);
            if (child is null) return null;
            current = child;
        }

        return current;
    }

    /// <summary>
    /// Finds the direct subcommand of <paramref name="parent"/> matching <paramref name="name"/> by its
    /// name or any of its aliases; null when there is none.
    /// </summary>
    private static Command? FindChild(Command parent, string name) =>
        parent.Subcommands.FirstOrDefault(c => c.Name == name || c.Aliases.Contains(name));
}
