/*
 * Wraps a loaded IProfileCollectionDto with an IsEditable flag, a list of enforced EMetadataKind
 * values and an optional warning.
 */
using Newtonsoft.Json;

using System.Collections.Generic;

namespace Lornetec.Metadata.WebHost
{
    /// <summary>
    /// Each JSON entry in EnforcedKinds has to convert to an EMetadataKind member, and IsEditable
    /// is always written.
    /// </summary>
    public interface IProfileLoadResultDto
    {
        //	"profiles": IProfileCollectionDto,
	[JsonProperty("profiles", NullValueHandling = NullValueHandling.Ignore)]
	IProfileCollectionDto ? Profiles { get; set; }
	//	"isEditable": boolean,
	[JsonProperty("isEditable", NullValueHandling = NullValueHandling.Ignore)]
	bool IsEditable { get; set; }
	//	"enforcedKinds": string[],
	[JsonProperty("enforcedKinds", NullValueHandling = NullValueHandling.Ignore)]
	List<EMetadataKind> EnforcedKinds { get; set; }
	//	"warning": string
	[JsonProperty("warning", NullValueHandling = NullValueHandling.Ignore)]
	string ? Warning { get; set; }
}
}
