/*
 * Declares the JSON contracts for configuration and results passed to and from a document
 * comparison viewer. It also declares two behaviour-only interfaces: IComparisonViewerApi, whose
 * Mount method takes the viewer configuration, and IBundledAppManager. The data interfaces give
 * each property an exact JSON key through JsonProperty. Each enum is written and read as the
 * string in its EnumMember attribute, by way of Newtonsoft's StringEnumConverter.
 * NullValueHandling.Ignore drops a property whose value is null when writing. It only ever acts on
 * reference types and nullable value types, so plain bool, double and enum members are always
 * written.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ElraVan.WebHost
{
    /// <summary>
    /// The keys mix casing: "Component" starts with a capital while the others are camelCase, and
    /// each key is matched exactly as written. Component is typed object, so it is written from its
    /// runtime type, and Newtonsoft reads it back as a JToken such as a JObject rather than a
    /// specific class.
    /// </summary>
    public interface IAppMenuPlugin
    {
        [JsonProperty("Component", NullValueHandling = NullValueHandling.Ignore)]
        object Component { get; set; }

        [JsonProperty("groupId", NullValueHandling = NullValueHandling.Ignore)]
        string GroupId { get; set; }

        [JsonProperty("id", NullValueHandling = NullValueHandling.Ignore)]
        string Id { get; set; }

        [JsonProperty("kind", NullValueHandling = NullValueHandling.Ignore)]
        EAppMenuPluginKind Kind { get; set; }

        /// <summary>
        /// Rank is nullable, so a plugin with no rank omits the key entirely rather than sending 0.
        /// </summary>
        [JsonProperty("rank", NullValueHandling = NullValueHandling.Ignore)]
        double? Rank { get; set; }
    }

    /// <summary>
    /// ValidUntil is a non-nullable double, so Ignore never removes it. A concrete class that never
    /// sets it writes 0, and a payload without the key leaves it at 0.
    /// </summary>
    public interface IAuth
    {
        [JsonProperty("signature", NullValueHandling = NullValueHandling.Ignore)]
        string Signature { get; set; }

        [JsonProperty("valid_until", NullValueHandling = NullValueHandling.Ignore)]
        double ValidUntil { get; set; }
    }

    /// <summary>
    /// Has no serialization attributes and carries no data, only the two operations. Stage takes
    /// one bundled application name per call.
    /// </summary>
    public interface IBundledAppManager
    {
        void Clear();

        void Stage(EBundledApplicationName appName);
    }

    /// <summary>
    /// Uses snake_case keys throughout. Failed and Ready are plain bools, so they are always
    /// written, and a payload that lacks them reads as false. SideBySideViewAvailable is nullable,
    /// so for that flag a missing key stays distinguishable from false. ExpiryTime is kept as a
    /// string and is not parsed into a date here.
    /// </summary>
    public interface IComparisonMeta
    {
        [JsonProperty("account_id", NullValueHandling = NullValueHandling.Ignore)]
        string AccountId { get; set; }

        [JsonProperty("comparison_type", NullValueHandling = NullValueHandling.Ignore)]
        EComparisonMetaComparisonType ComparisonType { get; set; }

        [JsonProperty("developer_error_message", NullValueHandling = NullValueHandling.Ignore)]
        string DeveloperErrorMessage { get; set; }

        [JsonProperty("display_error_message", NullValueHandling = NullValueHandling.Ignore)]
        string DisplayErrorMessage { get; set; }

        [JsonProperty("expiry_time", NullValueHandling = NullValueHandling.Ignore)]
        string ExpiryTime { get; set; }

        [JsonProperty("failed", NullValueHandling = NullValueHandling.Ignore)]
        bool Failed { get; set; }

        [JsonProperty("identifier", NullValueHandling = NullValueHandling.Ignore)]
        string Identifier { get; set; }

        [JsonProperty("left_display_name", NullValueHandling = NullValueHandling.Ignore)]
        string LeftDisplayName { get; set; }

        /// <summary>
        /// LocalResults and S3Links share the ILinks type. Newtonsoft cannot create an interface
        /// instance on its own, so reading either one needs a concrete type or a converter.
        /// </summary>
        [JsonProperty("local_results", NullValueHandling = NullValueHandling.Ignore)]
        ILinks LocalResults { get; set; }

        [JsonProperty("ready", NullValueHandling = NullValueHandling.Ignore)]
        bool Ready { get; set; }

        [JsonProperty("right_display_name", NullValueHandling = NullValueHandling.Ignore)]
        string RightDisplayName { get; set; }

        [JsonProperty("s3_links", NullValueHandling = NullValueHandling.Ignore)]
        ILinks S3Links { get; set; }

        [JsonProperty("side_by_side_view_available", NullValueHandling = NullValueHandling.Ignore)]
        bool? SideBySideViewAvailable { get; set; }
    }

    /// <summary>
    /// Every flag here is nullable, so a missing key stays null instead of becoming false. Most
    /// keys are snake_case, but isDesktop and sentryDisabled are camelCase, and each must match the
    /// incoming payload exactly. The nested Auth, Customizations, Error, Meta and Telemetry members
    /// are interface-typed, so reading them needs concrete types.
    /// </summary>
    public interface IComparisonOptionsFromServer
    {
        [JsonProperty("auth", NullValueHandling = NullValueHandling.Ignore)]
        IAuth Auth { get; set; }

        [JsonProperty("customizations", NullValueHandling = NullValueHandling.Ignore)]
        ICustomizations Customizations { get; set; }

        [JsonProperty("error", NullValueHandling = NullValueHandling.Ignore)]
        IErrorType Error { get; set; }

        [JsonProperty("exists", NullValueHandling = NullValueHandling.Ignore)]
        bool? Exists { get; set; }

        [JsonProperty("export_url", NullValueHandling = NullValueHandling.Ignore)]
        string ExportUrl { get; set; }

        [JsonProperty("isDesktop", NullValueHandling = NullValueHandling.Ignore)]
        bool? IsDesktop { get; set; }

        [JsonProperty("meta", NullValueHandling = NullValueHandling.Ignore)]
        IComparisonMeta Meta { get; set; }

        [JsonProperty("metadata_url", NullValueHandling = NullValueHandling.Ignore)]
        string MetadataUrl { get; set; }

        /// <summary>
        /// The same two PDF.js URLs also appear on IComparisonViewerConfig, but under the camelCase
        /// keys pdfJsCmapsUrl and pdfJsStandardFontsUrl. A payload shaped for one type therefore
        /// does not fill these members on the other.
        /// </summary>
        [JsonProperty("pdf_js_cmaps_url", NullValueHandling = NullValueHandling.Ignore)]
        string PdfJsCmapsUrl { get; set; }

        [JsonProperty("pdf_js_standard_fonts_url", NullValueHandling = NullValueHandling.Ignore)]
        string PdfJsStandardFontsUrl { get; set; }

        [JsonProperty("sentryDisabled", NullValueHandling = NullValueHandling.Ignore)]
        bool? SentryDisabled { get; set; }

        [JsonProperty("telemetry", NullValueHandling = NullValueHandling.Ignore)]
        ITelemetryConfig Telemetry { get; set; }

        [JsonProperty("wait", NullValueHandling = NullValueHandling.Ignore)]
        bool? Wait { get; set; }
    }

    /// <summary>
    /// Mount receives the whole IComparisonViewerConfig, while the Set methods each change a single
    /// setting. SetViewType and SetNextSteps take the same types as the DefaultView and NextSteps
    /// members of that config. Page indexes in SetChangedPageIndexes arrive as doubles rather than
    /// integers.
    /// </summary>
    public interface IComparisonViewerApi
    {
        void Mount(IComparisonViewerConfig config);

        void SelectChanges(List<string> operationIds);

        void SetChangedPageIndexes(EDocumentContext documentContext, List<double> changedPageIndexes);

        void SetData(EDataLinkKey dataFormat, string link);

        void SetDebugTools(bool enabled);

        void SetDocument(EDocumentContext documentContext, string link, bool isPlaceholder, bool reloadMountedPages);

        void SetHelpOpen(bool value);

        void SetNextSteps(List<INextStepCategory> value);

        void SetOperationListOpen(bool value);

        void SetScrollMap(EDocumentContextPair documentContextPair, string link);

        void SetSyncScroll(bool value);

        void SetViewType(EViewType value);

        void SubmitRequest(string requestId, string value);

        void ToggleDebugTools();

        void Unmount();
    }

    /// <summary>
    /// Non-nullable bools such as EnableDownload are always written, so the receiver gets an
    /// explicit false. Nullable members such as RememberViewerFilters are left out when null. A
    /// config built without setting a plain bool therefore sends false, not an absent key.
    /// </summary>
    public interface IComparisonViewerConfig
    {
        [JsonProperty("appMenuMode", NullValueHandling = NullValueHandling.Ignore)]
        EAppMenuMode AppMenuMode { get; set; }

        /// <summary>
        /// ComparisonKind, DefaultLocale, DefaultOpenedSidePanel and RevisionLinePosition are
        /// nullable enums, so leaving them unset omits the key. The non-nullable enum members are
        /// always written.
        /// </summary>
        [JsonProperty("comparisonKind", NullValueHandling = NullValueHandling.Ignore)]
        EComparisonKind? ComparisonKind { get; set; }

        [JsonProperty("deduplicateHeaderFooterChanges", NullValueHandling = NullValueHandling.Ignore)]
        bool DeduplicateHeaderFooterChanges { get; set; }

        [JsonProperty("defaultAppMenuCompact", NullValueHandling = NullValueHandling.Ignore)]
        bool DefaultAppMenuCompact { get; set; }

        [JsonProperty("defaultComparisonSummaryTopPanelExpanded", NullValueHandling = NullValueHandling.Ignore)]
        bool? DefaultComparisonSummaryTopPanelExpanded { get; set; }

        [JsonProperty("defaultFontSizeChangeThreshold", NullValueHandling = NullValueHandling.Ignore)]
        double? DefaultFontSizeChangeThreshold { get; set; }

        [JsonProperty("defaultIsPlaceholder", NullValueHandling = NullValueHandling.Ignore)]
        bool DefaultIsPlaceholder { get; set; }

        [JsonProperty("defaultLegacyVisibleChanges", NullValueHandling = NullValueHandling.Ignore)]
        ELegacyVisibleOperationsKindCustomization DefaultLegacyVisibleChanges { get; set; }

        [JsonProperty("defaultLocale", NullValueHandling = NullValueHandling.Ignore)]
        ELocale? DefaultLocale { get; set; }

        [JsonProperty("defaultOpenedSidePanel", NullValueHandling = NullValueHandling.Ignore)]
        ESidePanel? DefaultOpenedSidePanel { get; set; }

        [JsonProperty("defaultSidePanelVisibility", NullValueHandling = NullValueHandling.Ignore)]
        EChangeListVisibility DefaultSidePanelVisibility { get; set; }

        /// <summary>
        /// DefaultView is a non-nullable EViewType. An unset value is the enum's zero member,
        /// SingleDocument, and is sent as "single-document".
        /// </summary>
        [JsonProperty("defaultView", NullValueHandling = NullValueHandling.Ignore)]
        EViewType DefaultView { get; set; }

        [JsonProperty("displayNameModified", NullValueHandling = NullValueHandling.Ignore)]
        string DisplayNameModified { get; set; }

        [JsonProperty("displayNameOriginal", NullValueHandling = NullValueHandling.Ignore)]
        string DisplayNameOriginal { get; set; }

        [JsonProperty("enableCollapseUnchangedPages", NullValueHandling = NullValueHandling.Ignore)]
        bool EnableCollapseUnchangedPages { get; set; }

        [JsonProperty("enableComparisonSummaryTopPanel", NullValueHandling = NullValueHandling.Ignore)]
        bool EnableComparisonSummaryTopPanel { get; set; }

        [JsonProperty("enableDownload", NullValueHandling = NullValueHandling.Ignore)]
        bool EnableDownload { get; set; }

        [JsonProperty("enableFetchTrackingTelemetry", NullValueHandling = NullValueHandling.Ignore)]
        bool EnableFetchTrackingTelemetry { get; set; }

        [JsonProperty("enableFullscreen", NullValueHandling = NullValueHandling.Ignore)]
        bool EnableFullscreen { get; set; }

        [JsonProperty("enableHelp", NullValueHandling = NullValueHandling.Ignore)]
        bool EnableHelp { get; set; }

        [JsonProperty("enableLanguageSwitcher", NullValueHandling = NullValueHandling.Ignore)]
        bool EnableLanguageSwitcher { get; set; }

        [JsonProperty("enableOperationNotes", NullValueHandling = NullValueHandling.Ignore)]
        bool EnableOperationNotes { get; set; }

        [JsonProperty("enableOperationsList", NullValueHandling = NullValueHandling.Ignore)]
        bool EnableOperationsList { get; set; }

        [JsonProperty("enablePrint", NullValueHandling = NullValueHandling.Ignore)]
        bool EnablePrint { get; set; }

        [JsonProperty("enableStatusTagging", NullValueHandling = NullValueHandling.Ignore)]
        bool EnableStatusTagging { get; set; }

        [JsonProperty("enableTelemetry", NullValueHandling = NullValueHandling.Ignore)]
        bool EnableTelemetry { get; set; }

        [JsonProperty("keyboardShortcuts", NullValueHandling = NullValueHandling.Ignore)]
        IKeyboardShortcuts KeyboardShortcuts { get; set; }

        /// <summary>
        /// Each link is an optional string. Links left null are dropped from the JSON, and an empty
        /// string is still written as "".
        /// </summary>
        [JsonProperty("linkData", NullValueHandling = NullValueHandling.Ignore)]
        string LinkData { get; set; }

        [JsonProperty("linkDocxData", NullValueHandling = NullValueHandling.Ignore)]
        string LinkDocxData { get; set; }

        [JsonProperty("linkInlinePdf", NullValueHandling = NullValueHandling.Ignore)]
        string LinkInlinePdf { get; set; }

        [JsonProperty("linkInlineWorkbook", NullValueHandling = NullValueHandling.Ignore)]
        string LinkInlineWorkbook { get; set; }

        [JsonProperty("linkLegacySBSData", NullValueHandling = NullValueHandling.Ignore)]
        string LinkLegacySBSData { get; set; }

        [JsonProperty("linkModifiedPdf", NullValueHandling = NullValueHandling.Ignore)]
        string LinkModifiedPdf { get; set; }

        [JsonProperty("linkOriginalPdf", NullValueHandling = NullValueHandling.Ignore)]
        string LinkOriginalPdf { get; set; }

        [JsonProperty("linkPptxData", NullValueHandling = NullValueHandling.Ignore)]
        string LinkPptxData { get; set; }

        [JsonProperty("linkScrollmap", NullValueHandling = NullValueHandling.Ignore)]
        string LinkScrollmap { get; set; }

        [JsonProperty("linkScrollmapModifiedToInline", NullValueHandling = NullValueHandling.Ignore)]
        string LinkScrollmapModifiedToInline { get; set; }

        [JsonProperty("linkScrollmapOriginalToInline", NullValueHandling = NullValueHandling.Ignore)]
        string LinkScrollmapOriginalToInline { get; set; }

        [JsonProperty("linkSummary", NullValueHandling = NullValueHandling.Ignore)]
        string LinkSummary { get; set; }

        [JsonProperty("linkXlsxData", NullValueHandling = NullValueHandling.Ignore)]
        string LinkXlsxData { get; set; }

        [JsonProperty("markupSchemeInline", NullValueHandling = NullValueHandling.Ignore)]
        IInlineMarkupScheme MarkupSchemeInline { get; set; }

        [JsonProperty("markupSchemeSideBySide", NullValueHandling = NullValueHandling.Ignore)]
        ISideBySideMarkupScheme MarkupSchemeSideBySide { get; set; }

        /// <summary>
        /// A null list is omitted, while an empty list is written as []. The two cases reach the
        /// receiver differently.
        /// </summary>
        [JsonProperty("nextSteps", NullValueHandling = NullValueHandling.Ignore)]
        List<INextStepCategory> NextSteps { get; set; }

        [JsonProperty("pdfJsCmapsUrl", NullValueHandling = NullValueHandling.Ignore)]
        string PdfJsCmapsUrl { get; set; }

        [JsonProperty("pdfJsStandardFontsUrl", NullValueHandling = NullValueHandling.Ignore)]
        string PdfJsStandardFontsUrl { get; set; }

        [JsonProperty("persistedValues", NullValueHandling = NullValueHandling.Ignore)]
        IPersistedViewerValues PersistedValues { get; set; }

        [JsonProperty("profileName", NullValueHandling = NullValueHandling.Ignore)]
        string ProfileName { get; set; }

        [JsonProperty("rememberViewerFilters", NullValueHandling = NullValueHandling.Ignore)]
        bool? RememberViewerFilters { get; set; }

        [JsonProperty("revisionLinePosition", NullValueHandling = NullValueHandling.Ignore)]
        ERevisionLinePosition? RevisionLinePosition { get; set; }

        [JsonProperty("showAdjustComparisonButton", NullValueHandling = NullValueHandling.Ignore)]
        bool ShowAdjustComparisonButton { get; set; }

        [JsonProperty("showAppMenuBar", NullValueHandling = NullValueHandling.Ignore)]
        bool ShowAppMenuBar { get; set; }

        [JsonProperty("showBranding", NullValueHandling = NullValueHandling.Ignore)]
        bool ShowBranding { get; set; }

        [JsonProperty("showNavigateChangeControls", NullValueHandling = NullValueHandling.Ignore)]
        bool ShowNavigateChangeControls { get; set; }

        [JsonProperty("showShareButton", NullValueHandling = NullValueHandling.Ignore)]
        bool ShowShareButton { get; set; }

        [JsonProperty("showViewModeButtons", NullValueHandling = NullValueHandling.Ignore)]
        bool ShowViewModeButtons { get; set; }

        [JsonProperty("sideBySideViewAvailable", NullValueHandling = NullValueHandling.Ignore)]
        bool? SideBySideViewAvailable { get; set; }

        /// <summary>
        /// StatusTags follows the same rule: null is omitted and an empty list is sent as [].
        /// </summary>
        [JsonProperty("statusTags", NullValueHandling = NullValueHandling.Ignore)]
        List<IStatusTag> StatusTags { get; set; }

        [JsonProperty("telemetryHost", NullValueHandling = NullValueHandling.Ignore)]
        string TelemetryHost { get; set; }

        [JsonProperty("telemetryKey", NullValueHandling = NullValueHandling.Ignore)]
        string TelemetryKey { get; set; }

        [JsonProperty("telemetrySessionId", NullValueHandling = NullValueHandling.Ignore)]
        string TelemetrySessionId { get; set; }

        /// <summary>
        /// ThemeOverrides is a plain string, so even JSON text stored in it is written as a quoted
        /// string value, not as a nested object.
        /// </summary>
        [JsonProperty("themeOverrides", NullValueHandling = NullValueHandling.Ignore)]
        string ThemeOverrides { get; set; }
    }

    /// <summary>
    /// Only the EnumMember strings travel over JSON, so renaming a C# member is harmless on the
    /// wire. Reordering members, however, changes which member is the zero default. Here that
    /// default is SingleDocument.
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
        SlidesInline,
    };

    /// <summary>
    /// None is a real value and is written as "none". On the nullable DefaultOpenedSidePanel, null
    /// instead omits the key, so the two are distinct on the wire.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ESidePanel
    {
        [EnumMember(Value = "operation-list")]
        OperationList,

        [EnumMember(Value = "search")]
        Search,

        [EnumMember(Value = "next-steps")]
        NextSteps,

        [EnumMember(Value = "comparison-summary")]
        ComparisonSummary,

        [EnumMember(Value = "comments")]
        Comments,

        [EnumMember(Value = "none")]
        None,
    };

    /// <summary>
    /// The zero default is Output.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ENextStepOutputGroup
    {
        [EnumMember(Value = "output")]
        Output,

        [EnumMember(Value = "input")]
        Input,
    };

    /// <summary>
    /// Wire strings are lowercase, and two are hyphenated ("email-body", "dms-link"). The receiver
    /// must send exactly these spellings for them to be read.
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
        Pptx,

        [EnumMember(Value = "md")]
        Md,

        [EnumMember(Value = "dms-link")]
        DmsLink,

        [EnumMember(Value = "html")]
        Html,

        [EnumMember(Value = "png")]
        Png,

        [EnumMember(Value = "xdr")]
        Xdr,

        /// <summary>
        /// Not a file extension: the output's own format decides the extension.
        /// </summary>
        [EnumMember(Value = "automatic")]
        Automatic,
    };

    /// <summary>
    /// Only these strings are accepted. Any other visibility kind arriving from the page fails
    /// to deserialize.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ENextStepVisibilityConditionKind
    {
        [EnumMember(Value = "hide")]
        Hide,

        [EnumMember(Value = "only-selected-output")]
        OnlySelectedOutput,

        /// <summary>
        /// The C# names are PascalCase forms of the kebab-case strings, for example
        /// OnlySelectedOutput for "only-selected-output".
        /// </summary>
        [EnumMember(Value = "feature-flag")]
        FeatureFlag,
    };

    /// <summary>
    /// The zero default is Workbook, not Document.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum EOperationTagContexts
    {
        [EnumMember(Value = "workbook")]
        Workbook,

        [EnumMember(Value = "document")]
        Document,
    };

    /// <summary>
    /// The zero default is Open.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum EPanelState
    {
        [EnumMember(Value = "open")]
        Open,

        [EnumMember(Value = "closed")]
        Closed,
    };

    /// <summary>
    /// The first four members use the same strings and numeric values (0 to 3) as the first four of
    /// EScrollingContext. Converting between the two by cast therefore matches for those members
    /// only.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ERenderingContext
    {
        [EnumMember(Value = "original")]
        Original,

        [EnumMember(Value = "modified")]
        Modified,

        [EnumMember(Value = "inline")]
        Inline,

        [EnumMember(Value = "inline-preview")]
        InlinePreview,
    };

    /// <summary>
    /// As with ESidePanel, None sends "none". A null RevisionLinePosition on the config omits the
    /// key instead.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ERevisionLinePosition
    {
        [EnumMember(Value = "left")]
        Left,

        [EnumMember(Value = "right")]
        Right,

        [EnumMember(Value = "none")]
        None,
    };

    /// <summary>
    /// The last three members carry the same strings as ESyncContext but different numbers. For
    /// example, SyncOriginalModified is 4 here and 0 in ESyncContext. Converting between the two
    /// enums has to go by name or string, not by numeric cast.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum EScrollingContext
    {
        [EnumMember(Value = "original")]
        Original,

        [EnumMember(Value = "modified")]
        Modified,

        [EnumMember(Value = "inline")]
        Inline,

        [EnumMember(Value = "inline-preview")]
        InlinePreview,

        [EnumMember(Value = "sync-original-modified")]
        SyncOriginalModified,

        [EnumMember(Value = "sync-original-inline")]
        SyncOriginalInline,

        [EnumMember(Value = "sync-modified-inline")]
        SyncModifiedInline,
    };

    /// <summary>
    /// The zero default is Valid. An account validity that is never set therefore reads as valid,
    /// not unknown.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ESharePointAccountValidity
    {
        [EnumMember(Value = "valid")]
        Valid,

        [EnumMember(Value = "invalid")]
        Invalid,

        [EnumMember(Value = "unknown")]
        Unknown,
    };

    /// <summary>
    /// The zero default is Red. The palette spells "grey" and "dark-grey" with an e, and these
    /// exact strings are what is written and read.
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
        Orange,
    };

    /// <summary>
    /// Original and Modified have the same strings and numbers (0 and 1) as in ERenderingContext
    /// and EScrollingContext.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ESideBySideDocumentContext
    {
        [EnumMember(Value = "original")]
        Original,

        [EnumMember(Value = "modified")]
        Modified,
    };

    /// <summary>
    /// Has a single member, so "success" is the only string that reads into it.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ESuccessResultKind
    {
        [EnumMember(Value = "success")]
        Success,
    };

    /// <summary>
    /// These three values are a subset of EScrollingContext, numbered here from 0.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ESyncContext
    {
        [EnumMember(Value = "sync-original-modified")]
        SyncOriginalModified,

        [EnumMember(Value = "sync-original-inline")]
        SyncOriginalInline,

        [EnumMember(Value = "sync-modified-inline")]
        SyncModifiedInline,
    };

    /// <summary>
    /// The zero default is Other.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ETagFamily
    {
        [EnumMember(Value = "other")]
        Other,

        [EnumMember(Value = "content")]
        Content,

        [EnumMember(Value = "style")]
        Style,

        [EnumMember(Value = "status")]
        Status,

        [EnumMember(Value = "content-kind")]
        ContentKind,

        [EnumMember(Value = "document-part")]
        DocumentPart,
    };

    /// <summary>
    /// The zero default is Ignored, not Shown.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum EVisualizationOption
    {
        [EnumMember(Value = "ignored")]
        Ignored,

        [EnumMember(Value = "shown")]
        Shown,

        [EnumMember(Value = "hidden")]
        Hidden,
    };
}
