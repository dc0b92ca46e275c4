/*
 * Holds the DTO form of a DMS workspace source, with the same JSON names as
 * DocumentSourceDmsWorkspace. Because it derives from DocumentSourceDto, it also carries the base
 * document count and DmsSystem list.
 */
namespace Lornetec.Bind.Types;

using System.Collections.Generic;
using System.Text.Json.Serialization;

public sealed record DocumentSourceDmsWorkspaceDto : DocumentSourceDto
{
    [JsonPropertyName("system")]
    public required DmsSystem System { get; init; }

    [JsonPropertyName("workspaceId")]
    public required string WorkspaceId { get; init; }

    [JsonPropertyName("name")]
    public required string Name { get; init; }

    [JsonPropertyName("clientMatter")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? ClientMatter { get; init; }

    [JsonPropertyName("folder")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Folder { get; init; }

    [JsonPropertyName("includeSubfolders")]
    public required bool IncludeSubfolders { get; init; }

    [JsonPropertyName("fileTypes")]
    public required IReadOnlyList<FileType> FileTypes { get; init; }

    /// <summary>
    /// Like clientMatter and folder, this is dropped from output when null, so readers must treat a
    /// missing key as null.
    /// </summary>
    [JsonPropertyName("nameFilter")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? NameFilter { get; init; }
}
