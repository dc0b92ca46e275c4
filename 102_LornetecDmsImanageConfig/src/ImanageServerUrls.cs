using Newtonsoft.Json;

namespace Lornetec.Dms.Imanage.Config;

/// <summary>
/// Normalization shared by iManage install settings and DMS sign-in.
/// </summary>
public static class ImanageServerUrls
{
    /// <summary>
    /// Same value as RegistryImanageEndpointStore.DefaultCloudUrl and the selected-endpoint setting
    /// default.
    /// </summary>
    public const string DefaultCloudUrl = "https://cloudimanage.com";

    /// <summary>Returns <paramref name="url"/> with any trailing slash removed,
    /// or <see cref="DefaultCloudUrl"/> when it is null/whitespace.</summary>
    public static string Normalize(string? url)
        => string.IsNullOrWhiteSpace(url) ? DefaultCloudUrl : url.Trim().TrimEnd('/');

    /// <summary>
    /// Validate and canonicalize one iManage endpoint URL. Only https is
    /// accepted; the path is cut before the first <c>work</c> segment, query
    /// and fragment are dropped, and the result is scheme+host(+port)+path
    /// without a trailing slash.
    /// </summary>
    public static bool TryNormalizeEndpoint(string? raw, out string normalized)
    {
        normalized = "";
        if (!Uri.TryCreate(raw?.Trim(), UriKind.Absolute, out var uri) || uri.Scheme != Uri.UriSchemeHttps)
        {
            return false;
        }
        var segments = uri.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries)
            .TakeWhile(segment => !segment.Equals("work", StringComparison.OrdinalIgnoreCase));
        normalized = string.Join("/", segments.Prepend(uri.GetComponents(UriComponents.SchemeAndServer, UriFormat.UriEscaped)));
        return true;
    }

    /// <summary>
    /// Parse a JSON endpoint list, normalize every entry through
    /// <see cref="TryNormalizeEndpoint"/> and dedupe case-insensitively,
    /// preserving the stored order. Used by
    /// <see cref="RegistryImanageEndpointStore"/>'s <c>ParseUserJson</c>.
    /// </summary>
    public static List<ImanageEndpoint> HealedEndpoints(string json)
    {
        List<ImanageEndpoint> raw;
        // Empty input, a JSON null and malformed or non-array JSON all yield an empty list instead
        // of throwing.
        try { raw = JsonConvert.DeserializeObject<List<ImanageEndpoint>>(json ?? "") ?? new(); }
        catch (JsonException) { raw = new(); }

        var list = new List<ImanageEndpoint>();
        // Null array elements are skipped.
        foreach (var rawEntry in raw.Where(e => e != null))
        {
            if (!TryNormalizeEndpoint(rawEntry.Url, out var normalized))
            {
                continue;
            }
            // The first occurrence wins, so its Name and IsDefault are kept and later duplicates
            // are dropped.
            if (!list.Any(h => string.Equals(h.Url, normalized, StringComparison.OrdinalIgnoreCase)))
            {
                list.Add(new ImanageEndpoint
                {
                    Name = string.IsNullOrWhiteSpace(rawEntry.Name) ? new Uri(normalized).Host : rawEntry.Name,
                    Url = normalized,
                    IsDefault = rawEntry.IsDefault,
                });
            }
        }
        return list;
    }
}
