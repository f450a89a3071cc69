namespace AlbeRen.AlbeRenWPF;

/// <summary>How the shelf view clusters the library.</summary>
public enum ShelfGrouping
{
    /// <summary>Everything on the one shelf, named Library.</summary>
    All,

    /// <summary>A shelf per platform.</summary>
    ByPlatform,

    /// <summary>A shelf per genre.</summary>
    ByGenre,
}
