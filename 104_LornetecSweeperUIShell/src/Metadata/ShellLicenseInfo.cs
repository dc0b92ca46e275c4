using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lornetec.Sweeper.UI.Shell.Metadata;

/// <summary>
/// License block surfaced on the shell info endpoint: whether the stored license verifies, the
/// product edition it carries, and its expiry.
/// </summary>
[Serializable]
[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public record ShellLicenseInfo
{
    /// <summary>Whether the stored license verifies.</summary>
    public bool IsValid { get; init; }

    /// <summary>Product edition (empty when there's no license).</summary>
    public string Edition { get; init; } = "";

    /// <summary>Expiry of the license.</summary>
    public string ExpiresAt { get; init; } = "";
}
