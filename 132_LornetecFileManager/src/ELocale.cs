/*
 * Locales accepted by IFileManagerConfig.Locale, each serialized by Newtonsoft.Json as its
 * EnumMember tag rather than its number. The list opens with the same thirteen bare language codes
 * as ELanguage. It then gives region-qualified tags, grouped by language, in language-REGION form
 * such as "en-GB".
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Lornetec.FileManager
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ELocale
    {
        /// <summary>
        /// Bare language codes take implicit values 0 through 12. Inserting or reordering members
        /// shifts the integer of every later member, although the JSON strings stay the same.
        /// </summary>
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
        /// <summary>
        /// Region-qualified tags start here. Each C# name drops the hyphen, so "cy-GB" becomes
        /// CyGB, and the wire string keeps the region part in uppercase.
        /// </summary>
        [EnumMember(Value = "cy-GB")]
        CyGB,
        [EnumMember(Value = "da-DK")]
        DaDK,
        [EnumMember(Value = "de-DE")]
        DeDE,
        [EnumMember(Value = "de-AT")]
        DeAT,
        [EnumMember(Value = "de-CH")]
        DeCH,
        [EnumMember(Value = "de-LU")]
        DeLU,
        [EnumMember(Value = "fr-FR")]
        FrFR,
        [EnumMember(Value = "fr-CA")]
        FrCA,
        [EnumMember(Value = "fr-BE")]
        FrBE,
        [EnumMember(Value = "fr-CH")]
        FrCH,
        [EnumMember(Value = "fr-LU")]
        FrLU,
        [EnumMember(Value = "en-US")]
        EnUS,
        [EnumMember(Value = "en-GB")]
        EnGB,
        [EnumMember(Value = "en-CA")]
        EnCA,
        [EnumMember(Value = "en-AU")]
        EnAU,
        [EnumMember(Value = "en-NZ")]
        EnNZ,
        [EnumMember(Value = "en-IE")]
        EnIE,
        [EnumMember(Value = "en-ZA")]
        EnZA,
        [EnumMember(Value = "es-ES")]
        EsES,
        [EnumMember(Value = "es-MX")]
        EsMX,
        [EnumMember(Value = "es-AR")]
        EsAR,
        [EnumMember(Value = "es-CO")]
        EsCO,
        [EnumMember(Value = "es-CL")]
        EsCL,
        [EnumMember(Value = "it-IT")]
        ItIT,
        [EnumMember(Value = "it-CH")]
        ItCH,
        [EnumMember(Value = "pt-BR")]
        PtBR,
        [EnumMember(Value = "pt-PT")]
        PtPT,
        [EnumMember(Value = "nl-NL")]
        NlNL,
        [EnumMember(Value = "nl-BE")]
        NlBE,
        [EnumMember(Value = "sv-SE")]
        SvSE,
        [EnumMember(Value = "sv-FI")]
        SvFI,
        [EnumMember(Value = "ja-JP")]
        JaJP,
        [EnumMember(Value = "pl-PL")]
        PlPL,
        [EnumMember(Value = "tl-PH")]
        TlPH,
        /// <summary>
        /// This is the only entry with a three-letter language part and no matching bare code.
        /// "tl-PH" above is a separate member with its own value.
        /// </summary>
        [EnumMember(Value = "fil-PH")]
        FilPH,
    }
}
