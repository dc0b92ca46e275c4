using System;
using System.IO;

namespace Lornetec.Docx.Common;

/// Safety gate for resources linked from documents. It decides whether a link may be loaded,
/// after grounding relative links against the document's folder.
public static class LinkedResourcePolicy
{
    // Global setting. When false, only inline data URLs may be loaded.
    // Defaults to true.
    public static bool LocalFilesAllowed { get; set; } = true;

    /// Whether to fetch a resource at the given link. Relative links are grounded
    /// against the given folder first.
    public static bool MayLoad(string link, string documentFolder)
    {
        string resolved = Resolve(link, documentFolder);
        return resolved != null && IsAuthorized(resolved);
    }

    /// Resolve a link found in a document. An absolute URI or rooted path is returned as it is.
    /// A relative link is grounded against the given folder. Returns null if the link is empty,
    /// or if it is relative and no folder is given.
    public static string Resolve(string link, string documentFolder)
    {
        // Whitespace only? Not a link.
        if (string.IsNullOrWhiteSpace(link))
        {
            return null;
        }

        // Absolute URI or rooted path? Accept these.
        if (Uri.TryCreate(link, UriKind.Absolute, out _) || Path.IsPathRooted(link))
        {
            return link;
        }

        // Relative path, prepended with the folder. If none given, fail.
        if (documentFolder is not null)
        {
            return Path.Combine(documentFolder, link);
        }

        return null;
    }

    /// The folder a document lives in, for grounding its links against.
    public static string FolderOf(string documentPath)
    {
        return Path.GetDirectoryName(Path.GetFullPath(documentPath));
    }

    // Enforce the policy on a resolved link before any loading takes place.
    private static bool IsAuthorized(string resolved)
    {
        // Inline data URLs are always allowed.
        if (resolved.StartsWith("data:", StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        // Local files disabled: block everything else.
        if (!LocalFilesAllowed)
        {
            return false;
        }

        // An absolute URI must be a non-UNC file URI; its local path is checked further.
        string location = resolved;
        if (Uri.TryCreate(resolved, UriKind.Absolute, out Uri url))
        {
            if ( ! (url.IsFile && !url.IsUnc))
            {
                // Non-file or UNC URIs are refused.
                return false;
            }
            location = url.LocalPath;
        }

        try
        {
            string fullPath = Path.GetFullPath(location);
            // UNC-style paths are refused.
            if (IsDevicePath(location) || IsDevicePath(fullPath))
            {
                return false;
            }

            // Refuse paths without a root or on a network drive.
            string root = Path.GetPathRoot(fullPath);
            return !string.IsNullOrEmpty(root) && new DriveInfo(root).DriveType != DriveType.Network;
        }
        catch (Exception ex) when (ex is ArgumentException or IOException or NotSupportedException or UnauthorizedAccessException)
        {
            // A path we couldn't parse is one we can't vouch for. Refuse it.
            return false;
        }
    }

    // Pure string check for UNC-style prefixes.
    private static bool IsDevicePath(string path)
    {
        return path.StartsWith(@"\\", StringComparison.Ordinal)
            || path.StartsWith("//", StringComparison.Ordinal);
    }
}
