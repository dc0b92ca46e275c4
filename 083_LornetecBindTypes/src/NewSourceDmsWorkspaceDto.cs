using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// DMS workspace dynamic source (eDocs or prosecutor)
/// </summary>
public sealed record NewSourceDmsWorkspaceDto : NewSourceDto
{
    /// <summary>
    /// The DMS system to connect to.
    /// </summary>
    [JsonPropertyName("system")]
    public required DmsSystem System { get; init; }

    /// <summary>
    /// The hexadecimal workspace ID from eDocs.
    /// </summary>
    [JsonPropertyName("workspaceId")]
    public required string WorkspaceId { get; init; }

    /// <summary>
    /// A user-provided name for this source.
    /// </summary>
    [JsonPropertyName("name")]
    public required string Name { get; init; }

    /// <summary>
    /// When set, uses this client matter id, otherwise uses the
    /// one from the matching Lornetec workspace configuration.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("clientMatter")]
    public string? ClientMatter { get; init; }

    /// <summary>
    /// When set, syncs only the specified folder name.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("folder")]
    public string? Folder { get; init; }

    /// <summary>
    /// When set, also syncs individual bundle folders and
    /// syncs all files inside those.
    /// </summary>
    [JsonPropertyName("includeSubfolders")]
    public required bool IncludeSubfolders { get; init; }

    /// <summary>
    /// The allowed file types to sync.
    /// This controls which files can be used in the finished bundle.
    /// </summary>
    [JsonPropertyName("fileTypes")]
    public required IReadOnlyList<FileType> FileTypes { get; init; }

    /// <summary>
    /// An optional string filter applied to all filenames.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("nameFilter")]
    public string? NameFilter { get; init; }
}
