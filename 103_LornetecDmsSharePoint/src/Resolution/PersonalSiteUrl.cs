namespace Lornetec.Dms.SharePoint.Resolution;

/// <summary>
/// Parsing of personal OneDrive site web URLs of the form
/// <c>/personal/&lt;owner&gt;/Documents/&lt;file&gt;</c>.
/// </summary>
public static class PersonalSiteUrl
{
    /// <summary>
    /// True when the host is a recognised personal OneDrive host.
    /// </summary>
    public static bool IsPersonalHost(Uri url) => SharePointUrls.IsPersonalHost(url.Host);

    /// <summary>
    /// Best-effort extraction of the owner segment following a <c>personal</c> path segment.
    /// Returns null when the URL is not a personal host URL or has no segment after
    /// <c>personal</c>. The segment is returned percent-decoded.
    /// </summary>
    internal static string? TryGetOwnerSegment(Uri url)
    {
        if (!IsPersonalHost(url))
        {
            return null;
        }

        // Empty entries are dropped, so doubled slashes do not shift segment positions.
        var contentSegments = url.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries);
        var idx = Array.FindIndex(contentSegments, s => string.Equals(s, "personal", StringComparison.OrdinalIgnoreCase));
        // Null when "personal" is missing or is the last segment and so has no owner after it.
        if (idx < 0 || idx == contentSegments.Length - 1)
        {
            return null;
        }

        return Uri.UnescapeDataString(contentSegments[idx + 1]);
    }

    /// <summary>
    /// Extracts the site segment from a URL whose path starts with
    /// <c>/personal/&lt;site&gt;</c> and decodes it for routing.
    /// </summary>
    internal static string? TryGetSiteSegment(Uri url)
    {
        if (!IsPersonalHost(url))
        {
            return null;
        }

        var contentSegments = url.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries);
        // Unlike the owner lookup, "personal" must be the first path segment here.
        if (contentSegments.Length < 2)
        {
            return null;
        }

        if (!string.Equals(contentSegments[0], "personal", StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        return Uri.UnescapeDataString(contentSegments[1]);
    }

    /// <summary>
    /// Detects a personal Office file URL and returns the decoded site segment and decoded
    /// path relative to the <c>Documents</c> library.
    /// </summary>
    internal static bool TryGetFilePath(Uri url, out string siteSegment, out string relativePath)
    {
        siteSegment = string.Empty;
        relativePath = string.Empty;

        if (!IsPersonalHost(url))
        {
            return false;
        }

        var contentSegments = url.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries);
        // Needs at least personal, site, Documents and one file segment; "/personal/a/Documents"
        // alone returns false.
        if (contentSegments.Length < 4)
        {
            return false;
        }

        if (!string.Equals(contentSegments[0], "personal", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        // OneDrive personal path convention: /personal/<site>/Documents/<relative-to-Documents>.
        if (!string.Equals(contentSegments[2], "Documents", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        siteSegment = Uri.UnescapeDataString(contentSegments[1]);
        // Segments are decoded one by one and rejoined with '/', so an encoded "%2F" inside a name
        // becomes a real separator.
        relativePath = string.Join('/', contentSegments.Skip(3).Select(Uri.UnescapeDataString));
        return true;
    }

    /// <summary>
    /// True when the drive's web URL matches this personal site — i.e. it equals
    /// <c>https://&lt;host&gt;/personal/&lt;siteSegment&gt;</c>, or begins with it followed by
    /// a separator.
    /// </summary>
    internal static bool DriveMatchesPersonalSite(string? driveWebUrl, Uri url, string siteSegment)
    {
        if (string.IsNullOrEmpty(driveWebUrl) || string.IsNullOrEmpty(siteSegment))
        {
            return false;
        }

        // The site segment is used as given, so callers must pass it in the same encoded or
        // decoded form as the drive URL.
        var prefix = $"{url.Scheme}://{url.Host}/personal/{siteSegment}";
        return driveWebUrl.Equals(prefix, StringComparison.OrdinalIgnoreCase)
            || driveWebUrl.StartsWith(prefix + "/", StringComparison.OrdinalIgnoreCase);
    }
}
