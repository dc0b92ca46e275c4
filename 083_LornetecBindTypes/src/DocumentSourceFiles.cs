/*
 * Describes document sources as init-only records in two parallel sets, the source records and
 * their Dto counterparts. In each set, a files kind adds nothing to its DocumentSource base, and a
 * folder kind adds a path, a subfolder switch, file types and an optional name filter. The folder
 * record and its Dto use the same JSON names, so one folder JSON object reads into either of them.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>A source of individually picked files; it keeps only its kind and id.</summary>
public sealed record DocumentSourceFiles : DocumentSource;

/// <summary>A watched folder.</summary>
public sealed record DocumentSourceFolder : DocumentSource
{
    [JsonPropertyName("path")]
    public required string Path { get; init; }

    [JsonPropertyName("includeSubfolders")]
    public required bool IncludeSubfolders { get; init; }

    [JsonPropertyName("fileTypes")]
    public required IReadOnlyList<FileType> FileTypes { get; init; }

    [JsonPropertyName("nameFilter")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? NameFilter { get; init; }
}

public sealed record DocumentSourceFilesDto : DocumentSourceDto;

public sealed record DocumentSourceFolderDto : DocumentSourceDto
{
    [JsonPropertyName("path")]
    public required string Path { get; init; }

    [JsonPropertyName("includeSubfolders")]
    public required bool IncludeSubfolders { get; init; }

    [JsonPropertyName("fileTypes")]
    public required IReadOnlyList<FileType> FileTypes { get; init; }

    [JsonPropertyName("nameFilter")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? NameFilter { get; init; }
}
