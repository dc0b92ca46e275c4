/*
 * Describes one version of a source as a JSON record: a required version number and SHA-256
 * string, plus optional fields that are left out of the output when null.
 */
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

public sealed record SourceVersion
{
    [JsonPropertyName("version")]
    public required int Version { get; init; }

    [JsonPropertyName("sha256")]
    public required string Sha256 { get; init; }

    /// <summary>
    /// Being nullable, this flag has three states: true, false, or null, which omits the key.
    /// </summary>
    [JsonPropertyName("encrypted")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public bool? Encrypted { get; init; }

    /// <summary>
    /// This nested record carries its own sha256 string and is left out entirely when null.
    /// </summary>
    [JsonPropertyName("unlocked")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public SourceVersionUnlocked? Unlocked { get; init; }

    [JsonPropertyName("permissionsRemoved")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public bool? PermissionsRemoved { get; init; }

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("format")]
    public string? Format { get; init; }

    [JsonPropertyName("pageCount")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public int? PageCount { get; init; }
}
