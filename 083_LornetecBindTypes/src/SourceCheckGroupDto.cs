using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// Server→UI event describing the outcome of a single source observation. The optional
/// fields are omitted from the wire entirely when they are null.
/// </summary>
public sealed record SourceCheckGroupDto
{
    /// <summary>
    /// Identifier of the group this event belongs to.
    /// </summary>
    [JsonPropertyName("groupId")]
    public required string GroupId { get; init; }

    /// <summary>
    /// Identifier of the SourceWatch whose observation produced these changes.
    /// </summary>
    [JsonPropertyName("sourceId")]
    public required string SourceId { get; init; }

    /// <summary>
    /// Display name of the source. Omitted on the wire when null.
    /// </summary>
    [JsonPropertyName("sourceName")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? SourceName { get; init; }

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
    /// Files that differ from what is currently displayed. May be empty when nothing has
    /// changed.
    /// </summary>
    [JsonPropertyName("changes")]
    public required IReadOnlyList<SourceChangeDto> Changes { get; init; }

    /// <summary>
    /// References expected at the source but not found there. Omitted on the wire when null.
    /// </summary>
    [JsonPropertyName("missingAtSource")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyList<string>? MissingAtSource { get; init; }

    /// <summary>
    /// Structured error key when the check itself failed. Omitted on the wire when null.
    /// </summary>
    [JsonPropertyName("errorKey")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public JobErrorKey? ErrorKey { get; init; }
}
