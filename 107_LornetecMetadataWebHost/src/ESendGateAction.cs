/*
 * Three send-gate outcomes serialised as "allow", "prompt" or "block"; an unset value is Allow,
 * the 0 member.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace Lornetec.Metadata.WebHost
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ESendGateAction
    {
        [EnumMember(Value = @"allow")]
        Allow = 0,
        [EnumMember(Value = @"prompt")]
        Prompt = 1,
        [EnumMember(Value = @"block")]
        Block = 2,
    }
}
