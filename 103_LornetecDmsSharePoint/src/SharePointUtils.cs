using System;
using System.Text;

namespace Lornetec.Dms.SharePoint;

// Cross-cutting helpers.

public static class SharePointUtils
{
    // UrlToSharingToken: RFC 4648 base64url encoding of a UTF-8 URL; prefixed with "u!".

    public static string UrlToSharingToken(string shareUrl)
    {
        // Base64 is made URL-safe per RFC 4648 section 5: padding is dropped, '/' becomes '_' and
        // '+' becomes '-'. For example, a 10-byte URL encodes to 16 base64 characters ending in
        // "==", so the token is "u!" plus 14 characters. An empty URL gives just "u!".
        string base64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(shareUrl));
        return "u!" + base64.TrimEnd('=').Replace('/', '_').Replace('+', '-');
    }
}
