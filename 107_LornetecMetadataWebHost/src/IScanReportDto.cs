/*
 * Collects a scan report as a list of IScanEntriesDto groups and a list of IIssueDto issues.
 */
using Newtonsoft.Json;

using System.Collections.Generic;

namespace Lornetec.Metadata.WebHost
{
    public interface IScanReportDto
    {
        /// <summary>
        /// Each list key is omitted from the JSON when its list is null.
        /// </summary>
        [JsonProperty("entries", NullValueHandling = NullValueHandling.Ignore)]
        List<IScanEntriesDto> Entries { get; set; }
        [JsonProperty("issues", NullValueHandling = NullValueHandling.Ignore)]
        List<IIssueDto> Issues { get; set; }
    }
}
