/*
 * Log severities sent as lowercase strings such as "warning" through the string enum converter.
 * Their implicit values 0 to 3 follow declaration order, from Log to Error.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Lornetec.FileManager
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ELogLevel
    {
        [EnumMember(Value = "log")]
        Log,
        [EnumMember(Value = "info")]
        Info,
        [EnumMember(Value = "warning")]
        Warning,
        [EnumMember(Value = "error")]
        Error,
    }
}
