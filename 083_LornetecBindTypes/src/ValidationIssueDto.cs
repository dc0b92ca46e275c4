/*
 * One validation finding, with a severity, a key, and optional parameters and entry id.
 */
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

public sealed record ValidationIssueDto
{
    [JsonPropertyName("severity")]
    public required ValidationIssueSeverity Severity { get; init; }
    [JsonPropertyName("key")]
    public required string Key { get; init; }
    /// <summary>
    /// Left out of the output when null instead of being written as null. The values are typed as
    /// object, so the serializer writes each one by its runtime type.
    /// </summary>
    [JsonIgnore(Condition=JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("params")]
    public IReadOnlyDictionary<string, object>? Params { get; init; }
    /// <summary>
    /// Also left out when null, for issues that concern no single entry.
    /// </summary>
    [JsonIgnore(Condition=JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("entryId")]
    public string? EntryId { get; init; }
}
