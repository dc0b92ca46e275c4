/*
 * Describes one profile: its id, name and EProfileType, created and updated strings, a list of
 * IPolicyRuleDto rules and optional error text.
 */
using Newtonsoft.Json;

using System;
using System.Collections.Generic;

namespace Lornetec.Metadata.WebHost
{
    /// <summary>
    /// Created and Updated hold timestamps as text rather than parsed dates. They and the other
    /// strings drop out of the JSON when null, while Type is an enum and is always written.
    /// </summary>
    public interface IProfileDto
    {
        //	"id": string,
	[JsonProperty("id", NullValueHandling = NullValueHandling.Ignore)]
	string ? Id { get; set; }
	//	"name": string,
	[JsonProperty("name", NullValueHandling = NullValueHandling.Ignore)]
	string ? Name { get; set; }
	//	"type": EProfileType,
	[JsonProperty("type", NullValueHandling = NullValueHandling.Ignore)]
	EProfileType Type { get; set; }
	//	"created": string,
	[JsonProperty("created", NullValueHandling = NullValueHandling.Ignore)]
	string ? Created { get; set; }
	//	"updated": string,
	[JsonProperty("updated", NullValueHandling = NullValueHandling.Ignore)]
	string ? Updated { get; set; }
	//	"rules": IPolicyRuleDto[],
	[JsonProperty("rules", NullValueHandling = NullValueHandling.Ignore)]
	List<IPolicyRuleDto> Rules { get; set; }
	//	"error": string
	[JsonProperty("error", NullValueHandling = NullValueHandling.Ignore)]
	string ? Error { get; set; }
}
}
