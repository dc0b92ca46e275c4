/*
 * Camel-case JSON record that holds one required flag, UseLocalBundleServer, set at construction.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lornetec.Sweeper.Types.Transport;

[Serializable]
[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public sealed record SettingsDto {
    public required bool UseLocalBundleServer { get; init; }
}
