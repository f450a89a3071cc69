namespace AlbeRen.AlbeRenCLI.Utilities;

/// <summary>
/// These are the outcomes of a REPL area choice: invoke a command, navigate, or show a message.
/// </summary>
public enum ReplAreaAction
{
    Invoke,
    Navigate,
    Message,
}
