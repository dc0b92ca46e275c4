/*
 * Models where documents come from as a polymorphic JSON record family. The "kind" property
 * selects the files, folder or dmsWorkspace variant, and every variant shares a required id. The
 * workspace variant names a workspace within a DmsSystem and narrows it by folder, subfolder
 * inclusion, file types and an optional name filter.
 */
namespace Lornetec.Bind.Types;

using System.Collections.Generic;
using System.Text.Json.Serialization;

/// <summary>
/// Each kind string maps to exactly one derived record, so a new source variant needs its own
/// JsonDerivedType line here.
/// </summary>
[JsonPolymorphic(TypeDiscriminatorPropertyName = "kind")]
[JsonDerivedType(typeof(DocumentSourceFiles), "files")]
[JsonDerivedType(typeof(DocumentSourceFolder), "folder")]
[JsonDerivedType(typeof(DocumentSourceDmsWorkspace), "dmsWorkspace")]
public abstract record DocumentSource
{
    [JsonPropertyName("id")]
    public required string Id { get; init; }
}

public sealed record DocumentSourceDmsWorkspace : DocumentSource
{
    [JsonPropertyName("system")]
    public required DmsSystem System { get; init; }

    [JsonPropertyName("workspaceId")]
    public required string WorkspaceId { get; init; }

    [JsonPropertyName("name")]
    public required string Name { get; init; }

    /// <summary>
    /// Null optional values are left out of written JSON instead of appearing as null, and the same
    /// applies to folder and nameFilter.
    /// </summary>
    [JsonPropertyName("clientMatter")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? ClientMatter { get; init; }

    [JsonPropertyName("folder")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Folder { get; init; }

    /// <summary>
    /// Being a required bool, it must be set explicitly in initializers, and false is still
    /// written.
    /// </summary>
    [JsonPropertyName("includeSubfolders")]
    public required bool IncludeSubfolders { get; init; }

    [JsonPropertyName("fileTypes")]
    public required IReadOnlyList<FileType> FileTypes { get; init; }

    [JsonPropertyName("nameFilter")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? NameFilter { get; init; }
}
