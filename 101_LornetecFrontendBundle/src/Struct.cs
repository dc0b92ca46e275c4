/*
 * Defines the enumerations passed through the bridge interfaces. Every enum except
 * BundledApplicationName carries Newtonsoft's StringEnumConverter, so Json.NET writes and reads
 * each member as the string in its EnumMember attribute, for example EViewType.SideBySide as
 * "side-by-side". That makes the EnumMember string the wire value: a C# member can be renamed
 * without changing the JSON, but editing the string changes what is written and accepted. Numeric
 * values still follow declaration order and decide default values and casts.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace Lornetec.FrontendBundle
{
    /// <summary>
    /// Has no converter attribute, so unless serializer settings add one, Json.NET writes it as a
    /// number, ComparisonViewer 0 through Settings 4; inserting a member in the middle shifts the
    /// numbers of those after it.
    /// </summary>
    public enum BundledApplicationName
    {
        ComparisonViewer,
        FileManager,
        FilterSettings,
        TagsSettings,
        Settings
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public enum EAppMenuMode
    {
        [EnumMember(Value = "standard")]
        Standard,
        [EnumMember(Value = "ribbon")]
        Ribbon
    }

    /// <summary>
    /// Has the same members and strings as EComparisonViewerMethodsSetDataDataFormat, so both write
    /// Docx as "docx"; they are still distinct types, and moving a value between them needs a cast,
    /// which maps by number and relies on both keeping the same order.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum EBridgeToComparisonViewerSetDataDataFormat
    {
        [EnumMember(Value = "changelist")]
        Changelist,
        [EnumMember(Value = "docx")]
        Docx,
        [EnumMember(Value = "data")]
        Data
    }

    /// <summary>
    /// Remembered is a third state beside the two literal visibilities; Visible is 0 and so the
    /// default value.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum EChangeListVisibility
    {
        [EnumMember(Value = "visible")]
        Visible,
        [EnumMember(Value = "hidden")]
        Hidden,
        [EnumMember(Value = "remembered")]
        Remembered
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public enum EComparisonViewerMethodsSetDataDataFormat
    {
        [EnumMember(Value = "changelist")]
        Changelist,
        [EnumMember(Value = "docx")]
        Docx,
        [EnumMember(Value = "data")]
        Data
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public enum ECursorMode
    {
        [EnumMember(Value = "select")]
        Select,
        [EnumMember(Value = "grab")]
        Grab
    }

    /// <summary>
    /// Inline (2) is the third context beside the two documents; EDocumentContextPair below names
    /// pairs of these contexts.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum EDocumentContext
    {
        [EnumMember(Value = "original")]
        Original,
        [EnumMember(Value = "modified")]
        Modified,
        [EnumMember(Value = "inline")]
        Inline
    }

    /// <summary>
    /// These strings are camelCase, e.g. "originalToModified", not hyphenated like those of
    /// ELegacyVisibleOperationsKindCustomization.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum EDocumentContextPair
    {
        [EnumMember(Value = "originalToModified")]
        OriginalToModified,
        [EnumMember(Value = "originalToInline")]
        OriginalToInline,
        [EnumMember(Value = "modifiedToInline")]
        ModifiedToInline
    }

    /// <summary>
    /// A one-member enum: the converter writes it only as "failure", and a JSON string with no
    /// matching member fails to deserialize into it.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum EFailureResultKind
    {
        [EnumMember(Value = "failure")]
        Failure
    }

    /// <summary>
    /// A one-member tag like EFolderDetailsKind, EVersionDetailsKind and ESearchResultDetailsKind;
    /// its only string is "file".
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum EFileDetailsKind
    {
        [EnumMember(Value = "file")]
        File
    }

    /// <summary>
    /// Lists the same 31 locale strings in the same order as ELocale, so a cast by number maps EnUS
    /// (9) to EnUS (9); that holds only while both lists keep the same order.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum EFileManagerLocale
    {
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
        [EnumMember(Value = "fil-PH")]
        FilPH
    }

    /// <summary>
    /// Select is 0 and so the default mode.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum EFileManagerMode
    {
        [EnumMember(Value = "select")]
        Select,
        [EnumMember(Value = "save")]
        Save,
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public enum EFolderDetailsKind
    {
        [EnumMember(Value = "folder")]
        Folder
    }

    /// <summary>
    /// Disabled is 0 and so the default search mode.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum EFolderDetailsSearchMode
    {
        [EnumMember(Value = "disabled")]
        Disabled,
        [EnumMember(Value = "mandatory")]
        Mandatory
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public enum EFolderDetailsSubKind
    {
        [EnumMember(Value = "collection")]
        Collection,
        [EnumMember(Value = "drive")]
        Drive,
        [EnumMember(Value = "shared")]
        Shared,
        [EnumMember(Value = "bookmarked")]
        Bookmarked,
        [EnumMember(Value = "recent")]
        Recent
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public enum EHand
    {
        [EnumMember(Value = "left")]
        Left,
        [EnumMember(Value = "right")]
        Right
    }

    /// <summary>
    /// None is 0 here, so the default value means no emphasis, unlike
    /// EInlineMarkupSchemeTextStyleWeight.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum EInlineMarkupSchemeTextStyleEmphasis
    {
        [EnumMember(Value = "none")]
        None,
        [EnumMember(Value = "italic")]
        Italic
    }

    /// <summary>
    /// Strikethrough and underline share the strings "none", "singleLine" and "doubleLine" with the
    /// same numbers 0 to 2; underline adds "thick" as 3.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum EInlineMarkupSchemeTextStyleStrikethrough
    {
        [EnumMember(Value = "none")]
        None,
        [EnumMember(Value = "singleLine")]
        SingleLine,
        [EnumMember(Value = "doubleLine")]
        DoubleLine
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public enum EInlineMarkupSchemeTextStyleUnderline
    {
        [EnumMember(Value = "none")]
        None,
        [EnumMember(Value = "singleLine")]
        SingleLine,
        [EnumMember(Value = "doubleLine")]
        DoubleLine,
        [EnumMember(Value = "thick")]
        Thick
    }

    /// <summary>
    /// Bold is declared first, so it is 0 and is the value of
    /// default(EInlineMarkupSchemeTextStyleWeight) or of an unset field of this type; None is 1.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum EInlineMarkupSchemeTextStyleWeight
    {
        [EnumMember(Value = "bold")]
        Bold,
        [EnumMember(Value = "none")]
        None
    }

    /// <summary>
    /// Strings are hyphenated lower case, e.g. ContentAndStyles is "content-and-styles".
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ELegacyVisibleOperationsKindCustomization
    {
        [EnumMember(Value = "styles-only")]
        StylesOnly,
        [EnumMember(Value = "content-only")]
        ContentOnly,
        [EnumMember(Value = "content-and-styles")]
        ContentAndStyles
    }

    /// <summary>
    /// Runs from DeDE (0) to FilPH (30), matching EFileManagerLocale member for member.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ELocale
    {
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
        [EnumMember(Value = "fil-PH")]
        FilPH
    }

    /// <summary>
    /// Log, Warning and Error are written as "log", "warning" and "error"; LogEvent on both
    /// IBridgeFrom interfaces takes this type.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ELogLevel
    {
        [EnumMember(Value = "log")]
        Log,
        [EnumMember(Value = "warning")]
        Warning,
        [EnumMember(Value = "error")]
        Error
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public enum ENextStepCategoryIcon
    {
        [EnumMember(Value = "save")]
        Save,
        [EnumMember(Value = "print")]
        Print,
        [EnumMember(Value = "copy")]
        Copy,
        [EnumMember(Value = "upload")]
        Upload,
        [EnumMember(Value = "open")]
        Open,
        [EnumMember(Value = "mail")]
        Mail
    }

    /// <summary>
    /// EmailBody's string "email-body" is the only one here that is not a plain file extension; Pdf
    /// is 0 and so the default.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ENextStepOutputExtension
    {
        [EnumMember(Value = "pdf")]
        Pdf,
        [EnumMember(Value = "docx")]
        Docx,
        [EnumMember(Value = "csv")]
        Csv,
        [EnumMember(Value = "txt")]
        Txt,
        [EnumMember(Value = "email-body")]
        EmailBody,
        [EnumMember(Value = "xlsx")]
        Xlsx,
        [EnumMember(Value = "pptx")]
        Pptx
    }

    /// <summary>
    /// Output precedes Input, so Output is 0 and the default.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ENextStepOutputGroup
    {
        [EnumMember(Value = "output")]
        Output,
        [EnumMember(Value = "input")]
        Input
    }

    /// <summary>
    /// Like the other one-member enums, only "hide" converts into it.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ENextStepVisibilityConditionKind
    {
        [EnumMember(Value = "hide")]
        Hide
    }

    /// <summary>
    /// None is declared last (2), so default(ERevisionLinePosition) is Left, not None.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ERevisionLinePosition
    {
        [EnumMember(Value = "left")]
        Left,
        [EnumMember(Value = "right")]
        Right,
        [EnumMember(Value = "none")]
        None
    }

    /// <summary>
    /// Its only string, "search-result", is hyphenated while the member name is PascalCase.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ESearchResultDetailsKind
    {
        [EnumMember(Value = "search-result")]
        SearchResult
    }

    /// <summary>
    /// These attributes use the fully qualified System.Runtime.Serialization.EnumMember, the same
    /// attribute the other enums name through the using directive; Viewer (0) is the default tab.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ESettingsTab
    {
        [System.Runtime.Serialization.EnumMember(Value = "viewer")]
        Viewer,
        [System.Runtime.Serialization.EnumMember(Value = "general")]
        General,
        [System.Runtime.Serialization.EnumMember(Value = "side-by-side")]
        SideBySide,
        [System.Runtime.Serialization.EnumMember(Value = "add-ins")]
        AddIns,
        [System.Runtime.Serialization.EnumMember(Value = "licensing")]
        Licensing,
        [System.Runtime.Serialization.EnumMember(Value = "preview")]
        Preview,
        [System.Runtime.Serialization.EnumMember(Value = "quick-compare")]
        QuickCompare
    }

    /// <summary>
    /// None sits between Grey and DarkGrey, so its number is 6 and Red (0) is the default; adding a
    /// colour anywhere but the end shifts the numbers after it.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ESideBySideColorPaletteKey
    {
        [EnumMember(Value = "red")]
        Red,
        [EnumMember(Value = "green")]
        Green,
        [EnumMember(Value = "blue")]
        Blue,
        [EnumMember(Value = "yellow")]
        Yellow,
        [EnumMember(Value = "purple")]
        Purple,
        [EnumMember(Value = "grey")]
        Grey,
        [EnumMember(Value = "none")]
        None,
        [EnumMember(Value = "dark-grey")]
        DarkGrey,
        [EnumMember(Value = "orange")]
        Orange
    }

    /// <summary>
    /// None is last (5), so default(ESidePanel) is OperationList rather than None.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ESidePanel
    {
        [System.Runtime.Serialization.EnumMember(Value = "operation-list")]
        OperationList,
        [System.Runtime.Serialization.EnumMember(Value = "search")]
        Search,
        [System.Runtime.Serialization.EnumMember(Value = "next-steps")]
        NextSteps,
        [System.Runtime.Serialization.EnumMember(Value = "comparison-summary")]
        ComparisonSummary,
        [System.Runtime.Serialization.EnumMember(Value = "comments")]
        Comments,
        [System.Runtime.Serialization.EnumMember(Value = "none")]
        None
    }

    /// <summary>
    /// Only "success" converts into this one-member enum.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ESuccessResultKind
    {
        [EnumMember(Value = "success")]
        Success
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public enum EVersionDetailsKind
    {
        [EnumMember(Value = "version")]
        Version
    }

    /// <summary>
    /// Six members, SingleDocument (0) to SlidesInline (5); the strings are hyphenated, e.g.
    /// WorkbookInline is "workbook-inline".
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum EViewType
    {
        [EnumMember(Value = "single-document")]
        SingleDocument,
        [EnumMember(Value = "side-by-side")]
        SideBySide,
        [EnumMember(Value = "inline")]
        Inline,
        [EnumMember(Value = "three-pane")]
        ThreePane,
        [EnumMember(Value = "workbook-inline")]
        WorkbookInline,
        [EnumMember(Value = "slides-inline")]
        SlidesInline
    }
}
