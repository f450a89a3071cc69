namespace AlbeRen.AlbeRenCLI.Utilities;

/// <summary>What the pager should do after the user presses a key.</summary>
public enum PagerAction
{
    Next,
    Previous,
    Quit,
}
