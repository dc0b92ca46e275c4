/*
 * Binds an EDocumentFamily and an EMetadataKind to an ICleaningActionDto, where IPolicyOverrideDto
 * uses a path instead of a family.
 */
using Newtonsoft.Json;

using System;

namespace Lornetec.Metadata.WebHost
{
    /// <summary>
    /// Family is typed as the EDocumentFamily enum, so the JSON family value has to convert to one
    /// of its members.
    /// </summary>
    public interface IPolicyRuleDto
    {
        //	"family": string,
	[JsonProperty("family", NullValueHandling = NullValueHandling.Ignore)]
	EDocumentFamily Family { get; set; }
	//	"action": ICleaningActionDto,
	[JsonProperty("action", NullValueHandling = NullValueHandling.Ignore)]
	ICleaningActionDto ? Action { get; set; }
	//	"kind": EMetadataKind,
	[JsonProperty("kind", NullValueHandling = NullValueHandling.Ignore)]
	EMetadataKind Kind { get; set; }
}
}
