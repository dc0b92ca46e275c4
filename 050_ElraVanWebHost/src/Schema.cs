#pragma warning disable CS1591

namespace ElraVan.WebHost
{
    using System;

    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    using System.Runtime.Serialization;

    /// <summary>
    /// The name of one of the bundled applications.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum EBundledApplicationName
    {
        /// <summary>
        /// ComparisonViewer bundled application.
        /// </summary>
        [EnumMember(Value = @"ComparisonViewer")]
        ComparisonViewer = 0,

        /// <summary>
        /// FileManager bundled application.
        /// </summary>
        [EnumMember(Value = @"FileManager")]
        FileManager = 1,

        /// <summary>
        /// Settings bundled application.
        /// </summary>
        [EnumMember(Value = @"Settings")]
        Settings = 2,

        /// <summary>
        /// LogViewer bundled application.
        /// </summary>
        [EnumMember(Value = @"LogViewer")]
        LogViewer = 3,

        /// <summary>
        /// Departures bundled application.
        /// </summary>
        [EnumMember(Value = @"Departures")]
        Departures = 4,
    }

    /// <summary>
    /// Visibility of a change list.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum EChangeListVisibility
    {
        /// <summary>
        /// Visible.
        /// </summary>
        [EnumMember(Value = @"visible")]
        Visible = 0,

        /// <summary>
        /// Hidden.
        /// </summary>
        [EnumMember(Value = @"hidden")]
        Hidden = 1,

        /// <summary>
        /// Remembered.
        /// </summary>
        [EnumMember(Value = @"remembered")]
        Remembered = 2,
    }

    /// <summary>
    /// Context in which a comparison result is being used.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum EComparisonContext
    {
        /// <summary>
        /// Side by side.
        /// </summary>
        [EnumMember(Value = @"sideBySide")]
        SideBySide = 0,

        /// <summary>
        /// Inline.
        /// </summary>
        [EnumMember(Value = @"inline")]
        Inline = 1,
    }

    /// <summary>
    /// Type of a comparison result document or documents.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum EComparisonKind
    {
        /// <summary>
        /// Redline.
        /// </summary>
        [EnumMember(Value = @"redline")]
        Redline = 0,

        /// <summary>
        /// PDF.
        /// </summary>
        [EnumMember(Value = @"pdf")]
        Pdf = 1,
    }

    /// <summary>
    /// Comparison type in comparison metadata.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum EComparisonMetaComparisonType
    {
        /// <summary>
        /// Redline.
        /// </summary>
        [EnumMember(Value = @"redline")]
        Redline = 0,

        /// <summary>
        /// Side by side.
        /// </summary>
        [EnumMember(Value = @"side_by_side")]
        SideBySide = 1,
    }

    /// <summary>
    /// Like the other enums here, this serializes through the EnumMember string, not the numeric
    /// value, so renaming a Value changes the wire format.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ECursorMode
    {
        /// <summary>
        /// Select.
        /// </summary>
        [EnumMember(Value = @"select")]
        Select = 0,

        /// <summary>
        /// Grab.
        /// </summary>
        [EnumMember(Value = @"grab")]
        Grab = 1,
    }

    /// <summary>
    /// Key in a comparison document's data links.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum EDataLinkKey
    {
        /// <summary>
        /// Changelist.
        /// </summary>
        [EnumMember(Value = @"changelist")]
        Changelist = 0,

        /// <summary>
        /// Docx.
        /// </summary>
        [EnumMember(Value = @"docx")]
        Docx = 1,

        /// <summary>
        /// Data.
        /// </summary>
        [EnumMember(Value = @"data")]
        Data = 2,
    }

    /// <summary>
    /// Context of a comparison document within a pair of documents.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum EDocumentContext
    {
        /// <summary>
        /// Original.
        /// </summary>
        [EnumMember(Value = @"original")]
        Original = 0,

        /// <summary>
        /// Modified.
        /// </summary>
        [EnumMember(Value = @"modified")]
        Modified = 1,

        /// <summary>
        /// Inline.
        /// </summary>
        [EnumMember(Value = @"inline")]
        Inline = 2,
    }

    /// <summary>
    /// Pair of document contexts.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum EDocumentContextPair
    {
        /// <summary>
        /// Original to modified.
        /// </summary>
        [EnumMember(Value = @"originalToModified")]
        OriginalToModified = 0,

        /// <summary>
        /// Original to inline.
        /// </summary>
        [EnumMember(Value = @"originalToInline")]
        OriginalToInline = 1,

        /// <summary>
        /// Modified to inline.
        /// </summary>
        [EnumMember(Value = @"modifiedToInline")]
        ModifiedToInline = 2,
    }

