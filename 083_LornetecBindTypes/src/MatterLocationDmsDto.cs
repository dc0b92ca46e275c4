/*
 * Describes a matter location inside a document management system, serialized as the "dms" case of
 * the union that MatterLocationDto discriminates on "kind"; each optional string is left out of
 * the JSON when null.
 */
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// A location in a document management system.
/// </summary>
public sealed record MatterLocationDmsDto
    : MatterLocationDto
{
    /// <summary>
    /// Marked required, so System.Text.Json rejects a "dms" location that has no "system" property.
    /// </summary>
    [JsonPropertyName("system")]
    public required DmsSystem System { get; init; }

    [JsonPropertyName("workspaceId"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? WorkspaceId { get; init; }

    [JsonPropertyName("workspaceName"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? WorkspaceName { get; init; }

    [JsonPropertyName("documentId"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? DocumentId { get; init; }

    [JsonPropertyName("name"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Name { get; init; }
}
