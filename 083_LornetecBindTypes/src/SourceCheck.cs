using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// Recorded outcome of one source observation (manual or scheduled). The optional fields
/// are omitted from the wire entirely when they are null; <see cref="ErrorKey"/> carries
/// failure detail and is otherwise absent.
/// </summary>
public sealed record SourceCheck
{
    /// <summary>
    /// Identifier of the SourceWatch whose observation produced this check.
    /// </summary>
    [JsonPropertyName("sourceId")]
    public required string SourceId { get; init; }

    /// <summary>
    /// Which trigger caused this observation.
    /// </summary>
    [JsonPropertyName("trigger")]
    public required SourceCheckTrigger Trigger { get; init; }

    /// <summary>
    /// Timestamp of when the observation ran.
    /// </summary>
    [JsonPropertyName("checkedAt")]
    public required string CheckedAt { get; init; }

    /// <summary>
    /// References expected at the source but not found there. Omitted when null.
    /// </summary>
    [JsonPropertyName("missingAtSource")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyList<string>? MissingAtSource { get; init; }

    /// <summary>
    /// Structured error key when the observation itself failed. Omitted when null.
    /// </summary>
    [JsonPropertyName("errorKey")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public JobErrorKey? ErrorKey { get; init; }
}