    /// <summary>
    /// Rule for a filter label.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum EFilterRule
    {
        /// <summary>
        /// Required.
        /// </summary>
        [EnumMember(Value = @"required")]
        Required = 0,

        /// <summary>
        /// Hidden.
        /// </summary>
        [EnumMember(Value = @"hidden")]
        Hidden = 1,
    }

    /// <summary>
    /// Serialized as "left" or "right"; the numeric values do not reach JSON because of the string
    /// converter.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum EHand
    {
        /// <summary>
        /// Left.
        /// </summary>
        [EnumMember(Value = @"left")]
        Left = 0,

        /// <summary>
        /// Right.
        /// </summary>
        [EnumMember(Value = @"right")]
        Right = 1,
    }

    /// <summary>
    /// Emphasis applied to text in a comparison result.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum EInlineMarkupSchemeTextStyleEmphasis
    {
        /// <summary>
        /// None.
        /// </summary>
        [EnumMember(Value = @"none")]
        None = 0,

        /// <summary>
        /// Italic.
        /// </summary>
        [EnumMember(Value = @"italic")]
        Italic = 1,
    }

    /// <summary>
    /// Strikethrough applied to text in a comparison result.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum EInlineMarkupSchemeTextStyleStrikethrough
    {
        /// <summary>
        /// None.
        /// </summary>
        [EnumMember(Value = @"none")]
        None = 0,

        /// <summary>
        /// Single line.
        /// </summary>
        [EnumMember(Value = @"singleLine")]
        SingleLine = 1,

        /// <summary>
        /// Double line.
        /// </summary>
        [EnumMember(Value = @"doubleLine")]
        DoubleLine = 2,
    }

    /// <summary>
    /// Underline applied to text in a comparison result.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum EInlineMarkupSchemeTextStyleUnderline
    {
        /// <summary>
        /// None.
        /// </summary>
        [EnumMember(Value = @"none")]
        None = 0,

        /// <summary>
        /// Thick.
        /// </summary>
        [EnumMember(Value = @"thick")]
        Thick = 1,

        /// <summary>
        /// Single line.
        /// </summary>
        [EnumMember(Value = @"singleLine")]
        SingleLine = 2,

        /// <summary>
        /// Double line.
        /// </summary>
        [EnumMember(Value = @"doubleLine")]
        DoubleLine = 3,
    }

    /// <summary>
    /// Weight applied to text in a comparison result.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum EInlineMarkupSchemeTextStyleWeight
    {
        /// <summary>
        /// Bold.
        /// </summary>
        [EnumMember(Value = @"bold")]
        Bold = 0,

        /// <summary>
        /// None.
        /// </summary>
        [EnumMember(Value = @"none")]
        None = 1,
    }

    /// <summary>
    /// Language codes are limited to these fourteen values; a code not listed fails to deserialize
    /// instead of falling back.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ELanguage
    {
        /// <summary>
        /// English.
        /// </summary>
        [EnumMember(Value = @"en")]
        En = 0,

        /// <summary>
        /// English (Great Britain).
        /// </summary>
        [EnumMember(Value = @"en-GB")]
        EnGB = 1,

        /// <summary>
        /// Welsh.
        /// </summary>
        [EnumMember(Value = @"cy")]
        Cy = 2,

        /// <summary>
        /// Danish.
        /// </summary>
        [EnumMember(Value = @"da")]
        Da = 3,

        /// <summary>
        /// German.
        /// </summary>
        [EnumMember(Value = @"de")]
        De = 4,

        /// <summary>
        /// Spanish.
        /// </summary>
        [EnumMember(Value = @"es")]
        Es = 5,

        /// <summary>
        /// French.
        /// </summary>
        [EnumMember(Value = @"fr")]
        Fr = 6,

        /// <summary>
        /// Italian.
        /// </summary>
        [EnumMember(Value = @"it")]
        It = 7,

        /// <summary>
        /// Japanese.
        /// </summary>
        [EnumMember(Value = @"ja")]
        Ja = 8,

        /// <summary>
        /// Dutch.
        /// </summary>
        [EnumMember(Value = @"nl")]
        Nl = 9,

        /// <summary>
        /// Polish.
        /// </summary>
        [EnumMember(Value = @"pl")]
        Pl = 10,

        /// <summary>
        /// Portuguese.
        /// </summary>
        [EnumMember(Value = @"pt")]
        Pt = 11,

        /// <summary>
        /// Swedish.
        /// </summary>
        [EnumMember(Value = @"sv")]
        Sv = 12,

        /// <summary>
        /// Tagalog.
        /// </summary>
        [EnumMember(Value = @"tl")]
        Tl = 13,
    }

