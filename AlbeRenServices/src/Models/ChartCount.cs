namespace AlbeRen.AlbeRenServices.Models;

/// <summary>
/// One bar in a TV Click chart: a human-readable label (a dropdown value, an age band) and how many
/// shelf games fall under it. Missing data is never dropped from a chart, so some labels are the
/// "not assigned" placeholders rather than real selections.
/// </summary>
public class ChartCount
{
    /// <summary>Creates a count under <paramref name="label"/>.</summary>
    public ChartCount(string label, int count)
    {
        // Both properties are get-only, so these values are fixed for the object's life. Neither a
        // null label nor a negative count is rejected.
        Label = label;
        Count = count;
    }

    /// <summary>Readable metric or category name (dropdown value, age band, cover status).</summary>
    public string Label { get; }

    /// <summary>How many shelf games are under this label.</summary>
    public int Count { get; }
}
