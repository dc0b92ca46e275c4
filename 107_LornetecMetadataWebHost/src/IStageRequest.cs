/*
 * Carries a request to stage content at a path; both strings are dropped from the JSON when null.
 */
using Newtonsoft.Json;

namespace Lornetec.Metadata.WebHost
{
    public interface IStageRequest
    {
        [JsonPropertyAttribute("content", NullValueHandling = NullValueHandling.Ignore)]
        string Content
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
