using System;
using System.IO;

namespace Lornetec.Utilities.NetStandard.Extensions;

/// <summary>
/// Tells local file paths apart from links and other resource identifiers.
/// </summary>
public static class UriExtension
{
    /// <summary>
    /// True for a fully qualified path on a local drive ("C:\docs\a.docx", "/home/a.docx"); false for
    /// relative paths, network (UNC) paths, URLs including file: URLs, and null or blank text.
    /// </summary>
    public static bool IsLocalAbsolutePath(this string? path)
    {
        if (string.IsNullOrWhiteSpace(path) || !Path.IsPathFullyQualified(path))
        {
            return false;
        }

        return Uri.TryCreate(path, UriKind.Absolute, out Uri? uri) && uri.IsFile && !uri.IsUnc;
    }
}
