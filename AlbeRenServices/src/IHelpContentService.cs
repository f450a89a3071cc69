using System.Collections.Generic;
using AlbeRen.AlbeRenServices.Models;

namespace AlbeRen.AlbeRenServices;

/// <summary>
/// GetCacheFolder and GetTopicUrl refer to compiled output, which EnsureContentCompiled produces.
/// GetTopicSourceText returns the markdown source.
/// </summary>
public interface IHelpContentService
{
    /// <summary>Returns all available help topics grouped in a hierarchical tree structure.</summary>
    IReadOnlyList<HelpTopic> GetTopicTree();

    /// <summary>Returns the absolute cache output directory where compiled help files are stored.</summary>
    string GetCacheFolder();

    /// <summary>Returns the HTML file URL to load for the given help topic page.</summary>
    string GetTopicUrl(HelpTopic topic);

    /// <summary>Returns raw unconverted markdown text of the source document for a given topic.</summary>
    string GetTopicSourceText(HelpTopic topic);

    /// <summary>
    /// Ensures the help content is compiled and available in the cache folder.
    /// </summary>
    void EnsureContentCompiled();
}
