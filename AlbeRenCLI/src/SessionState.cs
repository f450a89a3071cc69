using IGDB.Models;

namespace AlbeRen.AlbeRenCLI;

/// <summary>
/// State shared across commands for the lifetime of the interactive session.
/// Holds the last game search results so result numbers can be resolved, and the current navigation area.
/// </summary>
public class SessionState
{
    public List<Game>? LastGameSearchResults { get; private set; }

    // The current navigation area.
    public IReadOnlyList<string> CurrentArea { get; private set; } = [];

    public void SetGameSearchResults(IEnumerable<Game> results)
    {
        // A copy is taken so later changes to the source sequence do not move the numbers shown to
        // the user.
        LastGameSearchResults = results.ToList();
    }

    public Game? GetGameByResultNumber(int resultNumber)
    {
        if (LastGameSearchResults is null)
        {
            return null;
        }

        // Result numbers are 1-based: number 1 is index 0; zero, negatives or numbers past the end
        // give null.
        int index = resultNumber - 1;
        if (index < 0 || index >= LastGameSearchResults.Count)
        {
            return null;
        }

        return LastGameSearchResults[index];
    }

    public void SetArea(IEnumerable<string> area) => CurrentArea = area.ToList();

    public void Clear() => LastGameSearchResults = null;
}
