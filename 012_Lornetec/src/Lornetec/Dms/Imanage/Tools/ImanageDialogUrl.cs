/*
 * Trims an absolute URL to scheme, host and path, dropping query and fragment; unparsable input
 * yields a placeholder.
 */
using System;

namespace Lornetec.Dms.Imanage.Tools;

internal static class ImanageDialogUrl
{
    public static string PathOnly(string url)
    {
        return Uri.TryCreate(url, UriKind.Absolute, out Uri? uri)
            ? uri.GetLeftPart(UriPartial.Path)
            : "(unparsed URL)";
    }
}
