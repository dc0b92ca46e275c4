namespace Lornetec.Dms.SharePoint.Resolution;

/// <summary>
/// Detects the per-version <c>_vti_history</c> URL shape and converts it to its unpinned form,
/// for document-library version URL resolution.
/// </summary>
internal static class VtiHistoryUrl
{
    /// <summary>
    /// Attempts to detect that <paramref name="url"/> is a per-version <c>_vti_history</c> URL.
    /// On success, <paramref name="dottedVersion"/> is the human-readable dotted version
    /// (<c>"{major}.{minor}"</c>) and <paramref name="unpinned"/> is the URL with the version
    /// segment removed. On a non-absolute URL or a URL that is not in the shape, returns
    /// <see langword="false"/>.
    /// </summary>
    /// <param name="url">The URL to inspect.</param>
    /// <param name="dottedVersion">The decoded dotted version on success; empty otherwise.</param>
    /// <param name="unpinned">The unpinned URL on success; <see langword="null"/> otherwise.</param>
    /// <returns><see langword="true"/> when the URL is a recognised <c>_vti_history</c> shape; <see langword="false"/> otherwise.</returns>
    public static bool TryParse(string url, out string dottedVersion, out Uri? unpinned)
    {
        dottedVersion = string.Empty;
        unpinned = null;

        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
        {
            return false;
        }

        // Walk path segments looking for the pair: "_vti_history" / numeric-version.
        var segments = uri.AbsolutePath.Split('/');
        var historyIndex = -1;
        // The loop stops one short of the end because a match needs a following segment; only the
        // first "_vti_history" followed by a number counts.
        for (var i = 0; i < segments.Length - 1; i++)
        {
            if (segments[i].Equals("_vti_history", StringComparison.OrdinalIgnoreCase)
                && long.TryParse(segments[i + 1], out _))
            {
                historyIndex = i;
                break;
            }
        }

        if (historyIndex < 0)
        {
            return false;
        }

        // This re-parse cannot fail after the loop matched, but it yields the number the loop
        // discarded.
        if (!long.TryParse(segments[historyIndex + 1], out var numeric))
        {
            return false;
        }

        // The history segment packs the version as major * 512 + minor, so 1026 gives "2.2" and
        // 512 gives "1.0"; minor is always below 512 for non-negative input.
        var major = numeric / 512;
        var minor = numeric % 512;
        dottedVersion = $"{major}.{minor}";

        // Drop the two segments and reassemble.
        var kept = new List<string>(segments.Length - 2);
        // Leading empty segments from the rooted path are kept, so joining restores the leading
        // slash.
        for (var i = 0; i < segments.Length; i++)
        {
            if (i == historyIndex || i == historyIndex + 1)
            {
                continue;
            }

            kept.Add(segments[i]);
        }

        var unpinnedPath = string.Join("/", kept);
        // Query and fragment are cleared so the unpinned link points at the current document
        // without carrying version-specific parameters.
        unpinned = new UriBuilder(uri) { Path = unpinnedPath, Query = string.Empty, Fragment = string.Empty }.Uri;
        return true;
    }

    /// <summary>
    /// Returns the human-readable dotted version label (<c>"{major}.{minor}"</c>) when
    /// <paramref name="url"/> is a per-version <c>_vti_history</c> URL, or <see langword="null"/>
    /// otherwise.
    /// </summary>
    /// <param name="url">The URL to inspect.</param>
    /// <returns>The dotted-version label, or <see langword="null"/> when the URL is not a history shape.</returns>
    public static string? TryExtractVersionLabel(string url)
    {
        // UriBuilder can throw on the rebuilt path; this wrapper turns that into null instead of
        // letting it escape.
        try
        {
            return TryParse(url, out var dottedVersion, out _) ? dottedVersion : null;
        }
        catch (UriFormatException)
        {
            return null;
        }
    }
}
