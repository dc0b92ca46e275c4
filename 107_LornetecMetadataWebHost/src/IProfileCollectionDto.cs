/*
 * Holds a list of IProfileDto entries plus a DefaultProfileId string; this type does not check
 * that id against the entries' Id values.
 */
using Newtonsoft.Json;

using System.Collections.Generic;

namespace Lornetec.Metadata.WebHost
{
    public interface IProfileCollectionDto
    {
        //	"defaultProfileId": string,
	[JsonProperty("defaultProfileId", NullValueHandling = NullValueHandling.Ignore)]
	string ? DefaultProfileId { get; set; }
	//	"profiles": IProfileDto[]
	[JsonProperty("profiles", NullValueHandling = NullValueHandling.Ignore)]
	List<IProfileDto> Profiles { get; set; }
}
}
