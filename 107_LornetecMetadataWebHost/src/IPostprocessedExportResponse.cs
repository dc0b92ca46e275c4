/*
 * Reports an export result: a Success flag, optional error text, a list of IExportItemOutcome
 * entries, an optional staged artefact, a cancellation flag and an optional
 * IMipRemovalConfirmationDto.
 */
using Newtonsoft.Json;

using System.Collections.Generic;

namespace Lornetec.Metadata.WebHost
{
    /// <summary>
    /// Success is a plain bool and is always written. Cancelled is bool? and disappears from the
    /// JSON when null, so a missing cancelled key differs from false.
    /// </summary>
    public interface IPostprocessedExportResponse
    {
        //	"success": boolean,
	[JsonProperty("success", NullValueHandling = NullValueHandling.Ignore)]
	bool Success { get; set; }
	//	"error": string,
	[JsonProperty("error", NullValueHandling = NullValueHandling.Ignore)]
	string ? Error { get; set; }
	//	"outcomes": IExportItemOutcome[],
	[JsonProperty("outcomes", NullValueHandling = NullValueHandling.Ignore)]
	List<IExportItemOutcome> Outcomes { get; set; }
	//	"artefact": IStagedFileDto,
	[JsonProperty("artefact", NullValueHandling = NullValueHandling.Ignore)]
	IStagedFileDto ? Artefact { get; set; }
	//	"cancelled": boolean,
	[JsonProperty("cancelled", NullValueHandling = NullValueHandling.Ignore)]
	bool ? Cancelled { get; set; }
	//	"mipConfirmation": IMipRemovalConfirmationDto
	[JsonProperty("mipConfirmation", NullValueHandling = NullValueHandling.Ignore)]
	IMipRemovalConfirmationDto ? MipConfirmation { get; set; }
}
}