    /// <summary>
    /// Kind of customisation for a legacy visible operations label.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ELegacyVisibleOperationsKindCustomization
    {
        /// <summary>
        /// Styles only.
        /// </summary>
        [EnumMember(Value = @"styles-only")]
        StylesOnly = 0,

        /// <summary>
        /// Content only.
        /// </summary>
        [EnumMember(Value = @"content-only")]
        ContentOnly = 1,

        /// <summary>
        /// Content and styles.
        /// </summary>
        [EnumMember(Value = @"content-and-styles")]
        ContentAndStyles = 2,
    }

    /// <summary>
    /// Values 0 to 13 repeat ELanguage with the same numbers and codes; regional locales follow
    /// from 14. Add new entries at the end so existing numbers keep their meaning in code that
    /// stores them as integers.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ELocale
    {
        /// <summary>
        /// English.
        /// </summary>
        [EnumMember(Value = @"en")]
        En = 0,

        /// <summary>
        /// English (Great Britain).
        /// </summary>
        [EnumMember(Value = @"en-GB")]
        EnGB = 1,

        /// <summary>
        /// Welsh.
        /// </summary>
        [EnumMember(Value = @"cy")]
        Cy = 2,

        /// <summary>
        /// Danish.
        /// </summary>
        [EnumMember(Value = @"da")]
        Da = 3,

        /// <summary>
        /// German.
        /// </summary>
        [EnumMember(Value = @"de")]
        De = 4,

        /// <summary>
        /// Spanish.
        /// </summary>
        [EnumMember(Value = @"es")]
        Es = 5,

        /// <summary>
        /// French.
        /// </summary>
        [EnumMember(Value = @"fr")]
        Fr = 6,

        /// <summary>
        /// Italian.
        /// </summary>
        [EnumMember(Value = @"it")]
        It = 7,

        /// <summary>
        /// Japanese.
        /// </summary>
        [EnumMember(Value = @"ja")]
        Ja = 8,

        /// <summary>
        /// Dutch.
        /// </summary>
        [EnumMember(Value = @"nl")]
        Nl = 9,

        /// <summary>
        /// Polish.
        /// </summary>
        [EnumMember(Value = @"pl")]
        Pl = 10,

        /// <summary>
        /// Portuguese.
        /// </summary>
        [EnumMember(Value = @"pt")]
        Pt = 11,

        /// <summary>
        /// Swedish.
        /// </summary>
        [EnumMember(Value = @"sv")]
        Sv = 12,

        /// <summary>
        /// Tagalog.
        /// </summary>
        [EnumMember(Value = @"tl")]
        Tl = 13,

        /// <summary>
        /// Welsh (Great Britain).
        /// </summary>
        [EnumMember(Value = @"cy-GB")]
        CyGB = 14,

        /// <summary>
        /// Danish (Denmark).
        /// </summary>
        [EnumMember(Value = @"da-DK")]
        DaDK = 15,

        /// <summary>
        /// German (Germany).
        /// </summary>
        [EnumMember(Value = @"de-DE")]
        DeDE = 16,

        /// <summary>
        /// German (Austria).
        /// </summary>
        [EnumMember(Value = @"de-AT")]
        DeAT = 17,

        /// <summary>
        /// German (Switzerland).
        /// </summary>
        [EnumMember(Value = @"de-CH")]
        DeCH = 18,

        /// <summary>
        /// German (Luxembourg).
        /// </summary>
        [EnumMember(Value = @"de-LU")]
        DeLU = 19,

        /// <summary>
        /// French (France).
        /// </summary>
        [EnumMember(Value = @"fr-FR")]
        FrFR = 20,

        /// <summary>
        /// French (Canada).
        /// </summary>
        [EnumMember(Value = @"fr-CA")]
        FrCA = 21,

        /// <summary>
        /// French (Belgium).
        /// </summary>
        [EnumMember(Value = @"fr-BE")]
        FrBE = 22,

        /// <summary>
        /// French (Switzerland).
        /// </summary>
        [EnumMember(Value = @"fr-CH")]
        FrCH = 23,

        /// <summary>
        /// French (Luxembourg).
        /// </summary>
        [EnumMember(Value = @"fr-LU")]
        FrLU = 24,

        /// <summary>
        /// English (United States).
        /// </summary>
        [EnumMember(Value = @"en-US")]
        EnUS = 25,

        /// <summary>
        /// English (Canada).
        /// </summary>
        [EnumMember(Value = @"en-CA")]
        EnCA = 26,

        /// <summary>
        /// English (Australia).
        /// </summary>
        [EnumMember(Value = @"en-AU")]
        EnAU = 27,

        /// <summary>
        /// English (New Zealand).
        /// </summary>
        [EnumMember(Value = @"en-NZ")]
        EnNZ = 28,

        /// <summary>
        /// English (Ireland).
        /// </summary>
        [EnumMember(Value = @"en-IE")]
        EnIE = 29,

        /// <summary>
        /// English (South Africa).
        /// </summary>
        [EnumMember(Value = @"en-ZA")]
        EnZA = 30,

        /// <summary>
        /// Spanish (Spain).
        /// </summary>
        [EnumMember(Value = @"es-ES")]
        EsES = 31,

        /// <summary>
        /// Spanish (Mexico).
        /// </summary>
        [EnumMember(Value = @"es-MX")]
        EsMX = 32,

        /// <summary>
        /// Spanish (Argentina).
        /// </summary>
        [EnumMember(Value = @"es-AR")]
        EsAR = 33,

        /// <summary>
        /// Spanish (Colombia).
        /// </summary>
        [EnumMember(Value = @"es-CO")]
        EsCO = 34,

        /// <summary>
        /// Spanish (Chile).
        /// </summary>
        [EnumMember(Value = @"es-CL")]
        EsCL = 35,

        /// <summary>
        /// Italian (Italy).
        /// </summary>
        [EnumMember(Value = @"it-IT")]
        ItIT = 36,

        /// <summary>
        /// Italian (Switzerland).
        /// </summary>
        [EnumMember(Value = @"it-CH")]
        ItCH = 37,

        /// <summary>
        /// Portuguese (Brazil).
        /// </summary>
        [EnumMember(Value = @"pt-BR")]
        PtBR = 38,

        /// <summary>
        /// Portuguese (Portugal).
        /// </summary>
        [EnumMember(Value = @"pt-PT")]
        PtPT = 39,

        /// <summary>
        /// Dutch (Netherlands).
        /// </summary>
        [EnumMember(Value = @"nl-NL")]
        NlNL = 40,

        /// <summary>
        /// Dutch (Belgium).
        /// </summary>
        [EnumMember(Value = @"nl-BE")]
        NlBE = 41,

        /// <summary>
        /// Swedish (Sweden).
        /// </summary>
        [EnumMember(Value = @"sv-SE")]
        SvSE = 42,

        /// <summary>
        /// Swedish (Finland).
        /// </summary>
        [EnumMember(Value = @"sv-FI")]
        SvFI = 43,

        /// <summary>
        /// Japanese (Japan).
        /// </summary>
        [EnumMember(Value = @"ja-JP")]
        JaJP = 44,

        /// <summary>
        /// Polish (Poland).
        /// </summary>
        [EnumMember(Value = @"pl-PL")]
        PlPL = 45,

        /// <summary>
        /// Tagalog (Philippines).
        /// </summary>
        [EnumMember(Value = @"tl-PH")]
        TlPH = 46,

        /// <summary>
        /// Filipino (Philippines).
        /// </summary>
        [EnumMember(Value = @"fil-PH")]
        FilPH = 47,
    }

