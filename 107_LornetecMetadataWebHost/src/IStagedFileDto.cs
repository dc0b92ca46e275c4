/*
 * Describes a staged file by its handle and path, plus an IDmsFileOrigin that is written as a
 * nested JSON object under the origin key.
 */
using Newtonsoft.Json;

namespace Lornetec.Metadata.WebHost
{
    public interface IStagedFileDto
    {
        [JsonPropertyAttribute("handle", NullValueHandling = NullValueHandling.Ignore)]
        string Handle
        {
            get;
            set;
        }
        [JsonPropertyAttribute("origin", NullValueHandling = NullValueHandling.Ignore)]
        IDmsFileOrigin Origin
        {
            get;
            set;
        }
        [JsonPropertyAttribute("path", NullValueHandling = NullValueHandling.Ignore)]
        string Path
        {
            get;
            set;
        }
    }
}
