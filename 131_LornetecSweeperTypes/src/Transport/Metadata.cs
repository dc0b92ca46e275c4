using System;
using Lornetec.Metadata.WebHost;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lornetec.Sweeper.Types.Transport;

/// <summary>
/// Atomic subfield of a metadata record. JSON is camelCase.
/// </summary>
[Serializable]
[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public sealed record SubfieldDto(SubfieldKind Kind)
{
    /// <summary>
    /// The atomic value; omitted from JSON when null.
    /// </summary>
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public string? Value { get; init; }
};

/// <summary>
/// One metadata record as returned to HTTP consumers. JSON is camelCase.
/// </summary>
[Serializable]
[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public sealed record MetadataDto
{
    /// <summary>
    /// Record category.
    /// </summary>
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public EMetadataKind? Kind { get; init; }

    /// <summary>
    /// The metadata key.
    /// </summary>
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public string? Key { get; init; }

    /// <summary>
    /// The scalar value, if applicable.
    /// </summary>
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public string? Value { get; init; }

    /// <summary>
    /// Author name.
    /// </summary>
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public string? Author { get; init; }

    /// <summary>
    /// Date string.
    /// </summary>
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public string? Date { get; init; }
}
