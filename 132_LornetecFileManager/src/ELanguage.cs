/*
 * Two-letter language codes written and read as strings through their EnumMember values. The
 * thirteen members match the bare codes at the start of ELocale, which adds region-specific
 * variants. Neither enum references the other, so keeping the two lists aligned is a manual task.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Lornetec.FileManager
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ELanguage
    {
        [EnumMember(Value = "en")]
        En,
        [EnumMember(Value = "cy")]
        Cy,
        [EnumMember(Value = "da")]
        Da,
        [EnumMember(Value = "de")]
        De,
        [EnumMember(Value = "es")]
        Es,
        [EnumMember(Value = "fr")]
        Fr,
        [EnumMember(Value = "it")]
        It,
        [EnumMember(Value = "ja")]
        Ja,
        [EnumMember(Value = "nl")]
        Nl,
        [EnumMember(Value = "pl")]
        Pl,
        [EnumMember(Value = "pt")]
        Pt,
        [EnumMember(Value = "sv")]
        Sv,
        [EnumMember(Value = "tl")]
        Tl,
    }
}
