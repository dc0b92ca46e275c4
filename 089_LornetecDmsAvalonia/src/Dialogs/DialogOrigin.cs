/*
 * Reduces URLs to scheme, host and port and compares them.
 */
namespace Lornetec.Dms.Avalonia.Dialogs;

internal static class DialogOrigin
{
    public static Uri Of(Uri url)
        => new(url.GetLeftPart(UriPartial.Authority));

    public static bool SameOrigin(string url, Uri reference)
        => Uri.TryCreate(url, UriKind.Absolute, out Uri candidate) && SameOrigin(candidate, reference);

    public static bool SameOrigin(Uri uri, Uri reference)
        => string.Equals(uri.Scheme, reference.Scheme, StringComparison.OrdinalIgnoreCase)
            && string.Equals(uri.Host, reference.Host, StringComparison.OrdinalIgnoreCase)
            && uri.Port == reference.Port;
}
