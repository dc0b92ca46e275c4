using Newtonsoft.Json.Linq;

namespace Lornetec.Dms.Quaritra.Rest;

/// <summary>
/// The tenant's Renvobex 365 SDK configuration.
/// </summary>
/// <param name="TenantId">Tenant to authenticate against.</param>
/// <param name="AppClientId">Client application identifier.</param>
/// <param name="ApiClientId">API application identifier.</param>
/// <param name="AccessAsUserScope">Delegated scope on the API application.</param>
public sealed record QuaritraConfiguration(
    string TenantId,
    string AppClientId,
    string ApiClientId,
    string AccessAsUserScope
)
{
    /// <summary>
    /// Parses the configuration document.
    /// </summary>
    public static QuaritraConfiguration Parse(string json)
    {
        JObject root;
        try
        {
            // Input that is valid JSON but not an object, such as an array, also throws here and
            // is reported the same way.
            root = JObject.Parse(json);
        }
        catch (Newtonsoft.Json.JsonException e)
        {
            throw new QuaritraRestException("Renvobex 365 configuration is not a JSON object.", e);
        }

        // A missing "entraId" object does not throw here; the Required calls then report the
        // specific missing path.
        JToken? entra = root["entraId"];

        return new QuaritraConfiguration(
            Required(root, "tenantId", "tenantId"),
            Required(entra?["app"], "clientId", "entraId.app.clientId"),
            Required(entra?["api"], "clientId", "entraId.api.clientId"),
            Required(entra?["api"], "accessAsUserScope", "entraId.api.accessAsUserScope"));
    }

    private static string Required(JToken? parent, string name, string path)
    {
        // A value that is absent, null or whitespace is treated as missing; the dotted path names
        // the exact field in the error.
        string? value = parent?[name]?.Value<string>();
        return string.IsNullOrWhiteSpace(value)
            ? throw new QuaritraRestException("Renvobex 365 configuration is missing '" + path + "'.")
            : value;
    }
}
