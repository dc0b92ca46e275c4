/*
 * Single-value kind tag for IFailureResult, which Newtonsoft.Json writes and reads as the string
 * "failure" rather than a number.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Lornetec.FileManager
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum EFailureResultKind
    {
        [EnumMember(Value = "failure")]
        Failure,
    }
}
