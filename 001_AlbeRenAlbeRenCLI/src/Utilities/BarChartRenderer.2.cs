namespace AlbeRen.AlbeRenCLI.Utilities;

/// <summary>
/// Key input for the interactive pager.
/// </summary>
public interface IPagerInput
{
    /// <summary>Whether keys are actually being read from an interactive terminal.</summary>
    bool IsInteractive { get; }

    /// <summary>
    /// The pager blocks on this call until a key arrives.
    /// </summary>
    ConsoleKeyInfo ReadKey();
}

/// <summary>What the pager should do after the user presses a key.</summary>
public enum PagerAction
{
    Next,
    Previous,
    Quit,
}
