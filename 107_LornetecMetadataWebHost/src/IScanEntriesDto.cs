/*
 * Groups IScanEntryDto items under a Path held as a list of strings; IScanReportDto holds a list
 * of these groups.
 */
using Newtonsoft.Json;

using System.Collections.Generic;

namespace Lornetec.Metadata.WebHost
{
    public interface IScanEntriesDto
    {
        //	"path": string[],
	[JsonProperty("path", NullValueHandling = NullValueHandling.Ignore)]
	List<string> Path { get; set; }
	//	"entries": IScanEntryDto[]
	[JsonProperty("entries", NullValueHandling = NullValueHandling.Ignore)]
	List<IScanEntryDto> Entries { get; set; }
}
}
