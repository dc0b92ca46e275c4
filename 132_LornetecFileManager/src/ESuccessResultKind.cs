/*
 * Single-member kind tag that serializes to "success", the counterpart of EFailureResultKind's
 * "failure".
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Lornetec.FileManager
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ESuccessResultKind
    {
        [EnumMember(Value = "success")]
        Success,
    }
}
