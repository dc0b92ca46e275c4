/*
 * Status values for the shell extension, running from Idle (0) to Unsupported (6), each carrying
 * its lower-case name as its JSON string. Idle is the value an unset field holds.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace Lornetec.Metadata.WebHost
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum EShellExtStatus
    {
        [EnumMember(Value = @"idle")]
        Idle = 0,
        [EnumMember(Value = @"working")]
        Working = 1,
        [EnumMember(Value = @"installed")]
        Installed = 2,
        [EnumMember(Value = @"removed")]
        Removed = 3,
        [EnumMember(Value = @"failed")]
        Failed = 4,
        [EnumMember(Value = @"cancelled")]
        Cancelled = 5,
        [EnumMember(Value = @"unsupported")]
        Unsupported = 6,
    }
}
