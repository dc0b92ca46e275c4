/*
 * Pairs a Path, held as a list of strings, and one EMetadataKind with an ICleaningActionDto.
 */
using Newtonsoft.Json;

using System;
using System.Collections.Generic;

namespace Lornetec.Metadata.WebHost
{
    /// <summary>
    /// Kind is an enum and is always written, while Action is omitted from the JSON when null.
    /// </summary>
    public interface IPolicyOverrideDto
    {
        //	"path": string[],
	[JsonProperty("path", NullValueHandling = NullValueHandling.Ignore)]
	List<string> Path { get; set; }
	//	"kind": EMetadataKind,
	[JsonProperty("kind", NullValueHandling = NullValueHandling.Ignore)]
	EMetadataKind Kind { get; set; }
	//	"action": "ICleaningAction",
	[JsonProperty("action", NullValueHandling = NullValueHandling.Ignore)]
	ICleaningActionDto ? Action { get; set; }
}
}
