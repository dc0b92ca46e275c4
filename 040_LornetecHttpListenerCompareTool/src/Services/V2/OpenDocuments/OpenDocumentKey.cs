using System.IO;
using System.Security;

namespace Lornetec.HttpListener.CompareTool.Services.V2.OpenDocuments;

/// <summary>
/// The comparison key for a path: the same document, arriving as two spellings.
///
/// A WebDAV UNC of the form `\\Host@SSL\DavWWWRoot\<leaf>` and the matching
/// `https://Host/<leaf>` URL are normalised to one form, as are a local file URI and its
/// plain-path spelling, so the comparison is about the document rather than its spelling.
/// </summary>
public static class OpenDocumentKey
{
    /// <summary>
    /// Normalise a filesystem path or document URL into a stable comparison key, or the
    /// empty string when there is nothing to key on.
    /// </summary>
    public static string For(string? path)
    {
        // Empty, null and whitespace all key to "", which callers treat as "nothing to match on".
        if (string.IsNullOrWhiteSpace(path)) return "";

        var spelling = path.Trim();
        if (spelling.StartsWith("untitled://", System.StringComparison.OrdinalIgnoreCase))
        {
            // Marker for an unsaved document.
            return spelling.ToLowerInvariant();
        }

        // WebDAV UNC -> https URL, so the two spellings of one document meet in URL space.
        spelling = WebDavUncToUrl(spelling) ?? spelling;

        // A WebDAV UNC has already been turned into https here, so it takes the URL branch below.
        if (System.Uri.TryCreate(spelling, System.UriKind.Absolute, out var uri))
        {
            // Local file as a URI: must meet its own plain-path spelling.
            if (uri.IsFile) return LocalPathKey(uri.LocalPath);

            // The scheme comparison is case-sensitive, but Uri already lowercases the scheme it
            // parses.
            if (uri.Scheme == System.Uri.UriSchemeHttp || uri.Scheme == System.Uri.UriSchemeHttps)
                return DocumentUrlKey(uri);
        }

        // Non-http URIs and strings that do not parse as absolute URIs fall through to path
        // keying.
        return LocalPathKey(spelling);
    }

    /// <summary>`\\Host@SSL\\DavWWWRoot\\...` to `https://Host/...`, or null when the input
    /// is not of that shape. Only explicitly `@SSL`-qualified UNCs are treated as WebDAV.</summary>
    private static string WebDavUncToUrl(string path)
    {
        if (!path.StartsWith(@"\\", System.StringComparison.Ordinal)) return null;

        // `Host@SSL\\DavWWWRoot\\<path>` -> `Host/DavWWWRoot/<path>`
        var normalised = path[2..].Replace('\\', '/');

        var firstSlash = normalised.IndexOf('/');
        // A zero index means an empty host, as in `\\\share`, which is not a WebDAV UNC.
        if (firstSlash <= 0) return null;

        var host = normalised[..firstSlash];
        if (!host.EndsWith(HTTP_SSL_SUFFIX, System.StringComparison.OrdinalIgnoreCase)) return null;

        host = host[..^HTTP_SSL_SUFFIX.Length];
        var rest = normalised[(firstSlash + 1)..];

        // `DavWWWRoot` is the WebDAV root; it is transport, not document identity.
        if (rest.StartsWith(DAV_ROOT_SEGMENT + "/", System.StringComparison.OrdinalIgnoreCase))
            rest = rest[(DAV_ROOT_SEGMENT.Length + 1)..];

        return $"{System.Uri.UriSchemeHttps}://{host}/{rest}";
    }

    /// <summary>Scheme + host (+ port when not the default) + unescaped absolute path,
    /// without a trailing slash.</summary>
    private static string DocumentUrlKey(System.Uri uri)
    {
        var authority = uri.IsDefaultPort ? uri.Host : $"{uri.Host}:{uri.Port}";
        // Unescaping lets `a%20b` and `a b` meet; trimming the slash means a root URL keys as host
        // only.
        var absolutePath = System.Uri.UnescapeDataString(uri.AbsolutePath).TrimEnd('/');

        return (uri.Scheme + "://" + authority + absolutePath)
            .ToLowerInvariant();
    }

    /// <summary>Local path: no extended-length prefix, no trailing separator, no case, no
    /// `..` segments. `Path.GetFullPath` is what normalises `..` when the path is absolute;
    /// for a relative one the raw spelling still keys.</summary>
    private static string LocalPathKey(string path)
    {
        // For example, `\\?\C:\A\B.docx` keys as `c:\a\b.docx`.
        if (path.StartsWith(@"\\?\", System.StringComparison.Ordinal)) path = path[4..];
        path = path.Replace('/', '\\');

        if (System.IO.Path.IsPathRooted(path))
        {
            try { path = System.IO.Path.GetFullPath(path); }
            catch (System.Exception ex) when (
                ex is System.ArgumentException
                   or System.NotSupportedException
                   or System.IO.PathTooLongException
                   or System.IO.IOException
                   or SecurityException)
            {
                /* keep the string as typed */
            }
        }

        // Lowercasing means paths that differ only in case share one key.
        return path.TrimEnd('\\').ToLowerInvariant();
    }

    private const string HTTP_SSL_SUFFIX = "@SSL";
    private const string DAV_ROOT_SEGMENT = "DavWWWRoot";
}
