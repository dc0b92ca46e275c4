/*
 * Three-state result for a SharePoint account, written in JSON as "valid", "invalid" or "unknown";
 * default(ESharePointAccountValidity) is Valid, not Unknown.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace Lornetec.Metadata.WebHost
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ESharePointAccountValidity
    {
        [EnumMember(Value = @"valid")]
        Valid = 0,
        [EnumMember(Value = @"invalid")]
        Invalid = 1,
        [EnumMember(Value = @"unknown")]
        Unknown = 2,
    }
}
