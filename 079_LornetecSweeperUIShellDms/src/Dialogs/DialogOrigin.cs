namespace Lornetec.Sweeper.UI.Shell.Dms.Dialogs;

/// <summary>Pins each dialog to its trusted first-party origin.</summary>
internal static class DialogOrigin
{
    /// <summary>The scheme-and-authority part of a URL, for example <c>https://dms.example:8765</c>.</summary>
    public static Uri Of(Uri url) => new(url.GetLeftPart(UriPartial.Authority));

    /// <summary>True when <paramref name="url"/> is exactly the origin the dialog trusts.</summary>
    public static bool SameOrigin(string? url, Uri reference) =>
        Uri.TryCreate(url, UriKind.Absolute, out var candidate) && SameOrigin(candidate, reference);

    public static bool SameOrigin(Uri uri, Uri reference) =>
        string.Equals(uri.Scheme, reference.Scheme, StringComparison.OrdinalIgnoreCase)
        && string.Equals(uri.Host, reference.Host, StringComparison.OrdinalIgnoreCase)
        && uri.Port == reference.Port;
}
