using Lornetec.Sweeper.Engine.Reports;

namespace Lornetec.Sweeper.Engine.Cleaners;

/// <summary>
/// Files nested inside packages whose names mark them as carrying no metadata.
/// </summary>
internal static class NoMetadataAllowlist
{
    /// <summary>
    /// Print-job option files, matched by extension.
    /// </summary>
    private static readonly HashSet<string> JobOptionsExtensions =
        new(StringComparer.OrdinalIgnoreCase) { "joboptions" };

    /// <summary>
    /// Alternate-content HTML chunks, matched by file name.
    /// </summary>
    private static readonly HashSet<string> FallbackHtmlArtefacts =
        new(StringComparer.OrdinalIgnoreCase) { "afchunk.htm" };

    /// <param name="path">
    /// The artifact's path within its parent.
    /// </param>
    public static bool IsAllowlisted(ResourcePath path)
    {
        // Only a resource nested inside another resource qualifies, so a top-level file is never
        // allowlisted, whatever its name.
        if (path is not ResourceNode resource || resource.Parent is not ResourceNode)
        {
            return false;
        }

        var id = resource.Path.Id;
        var separator = id.LastIndexOf('/');
        // The last path segment is used, so "word/embeddings/afchunk.htm" gives "afchunk.htm". An
        // id without '/' is used whole.
        var fileName = separator < 0 ? id : id[(separator + 1)..];
        if (FallbackHtmlArtefacts.Contains(fileName))
        {
            return true;
        }

        var extension = Path.GetExtension(fileName);
        // GetExtension keeps the leading dot, as in ".joboptions", so the dot is trimmed before
        // the lookup.
        return !string.IsNullOrEmpty(extension) && JobOptionsExtensions.Contains(extension.TrimStart('.'));
    }
}
