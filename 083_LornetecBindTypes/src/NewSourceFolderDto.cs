/*
 * Describes a new source taken from a folder: its path, whether subfolders are searched and which
 * file types are taken, with an optional name filter.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

public sealed record NewSourceFolderDto : NewSourceDto
{
	[JsonPropertyName("path")]
	public required string Path { get; init; }

	[JsonPropertyName("includeSubfolders")]
	public required bool IncludeSubfolders { get; init; }

	[JsonPropertyName("fileTypes")]
	public required IReadOnlyList<FileType> FileTypes { get; init; }

	/// <summary>
	/// A null NameFilter leaves the "nameFilter" key out of the JSON entirely.
	/// </summary>
	[JsonPropertyName("nameFilter")]
	[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
	public string? NameFilter { get; init; }
}
