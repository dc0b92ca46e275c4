/*
 * Lists fourteen cultures as an enum that Newtonsoft.Json writes and reads as the EnumMember text,
 * so EnGB travels in JSON as "en-GB" rather than as its name or number. ToString still returns the
 * member name.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Lornetec.Culture
{
    /// <summary>
    /// Cultures the application can be localised into.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum SupportedCulture
    {
        /// <summary>
        /// EnUS is declared first, so its value is zero and it is the enum's default.
        /// </summary>
        [EnumMember(Value = "en-US")]
        EnUS,

        [EnumMember(Value = "en-GB")]
        EnGB,

        [EnumMember(Value = "cy-GB")]
        CyGB,

        [EnumMember(Value = "da-DK")]
        DaDK,

        [EnumMember(Value = "de-DE")]
        DeDE,

        [EnumMember(Value = "es-ES")]
        EsES,

        [EnumMember(Value = "fil-PH")]
        FilPH,

        [EnumMember(Value = "fr-FR")]
        FrFR,

        [EnumMember(Value = "it-IT")]
        ItIT,

        [EnumMember(Value = "ja-JP")]
        JaJP,

        [EnumMember(Value = "nl-NL")]
        NlNL,

        [EnumMember(Value = "pl-PL")]
        PlPL,

        [EnumMember(Value = "pt-BR")]
        PtBR,

        [EnumMember(Value = "sv-SE")]
        SvSE
    }
}
