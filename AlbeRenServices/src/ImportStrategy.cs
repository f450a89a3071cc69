/*
 * Three named choices for how an import is applied.
 */
namespace AlbeRen.AlbeRenServices
{
    public enum ImportStrategy
    {
        Overwrite,
        Merge,
        Prompt
    }
}
