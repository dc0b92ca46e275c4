/*
 * Returns the handle given to staged content; the key is omitted when null.
 */
using Newtonsoft.Json;

namespace Lornetec.Metadata.WebHost
{
    public interface IStageResponse
    {
        [JsonPropertyAttribute("handle", NullValueHandling = NullValueHandling.Ignore)]
        string Handle
        {
            get;
            set;
        }
    }
}
