/*
 * Two navigation targets carried in JSON as "general-settings" and "home";
 * default(ENavigationTarget) is GeneralSettings, not Home.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace Lornetec.Metadata.WebHost
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ENavigationTarget
    {
        [EnumMember(Value = @"general-settings")]
        GeneralSettings = 0,
        [EnumMember(Value = @"home")]
        Home = 1,
    }
}
