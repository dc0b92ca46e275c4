/*
 * Gives four log levels as lower-case JSON strings; the numbers don't run by severity, with Error
 * at 0 and Warn at 3, so comparing levels by number doesn't rank them.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace Lornetec.Metadata.WebHost
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum EMetadataSchemaCommandsAppLogLevel
    {
        [EnumMember(Value = @"error")]
        Error = 0,
        [EnumMember(Value = @"debug")]
        Debug = 1,
        [EnumMember(Value = @"info")]
        Info = 2,
        [EnumMember(Value = @"warn")]
        Warn = 3,
    }
}
