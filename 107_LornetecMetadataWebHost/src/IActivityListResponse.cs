/*
 * Pairs a list of activity records with a session id string; either one is left out when it is
 * null and the response is written as JSON.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Lornetec.Metadata.WebHost
{
    public interface IActivityListResponse
    {
        [JsonProperty(@"records", NullValueHandling = NullValueHandling.Ignore)]
        List<IActivityRecord> Records { get; set; }
        [JsonProperty(@"sessionId", NullValueHandling = NullValueHandling.Ignore)]
        string SessionId { get; set; }
    }
}
