using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Lornetec.Sweeper.Engine.Reports;

namespace Lornetec.Sweeper.Engine.Cleaners;

/// <summary>
/// Known-benign OOXML package entries that carry no metadata and are
/// therefore not reported.
///
/// <list type="bullet">
/// <item><description>Files with the .joboptions extension.</description></item>
/// <item><description>afchunk.htm.</description></item>
/// </list>
/// </summary>
internal static class NoMetadataAllowlist
{
    /// <summary>
    /// Extensions are stored without the leading dot, since the lookup trims it before matching;
    /// comparison ignores case.
    /// </summary>
    private static readonly HashSet<string> Extensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    {
        "joboptions",
    };

    private static readonly HashSet<string> Names = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    {
        "afchunk.htm",
    };

    /// <summary>
    /// Matches on the last segment of the node's id only, so an allowlisted name in any folder
    /// qualifies.
    /// </summary>
    public static bool IsAllowlisted(ResourcePath path)
    {
        if (path is not ResourceNode node)
        {
            return false;
        }

        // Only an entry whose parent is itself a node qualifies.
        if (node.Parent is not ResourceNode)
        {
            return false;
        }

        string id = node.Path.Id;
        int slash = id.LastIndexOf('/');
        // With no slash the whole id is the name; with a trailing slash the name is empty and
        // matches nothing.
        string name = slash < 0 ? id : id[(slash + 1)..];

        if (Names.Contains(name))
        {
            return true;
        }

        // For "settings.joboptions" this yields ".joboptions", trimmed to "joboptions" before
        // lookup.
        string extension = System.IO.Path.GetExtension(name);
        return !string.IsNullOrEmpty(extension) && Extensions.Contains(extension.TrimStart('.'));
    }
}
