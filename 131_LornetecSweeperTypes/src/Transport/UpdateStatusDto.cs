/*
 * Camel-case JSON snapshot of update state, with every property required at initialization.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lornetec.Sweeper.Types.Transport;

[Serializable]
[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public sealed record UpdateStatusDto {
    public required bool IsUpdateInProgress { get; init; }
    public required bool HasStagedUpdate { get; init; }
    public required string CurrentVersion { get; init; }
    public required string CurrentChannel { get; init; }
    /// <summary>
    /// Callers must set it, but null is allowed.
    /// </summary>
    public required string? AvailableVersion { get; init; }
}
