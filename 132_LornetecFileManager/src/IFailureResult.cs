/*
 * JSON shape of a failed operation: a numeric code, a user-facing message, and a Kind whose only
 * defined value is "failure".
 */
using Newtonsoft.Json;

namespace Lornetec.FileManager
{
    /// <summary>
    /// Code and Kind are value types, so null-ignoring never omits them from the output.
    /// </summary>
    public interface IFailureResult
    {
        /// <summary>provider-specific failure code</summary>
        [JsonProperty("code", NullValueHandling = NullValueHandling.Ignore)]
        double Code { get; set; }

        /// <summary>kind</summary>
        [JsonProperty("kind", NullValueHandling = NullValueHandling.Ignore)]
        EFailureResultKind Kind { get; set; }

        /// <summary>message presentable to the user</summary>
        [JsonProperty("message", NullValueHandling = NullValueHandling.Ignore)]
        string Message { get; set; }
    }
}
