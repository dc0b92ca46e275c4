/*
 * Result of an activation as JSON: a success flag and three error strings. A null string is left
 * out when written, while IsSuccess, a plain bool, is always written, false included, and a JSON
 * null for it is skipped on read.
 */
using Newtonsoft.Json;

namespace Lornetec.Metadata.WebHost
{
    public interface IActivationResponse
    {
        [JsonProperty(@"errorMessage", NullValueHandling = NullValueHandling.Ignore)]
        string ErrorMessage { get; set; }
        [JsonProperty(@"errorType", NullValueHandling = NullValueHandling.Ignore)]
        string ErrorType { get; set; }
        [JsonProperty(@"friendlyErrorMessage", NullValueHandling = NullValueHandling.Ignore)]
        string FriendlyErrorMessage { get; set; }
        [JsonProperty(@"isSuccess", NullValueHandling = NullValueHandling.Ignore)]
        bool IsSuccess { get; set; }
    }
}
