namespace Lornetec.Dms.Imanage.Config;

/// <summary>
/// Canonical iManage endpoint URL: scheme + host (+ port) + path only,
/// no trailing slash, https only.
/// </summary>
public sealed record EndpointUrl(string Canonical)
{
    /// <summary>
    /// Built on each access, and throws if the record was constructed directly with a non-absolute
    /// string.
    /// </summary>
    public Uri Uri => new(Canonical, UriKind.Absolute);

    public static bool TryCreate(string? input, out EndpointUrl? result)
    {
        result = null;
        if (!Uri.TryCreate(input?.Trim(), UriKind.Absolute, out var parsed) ||
            parsed.Scheme != Uri.UriSchemeHttps)
        {
            return false;
        }

        // Query and fragment are cleared, but unlike TryNormalizeEndpoint the path is not cut at a
        // work segment.
        var builder = new UriBuilder(parsed) { Query = "", Fragment = "" };
        var path = builder.Uri.GetLeftPart(UriPartial.Path).TrimEnd('/');
        result = new EndpointUrl(path);
        return true;
    }
}
