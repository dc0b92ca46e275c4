/*
 * Three page-number positions sent in JSON as the lower-case words "left", "center" and "right"; a
 * value left unset reads as Left.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace Lornetec.Metadata.WebHost
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum EPageNumberPosition
    {
        [EnumMember(Value = @"left")]
        Left = 0,
        [EnumMember(Value = @"center")]
        Center = 1,
        [EnumMember(Value = @"right")]
        Right = 2,
    }
}
