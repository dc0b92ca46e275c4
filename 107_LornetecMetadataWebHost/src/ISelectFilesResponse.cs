/*
 * Holds a list of IStagedFileDto entries under the files key, which is omitted from the JSON when
 * null.
 */
using Newtonsoft.Json;

using System.Collections.Generic;

namespace Lornetec.Metadata.WebHost
{
    public interface ISelectFilesResponse
    {
        [JsonProperty("files", NullValueHandling = NullValueHandling.Ignore)]
        List<IStagedFileDto> Files { get; set; }
    }
}
