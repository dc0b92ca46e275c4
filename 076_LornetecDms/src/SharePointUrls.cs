using System.Collections.Generic;
using System.Linq;

namespace Lornetec.Dms;

/// <summary>
/// Hostname knowledge for SharePoint-family URLs.
///
/// Personal OneDrive URLs use the same hostname as organizational SharePoint, with <c>-my</c>
/// appended to the first subdomain label — e.g. example.sharepoint.com & example-my.sharepoint.com. For use when
/// matching an input hostname against supported hostnames for resolvers.
/// </summary>
public static class SharePointUrls
{
    /// <summary>
    /// All known SharePoint-family host suffixes (lowercase, leading dot). Suffix match is the
    /// intended semantic: tenant root, OneDrive personal, Teams sites, etc. all sit under a
    /// shared root.
    ///
    /// <list type="bullet">
    /// <item>sharepoint.com - commercial (most tenants)</item>
    /// <item>sharepoint.us - US Government GCC</item>
    /// <item>sharepoint-mil.us - US DoD</item>
    /// <item>sharepoint.cn - China (21Vianet)</item>
    /// <item>sharepoint.de - Germany (T-Systems)</item>
    /// </list>
    /// </summary>
    public static IReadOnlyList<string> HostSuffixes { get; } =
    [
        ".sharepoint.com",
        ".sharepoint.us",
        ".sharepoint-mil.us",
        ".sharepoint.cn",
        ".sharepoint.de",
    ];

    /// <summary>
    /// Suffix match with the leading dot, so "example.sharepoint.com" matches but a host ending in
    /// "notsharepoint.com" does not. Case is ignored because hostnames are case-insensitive.
    /// </summary>
    public static bool IsSharePointHost(string host) =>
        HostSuffixes.Any(suffix =>
            host.EndsWith(suffix, System.StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Builds each personal suffix as "-my" plus the org suffix, e.g. "-my.sharepoint.com". The
    /// length check requires a tenant label before it, so the bare suffix alone is rejected.
    /// </summary>
    public static bool IsPersonalHost(string host) =>
        HostSuffixes.Select(suffix => "-my" + suffix) // Convert to personal / OneDrive host suffixes
            .Any(suffix => host.EndsWith(suffix, System.StringComparison.OrdinalIgnoreCase) &&
                           host.Length > suffix.Length);

    /// <summary>
    /// SharePoint/OneDrive sharing URLs have this shape: <c>/:{type}:/{mac-safe-encoded-web-url}</c>,
    /// where <c>{type}</c> is any combination of lowercase ASCII (and sometimes digits, always so far):
    /// 
    /// <list type="bullet">
    /// <item>Full microsoft org-provided sharing links are <c>/:x:/s/{rest}</c> or <c>/:w:/s/{rest}</c>,
    /// <c>:t:</c> for OneNote, and <c>:p:</c> for Powerpoint. Legacy org-provided sharing links are
    /// <c>/:x:/r/{rest}</c> (legacy format XLSX), <c>:w:/r</c> (legacy format DOCX), <c>:t:/r</c> (OneNote),
    /// and <c>:p:/r</c> (for PPTX). Legacy personal sharing links are <c>:x:/p</c>, <c>:t:/p</c> and <c>:w:/p</c>.</item>
    /// <item>Full personal OneDrive links are <c>:x:/g/personal</c> or <c>:w:/g/personal</c></item>
    /// <item>PowerPoint Online encodes full links as <c>:p:/r/personal</c></item>
    /// <item>Wopi file links are <c>:x:/o/</c> or <c>:w:/o/</c></item>
    /// <item>Stream video links are <c>/:v:/s/{rest}</c></item>
    /// <item>Plain org folder share-link encodes as <c>/:f:/s/{rest}</c>, while a sharing navigation link encodes as <c>/:f:/r/{rest}</c>.</item>
    /// </list>
    ///
    /// {mac-safe-encoder-web-url} It uses the same base64 of the URL with `/` → `_`, `+` → `-`, no padding.
    /// </summary>
    /// <param name="absolutePath">The absolute path.</param>
    public static bool IsSharingLink(string absolutePath)
    {
        // Minimum valid: "/:X:/" - 2 trailing chars + 1 leading "/" + ":" + mime char + ":" = 6
        if (absolutePath.Length < 6)
        {
            // Anything shorter cannot hold "/:", a type and ":/", so it is never a sharing link.
            return false;
        }

        // Ordinal match because the path prefix is a fixed ASCII marker.
        if (!absolutePath.StartsWith("/:", System.StringComparison.Ordinal))
        {
            return false;
        }

        // Find the second ":" that closes the type segment.
        // Max type "segment" is "/:v:/" - the type name (v) is X, so the limit is 4 chars (6-2)
        int secondColonIndex = absolutePath.IndexOf(":/", 2, System.StringComparison.Ordinal);

        // The search starts at index 2, so with "/:x:/" the ":/" is found at 3. Requiring index 6
        // or less keeps the type segment to at most four characters, and -1 (not found) is
        // rejected.
        return secondColonIndex > 1 && secondColonIndex <= 6;
    }
}
