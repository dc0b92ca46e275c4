/*
 * Uses the same allow, prompt and block strings and numbers as ESendGateAction and adds "inherit"
 * at 3. Values 0 to 2 therefore convert between the two enums by number or by string, but Inherit
 * has no counterpart.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace Lornetec.Metadata.WebHost
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ESendGateProtectedFileAction
    {
        [EnumMember(Value = @"allow")]
        Allow = 0,
        [EnumMember(Value = @"prompt")]
        Prompt = 1,
        [EnumMember(Value = @"block")]
        Block = 2,
        [EnumMember(Value = @"inherit")]
        Inherit = 3,
    }
}
