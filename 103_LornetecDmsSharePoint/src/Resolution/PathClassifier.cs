/*
 * Sorts a raw path or URL string into a PathClassification by running ordered shape checks, and
 * the first check that matches decides the result. Blank input, untitled names, file: URIs, Office
 * scheme links and WebDAV UNC paths are recognised before any URI parsing. Http and https URLs
 * then go through reject, personal OneDrive and SharePoint host tests. Drive and UNC paths are
 * matched against the supplied sync roots to pick a local bucket, and anything else is Unknown.
 */
namespace Lornetec.Dms.SharePoint.Resolution;

/// <summary>
/// Pure string-shape classifier. No I/O, no environment reads, no async, no implicit
/// globals. Inputs are the raw path string; the only other input is the sync-root
/// snapshot used to promote local paths.
///
/// The classifier never reaches the network and never touches the disk.
/// </summary>
public static class PathClassifier
{
    /// <summary>
    /// Compared against the whole host with equality, so subdomains of these hosts do not count as
    /// personal links.
    /// </summary>
    private static readonly string[] OneDrivePersonalHosts =
    {
        "1drv.ms",
        "onedrive.live.com",
        "d.docs.live.net"
    };

    /// <summary>
    /// Matched as a prefix together with a trailing colon, so ms-wordx: does not match ms-word.
    /// </summary>
    private static readonly string[] OfficeSchemes =
    {
        "ms-word", "ms-excel", "ms-powerpoint", "ms-visio", "ms-access", "ms-publisher",
        "ms-spd", "ms-officecmd"
    };

    private static readonly string[] LoopExtensions =
    {
        ".loop",
        ".fluid",
        // Microsoft Whiteboard shares the loop-style URL shape but is classified separately.
        ".whiteboard"
    };

