namespace AlbeRen.AlbeRenCLI;

/// <summary>
/// How query/list command results are displayed.
/// </summary>
public enum OutputFormat
{
    /// <summary>
    /// Summary is the first member, so it is the enum's default value.
    /// </summary>
    Summary,

    Details
}
