namespace AlbeRen.AlbeRenWPF.ViewModels;

/// <summary>
/// Which presentation a stat category is drawn as.
/// </summary>
public enum ChartKind
{
    /// <summary>Proportions of the whole: the N biggest slices plus an "Other" remainder.</summary>
    Donut,
    /// <summary>Like components side by side, values encoded by length (histograms, boxplots' bodies).</summary>
    Bar,
    /// <summary>Plain labelled values, one row each (e.g. per-format loan counts).</summary>
    List,
}
