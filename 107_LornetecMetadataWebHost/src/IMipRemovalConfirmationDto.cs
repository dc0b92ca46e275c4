/*
 * Holds a list of file strings under the JSON key files.
 */
using Newtonsoft.Json;

using System.Collections.Generic;

namespace Lornetec.Metadata.WebHost
{
    public interface IMipRemovalConfirmationDto
    {
        /// <summary>
        /// When Files is null, the files key is left out of the output entirely.
        /// </summary>
        [JsonProperty("files", NullValueHandling = NullValueHandling.Ignore)]
        List<string> Files { get; set; }
    }
}
