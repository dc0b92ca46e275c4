using Newtonsoft.Json;

namespace Lornetec.Dms.Quaritra;

/// <summary>
/// Parses and resolves the configured Renvobex 365 tenants.
/// </summary>
public static class QuaritraTenants
{
    /// <summary>
    /// Parses a configuration value, which is a JSON array of <see cref="QuaritraTenant"/> objects.
    /// Never throws: empty or unparseable input yields an empty array and the error is
    /// sent to <paramref name="onParseError"/> when supplied.
    /// </summary>
    /// <param name="json">Configuration input.</param>
    /// <param name="onParseError">Optional sink for parse failures.</param>
    /// <returns>Successfully parsed tenants. The array may be empty.</returns>
    public static IReadOnlyList<QuaritraTenant> Parse(string? json, Action<string>? onParseError = null)
    {
        // Null, empty and whitespace input count as no tenants and are not reported as a parse
        // error.
        if (string.IsNullOrWhiteSpace(json))
        {
            return Array.Empty<QuaritraTenant>();
        }

        try
        {
            // A JSON literal null deserialises to null, which becomes an empty list instead of a
            // null result.
            return JsonConvert.DeserializeObject<List<QuaritraTenant>>(json) ?? new List<QuaritraTenant>();
        }
        catch (Exception e)
        {
            // Any exception, not only JSON errors, is turned into an empty list so configuration
            // never stops the caller.
            onParseError?.Invoke("Renvobex 365 tenant list is not valid JSON, treating as empty: " + e.Message);
            return Array.Empty<QuaritraTenant>();
        }
    }

    /// <summary>
    /// Serialises tenants for storage in a single configuration string. A convenience.
    /// </summary>
    public static string Serialize(IEnumerable<QuaritraTenant> tenants) => JsonConvert.SerializeObject(tenants);

    /// <summary>
    /// Resolves the default tenant URL.
    ///
    /// Prefers the <c>isDefault</c> entry that validates as a normalizable URL; otherwise falls back to the first
    /// entry that validates, or null when none does. Entries that fail validation are skipped.
    /// </summary>
    public static string? ResolveDefaultUrl(string? tenantsJson)
    {
        string? fallback = null;
        foreach (QuaritraTenant t in Parse(tenantsJson))
        {
            Uri? u = QuaritraTenantUrl.TryNormalize(t.Url);
            // An invalid entry is skipped even if it is marked default, so a later valid entry can
            // still win.
            if (u == null) continue;
            string norm = NormalizedUrl(u);
            // The first valid isDefault entry wins; later ones marked default are ignored.
            if (t.IsDefault) return norm;
            // Only the first valid entry is kept as fallback, so list order decides when no
            // default validates.
            if (fallback == null) fallback = norm;
        }
        return fallback;
    }

    /// <summary>
    /// Whether a valid tenant is configured.
    /// </summary>
    public static bool HasAny(string? tenantsJson) => ResolveDefaultUrl(tenantsJson) != null;

    /// <summary>
    /// Every configured tenant URL that parses, optionally restricted to one exact tenant.
    /// </summary>
    public static IEnumerable<Uri> Configured(string? tenantsJson, string? tenantUrl, Action<string>? onParseError)
        => Parse(tenantsJson, onParseError)
            .Where(t => tenantUrl is null || SameTenant(t.Url, tenantUrl))
            .Select(t => QuaritraTenantUrl.TryNormalize(t.Url))
            .OfType<Uri>();

    /// <summary>
    /// Normalized origin used to compare tenants across presentations such as trailing slashes.
    /// Returns null for empty input and falls back to a trimmed raw string when URL parsing fails.
    /// </summary>
    public static string? OriginKey(string? url)
    {
        if (QuaritraTenantUrl.TryNormalize(url) is { } normalized)
        {
            return NormalizedUrl(normalized).ToLowerInvariant();
        }

        if (!string.IsNullOrWhiteSpace(url))
        {
            // An invalid URL still gets a key, so two equally malformed entries can match each
            // other.
            return url.Trim().TrimEnd('/').ToLowerInvariant();
        }

        return null;
    }

    /// <summary>
    /// Whether two configured tenant URLs name the same backend tenant.
    /// </summary>
    public static bool SameTenant(string? left, string? right)
    {
        string? l = OriginKey(left);
        // Two null keys never match, so empty URLs are never the same tenant.
        return l != null && l == OriginKey(right);
    }

    /// <summary>
    /// Derives a default display name for a tenant from its URL host. Diagnostics only. Falls back to the URL itself.
    /// </summary>
    public static string DeriveName(string? url)
    {
        if (string.IsNullOrWhiteSpace(url)) return string.Empty;
        // Uri construction throws on a relative or malformed string; that case returns the trimmed
        // input.
        try { return new Uri(url.Trim()).Host; }
        catch { return url.Trim(); }
    }

    private static string NormalizedUrl(Uri uri) => uri.AbsoluteUri.TrimEnd('/');
}