    /// <summary>
    /// Level of a log message.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ELogLevel
    {
        /// <summary>
        /// Log.
        /// </summary>
        [EnumMember(Value = @"log")]
        Log = 0,

        /// <summary>
        /// Warning.
        /// </summary>
        [EnumMember(Value = @"warning")]
        Warning = 1,

        /// <summary>
        /// Error.
        /// </summary>
        [EnumMember(Value = @"error")]
        Error = 2,

        /// <summary>
        /// Fatal error.
        /// </summary>
        [EnumMember(Value = @"fatal")]
        LogFatal = 3,
    }

    /// <summary>
    /// Icon to show for a next-step category.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ENextStepCategoryIcon
    {
        /// <summary> Open.</summary>
        [EnumMember(Value = @"open")]
        Open = 0,

        /// <summary> Save.</summary>
        [EnumMember(Value = @"save")]
        Save = 1,

        /// <summary> Copy.</summary>
        [EnumMember(Value = @"copy")]
        Copy = 2,

        /// <summary> Upload.</summary>
        [EnumMember(Value = @"upload")]
        Upload = 3,

        /// <summary> Mail.</summary>
        [EnumMember(Value = @"mail")]
        Mail = 4,

        /// <summary> Sparkles.</summary>
        [EnumMember(Value = @"sparkles")]
        Sparkles = 5,

        /// <summary> Print.</summary>
        [EnumMember(Value = @"print")]
        Print = 6,
    }

    /// <summary>
    /// Mode of an application menu.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum EAppMenuMode
    {
        /// <summary> Standard. </summary>
        [EnumMember(Value = @"standard")]
        Standard = 0,

        /// <summary> Ribbon. </summary>
        [EnumMember(Value = @"ribbon")]
        Ribbon = 1,
    }

    /// <summary>
    /// Kind of plugin in an application menu.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum EAppMenuPluginKind
    {
        /// <summary> Component.</summary>
        [EnumMember(Value = @"component")]
        Component = 0,
    }
}
