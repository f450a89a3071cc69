namespace AlbeRen.AlbeRenServices.Models;

/// <summary>
/// A single node in the in-app Help tree: one embedded markdown page, possibly with child
/// topics nested beneath it. See <see cref="HelpContentService"/>.
/// </summary>
public class HelpTopic
{
    /// <summary>
    /// Stable identifier — the markdown file's own name (e.g. <c>using-tv-click</c>),
    /// independent of <see cref="Title"/> so display copy can change without breaking anything
    /// that needs to deep-link to a specific topic.
    /// </summary>
    public string Id { get; init; } = string.Empty;

    /// <summary>Display name shown in the sidebar — the markdown file's own first H1.</summary>
    public string Title { get; init; } = string.Empty;

    /// <summary>
    /// The markdown file backing this topic, exactly as it appears in the embedded resource
    /// manifest (e.g. <c>using-tv-click.md</c>).
    /// </summary>
    public string SourceFileName { get; init; } = string.Empty;

    /// <summary>
    /// Child topics displayed as an expandable branch under this one (e.g. General Help &gt;
    /// What is TV Click? &gt; How to use TV Click). Empty for leaf topics.
    /// </summary>
    public List<HelpTopic> Children { get; init; } = new();
}
