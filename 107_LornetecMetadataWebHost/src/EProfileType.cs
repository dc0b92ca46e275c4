/*
 * Marks a profile's type, written in JSON as "builtIn", "admin" or "user"; the first string is
 * camel case, not hyphenated like the others in this namespace.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace Lornetec.Metadata.WebHost
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum EProfileType
    {
        [EnumMember(Value = @"builtIn")]
        BuiltIn = 0,
        [EnumMember(Value = @"admin")]
        Admin = 1,
        [EnumMember(Value = @"user")]
        User = 2,
    }
}
