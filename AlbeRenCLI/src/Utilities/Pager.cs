using System;
using System.Collections.Generic;
using System.Linq;

namespace AlbeRen.AlbeRenCLI.Utilities;

/// <summary>
/// Supplies raw key input for the interactive pager. Abstracting it lets the pager and its key
/// dispatch run under unit test by swapping in a fake instead of a real console.
/// </summary>
public interface IPagerInput
{
    /// <summary>True when an interactive terminal is attached; false for a redirect/pipe. Gates the key prompt.</summary>
    bool IsInteractive { get; }

    ConsoleKeyInfo ReadKey();
}

/// <summary>Console-backed key input; consumes keypresses without echoing them.</summary>
public sealed class ConsolePagerInput : IPagerInput
{
    /// <summary>
    /// Both stdin and stdout must be a terminal: a key prompt is useless when input is piped, and
    /// it would be mixed into the data when output is redirected.
    /// </summary>
    public bool IsInteractive => !Console.IsInputRedirected && !Console.IsOutputRedirected;
    public ConsoleKeyInfo ReadKey() => Console.ReadKey(true);
}

/// <summary>
/// Paginates a result set with single-key navigation (space/enter forward, b back,
/// q/esc quit) driven off a real keypress — no Enter required. The input+prompt+clear logic
/// lives here, off stdout, rather than echoing keypresses into the rendered stream.
/// </summary>
public static class Pager
{
    /// <summary>The key-input source. Defaults to the console; tests swap in a fake.</summary>
    public static IPagerInput Input { get; set; } = new ConsolePagerInput();

    /// <summary>
    /// Renders <paramref name="items"/> one page at a time. <paramref name="renderPage"/> receives that page's slice.
    /// A redirected/piped session — or any non-interactive input, e.g. a piped REPL — dumps everything with no prompt,
    /// since keystrokes would come from the pipe, not a person. When <paramref name="capWhenNotInteractive"/> is set
    /// (an explicit <c>--limit</c> on the paged list commands), that non-interactive dump is capped at a page and reports how much was shown
    /// instead of dumping the whole result.
    /// </summary>
    public static void Run<T>(IReadOnlyList<T> items, int pageSize, Action<T[]> renderPage, bool capWhenNotInteractive = false)
    {
        // A page size of zero would divide by zero when the page count is computed.
        if (pageSize < 1) throw new ArgumentOutOfRangeException(nameof(pageSize));
        if (items.Count == 0) return;

        if (!Input.IsInteractive)
        {
            // With no cap, or when everything fits on one page, the full result is printed with no
            // footer.
            if (!capWhenNotInteractive || items.Count <= pageSize)
            {
                renderPage(items.ToArray());
                return;
            }

            renderPage(items.Take(pageSize).ToArray());
            Console.WriteLine();
            Console.WriteLine($"Showing {pageSize} of {items.Count}. Use --limit to show more.");
            return;
        }

        // This is ceiling division: 25 items at 10 per page gives (25+9)/10 = 3 pages.
        int totalPages = (items.Count + pageSize - 1) / pageSize;
        int page = 0;

        while (true)
        {
            renderPage(items.Skip(page * pageSize).Take(pageSize).ToArray());

            bool canGoBack = page > 0;
            bool canGoForward = page < totalPages - 1;

            // The loop ends after the last page is shown. A single-page result ends silently, with
            // no prompt and no "End of results" line.
            if (!canGoForward)
            {
                if (totalPages > 1)
                {
                    Console.WriteLine();
                    Console.WriteLine($"End of results ({items.Count} total).");
                }
                return;
            }

            Console.WriteLine();
            var action = Prompt(page + 1, totalPages, canGoBack, canGoForward);

            if (action == PagerAction.Quit) return;
            // Prompt only returns Previous when canGoBack is true, so page never goes below 0.
            page += action == PagerAction.Next ? 1 : -1;
            Console.WriteLine();
        }
    }

    /// <summary>
    /// Reads one keypress and clears the prompt. Space/Enter/PageDown/Right/n = next,
    /// Left/b/PageUp = previous, q/Esc = quit.
    /// </summary>
    public static PagerAction Prompt(int pageNumber, int? totalPages, bool canGoBack, bool canGoForward)
    {
        var keys = new List<string>();
        if (canGoForward) keys.Add("Space/Enter: next");
        if (canGoBack) keys.Add("b: back");
        keys.Add("q: quit");

        var pageLabel = totalPages is null ? "" : $" of {totalPages}";
        var prompt = $"-- Page {pageNumber}{pageLabel} ({string.Join(", ", keys)}) --";
        Console.Write(prompt);

        try
        {
            while (true)
            {
                var key = Input.ReadKey().Key;
                // Keys that don't apply here, like back on the first page, are ignored and the
                // read loops until an allowed key is pressed.
                bool forward = key is ConsoleKey.Spacebar or ConsoleKey.Enter or ConsoleKey.PageDown
                    or ConsoleKey.RightArrow or ConsoleKey.N;
                bool backward = key is ConsoleKey.PageUp or ConsoleKey.LeftArrow or ConsoleKey.B;

                if (forward && canGoForward) return PagerAction.Next;
                if (backward && canGoBack) return PagerAction.Previous;
                if (key is ConsoleKey.Q or ConsoleKey.Escape) return PagerAction.Quit;
            }
        }
        finally
        {
            // Always erase the prompt, including if key input throws mid-read.
            Console.Write("\r" + new string(' ', prompt.Length) + "\r");
        }
    }
}