    /// <summary>
    /// syncRoots is only read when the input looks like a drive or UNC path; web and scheme inputs
    /// never consult it.
    /// </summary>
    public static PathClassification Classify(string input, IReadOnlyList<SyncRoot> syncRoots)
    {
        if (string.IsNullOrWhiteSpace(input))
        {
            return PathClassification.Unknown;
        }

        // Trimmed so that surrounding whitespace cannot defeat the prefix tests below.
        input = input.Trim();

        // Runs first because an untitled name has no separators or dots and would otherwise end up
        // as Unknown.
        if (LooksLikeUntitled(input))
        {
            return PathClassification.Untitled;
        }

        // Tested before Uri.TryCreate, whose result is only used for http and https below.
        if (input.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
        {
            return PathClassification.FileUri;
        }

        foreach (var scheme in OfficeSchemes)
        {
            if (input.StartsWith(scheme + ":", StringComparison.OrdinalIgnoreCase))
            {
                return PathClassification.OfficeUriScheme;
            }
        }

        // Must come before LooksLikeLocalPath, which treats every \\ prefix as a UNC path.
        if (input.StartsWith(@"\\", StringComparison.Ordinal)
            && input.Contains("DavWWWRoot", StringComparison.OrdinalIgnoreCase))
        {
            return PathClassification.WebDavUnc;
        }

        // Within web URLs, the reject shapes are checked before the host tests, so a Loop or
        // Stream URL on a SharePoint host is rejected instead of being classed as SharePointUrl.
        // An http URL on any other host is Unknown and never reaches the local-path tests.
        if (Uri.TryCreate(input, UriKind.Absolute, out var uri)
            && (uri.Scheme == "http" || uri.Scheme == "https"))
        {
            if (uri.Host.EndsWith(".safelinks.protection.outlook.com", StringComparison.OrdinalIgnoreCase))
            {
                return PathClassification.OutlookSafeLink;
            }

            foreach (var ext in LoopExtensions)
            {
                if (uri.AbsolutePath.EndsWith(ext, StringComparison.OrdinalIgnoreCase))
                {
                    // The array element itself is compared, so only .whiteboard maps to
                    // RejectWhiteboard, while .loop and .fluid both map to RejectLoop.
                    return ext == ".whiteboard" ? PathClassification.RejectWhiteboard : PathClassification.RejectLoop;
                }
            }

            if (uri.AbsolutePath.Contains("/_layouts/15/stream.aspx", StringComparison.OrdinalIgnoreCase))
            {
                return PathClassification.RejectStream;
            }

            if (IsSharePointListsItem(uri))
            {
                return PathClassification.RejectListsItem;
            }

            foreach (var personal in OneDrivePersonalHosts)
            {
                if (uri.Host.Equals(personal, StringComparison.OrdinalIgnoreCase))
                {
                    return PathClassification.PersonalOneDriveLink;
                }
            }

            if (SharePointUrls.IsSharePointHost(uri.Host))
            {
                // A version-history path wins over both the sharing-link test and the plain
                // SharePoint result.
                if (uri.AbsolutePath.Contains("/_vti_history/", StringComparison.OrdinalIgnoreCase))
                {
                    return PathClassification.SharePointVersionUrl;
                }

                if (SharePointUrls.IsSharingLink(uri.AbsolutePath))
                {
                    return PathClassification.SharePointSharingLink;
                }

                return PathClassification.SharePointUrl;
            }

            return PathClassification.Unknown;
        }

        if (LooksLikeLocalPath(input))
        {
            if (IsProtectedViewTempPath(input))
            {
                return PathClassification.ProtectedViewTemp;
            }

            // Roots are tried in list order, and the first one whose mount point prefixes the
            // input decides the bucket. Roots with an empty mount point are skipped because the
            // boundary helper would index before the start of an empty prefix.
            foreach (var root in syncRoots)
            {
                if (root.MountPoint.Length > 0 && PathBeginsWithIgnoreCase(input, root.MountPoint))
                {
                    return root.Kind switch
                    {
                        SyncRootKind.Personal => PathClassification.LocalPersonalOneDrive,
                        SyncRootKind.Business => PathClassification.LocalWorkOneDrive,
                        SyncRootKind.SharePoint => PathClassification.LocalWorkOneDrive, // rare, fold into work bucket
                        SyncRootKind.Teams => PathClassification.LocalWorkOneDrive,
                        SyncRootKind.KfmRedirected => PathClassification.LocalKfmRedirected,
                        _ => PathClassification.LocalWorkOneDrive
                    };
                }
            }

            return PathClassification.LocalPlain;
        }

        return PathClassification.Unknown;
    }

    /// <summary>
    /// Unlike a plain prefix test, a prefix that ends in a separator matches on its own. C:\Sync\
    /// matches C:\Sync\a and C:\Sync matches C:\Sync\a, but C:\Sync does not match C:\SyncB.
    /// </summary>
    private static bool PathBeginsWithIgnoreCase(string path, string prefix)
    {
        if (!path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        if (path.Length == prefix.Length)
        {
            return true;
        }

        var last = prefix[prefix.Length - 1];
        if (last == '\\' || last == '/')
        {
            return true;
        }

        var boundary = path[prefix.Length];
        return boundary == '\\' || boundary == '/';
    }

    /// <summary>
    /// Example: Document1 or Book 1 is Untitled, while notes.txt, C:\x or any string of 64 or more
    /// characters is not.
    /// </summary>
    private static bool LooksLikeUntitled(string input)
    {
        // Untitled docs get a synthetic name or a deviceName fallback. No '\\', ':', '/', '.' so far.
        if (input.Contains('\\') || input.Contains('/') || input.Contains(':'))
        {
            return false;
        }

        if (input.Contains('.'))
        {
            return false;
        }

        // Length cap is a heuristic.
        return input.Length is > 0 and < 64;
    }

    /// <summary>
    /// C:\a and C:/a pass. C:, C:a and relative paths such as docs\a fail and end as Unknown.
    /// </summary>
    private static bool LooksLikeLocalPath(string input)
    {
        // <drive>:\ at position 0..2 — letter then ':' then '\' or '/'.
        if (input.Length >= 3 && char.IsLetter(input[0]) && input[1] == ':' && (input[2] == '\\' || input[2] == '/'))
        {
            return true;
        }

        // UNC path: \\server\share\...
        if (input.StartsWith(@"\\", StringComparison.Ordinal))
        {
            return true;
        }

        return false;
    }

    private static bool IsProtectedViewTempPath(string input)
    {
        // A \Microsoft\ segment followed by an \Office\, \Word\, \Excel\ or \PowerPoint\ segment.
        const string officeCacheFragment = @"\Microsoft\";
        var cacheIndex = input.IndexOf(officeCacheFragment, StringComparison.OrdinalIgnoreCase);
        if (cacheIndex < 0)
        {
            return false;
        }

        return input.IndexOf(@"\Office\", StringComparison.OrdinalIgnoreCase) > cacheIndex
            || input.IndexOf(@"\Word\", StringComparison.OrdinalIgnoreCase) > cacheIndex
            || input.IndexOf(@"\Excel\", StringComparison.OrdinalIgnoreCase) > cacheIndex
            || input.IndexOf(@"\PowerPoint\", StringComparison.OrdinalIgnoreCase) > cacheIndex;
    }

    /// <summary>
    /// SharePoint list-item page: <c>/Lists/&lt;name&gt;/AllItems.aspx?ID=&lt;id&gt;</c>
    /// (also <c>EditForm.aspx</c> / <c>DispForm.aspx</c> / <c>NewForm.aspx</c>). Requires both the
    /// &quot;/Lists/&quot; path marker AND an <c>ID=</c> query.
    /// </summary>
    private static bool IsSharePointListsItem(Uri uri)
    {
        // AbsolutePath holds no query string, so the ID= test reads Query separately. Example:
        // /sites/s/Lists/Tasks/DispForm.aspx?ID=4 matches, while the same page without ?ID= falls
        // through to the later host checks.
        var path = uri.AbsolutePath;
        var hasListsMarker = path.Contains("/Lists/", StringComparison.OrdinalIgnoreCase);
        if (!hasListsMarker)
        {
            return false;
        }

        var isFormPage = path.EndsWith("/AllItems.aspx", StringComparison.OrdinalIgnoreCase)
            || path.EndsWith("/EditForm.aspx", StringComparison.OrdinalIgnoreCase)
            || path.EndsWith("/DispForm.aspx", StringComparison.OrdinalIgnoreCase)
            || path.EndsWith("/NewForm.aspx", StringComparison.OrdinalIgnoreCase);
        if (!isFormPage)
        {
            return false;
        }

        return uri.Query.Contains("ID=", StringComparison.OrdinalIgnoreCase);
    }
}
