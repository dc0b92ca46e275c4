/*
 * Request body that names artifacts by their handle strings and carries an optional reason; a null
 * list or a null reason is left out of the written JSON.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Lornetec.Metadata.WebHost
{
    public interface IAbandonArtifactRequest
    {
        [JsonProperty(@"handles", NullValueHandling = NullValueHandling.Ignore)]
        List<string> Handles { get; set; }
        [JsonProperty(@"reason", NullValueHandling = NullValueHandling.Ignore)]
        EArtifactAbandonReason? Reason { get; set; }
    }
}
