using Microsoft.Graph.Models;

namespace Lornetec.Dms.SharePoint.FileManager;

public partial class SharePointFileProvider
{
    /// <summary>A "SITE|&lt;siteId&gt;" path segment.</summary>
    private static bool IsSitePart(string segment) => segment.StartsWith("SITE|");

    /// <summary>A "DRIVE|&lt;driveId&gt;" path segment.</summary>
    private static bool IsDrivePart(string segment) => segment.StartsWith("DRIVE|");

    /// <summary>
    /// True when the permission grants write or owner access; a permission without roles grants
    /// neither.
    /// </summary>
    private static bool IsWritableOrOwnerPermission(Permission permission)
        => permission.Roles != null && (permission.Roles.Contains("write") || permission.Roles.Contains("owner"));
}
