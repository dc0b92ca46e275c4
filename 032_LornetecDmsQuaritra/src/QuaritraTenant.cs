using Newtonsoft.Json;

namespace Lornetec.Dms.Quaritra;

/// <summary>
/// A backend SharePoint tenant with an Renvobex 365 mirror.
/// </summary>
public sealed class QuaritraTenant
{
    /// <summary>
    /// SharePoint base URL, e.g. <c>https://contoso.sharepoint.com</c> or <c>https://contoso-admin.sharepoint.com</c>.
    /// Must use HTTPS and refers to a SharePoint <b>tenant</b> base URL; it must not carry a query,
    /// fragment, path, or credentials.
    /// </summary>
    [JsonProperty("url")]
    public string Url { get; set; }

    /// <summary>
    /// Human-readable label for settings UIs and diagnostics. Optional.
    /// </summary>
    [JsonProperty("name")]
    public string? Name { get; set; }

    /// <summary>
    /// Whether this tenant is the default.
    /// </summary>
    [JsonProperty("isDefault")]
    public bool IsDefault { get; set; }

    /// <summary>
    /// Creates a new instance.
    /// </summary>
    public QuaritraTenant()
    {
        // Defaults keep Url non-null for JSON that omits "url"; such an entry fails normalization
        // and is skipped.
        Url = string.Empty;
        Name = string.Empty;
    }
}
