/*
 * Describes a new source given as an explicit list of files, serialized to JSON under the key
 * "files".
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

public sealed record NewSourceFilesDto : NewSourceDto
{
	[JsonPropertyName("files")]
	public required IReadOnlyList<SourceFileDto> Files { get; init; }
}
