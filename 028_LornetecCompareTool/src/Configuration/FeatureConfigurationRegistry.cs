/*
 * Declares the desktop application's feature settings as static fields, each built once by a call
 * on the shared Feature namespace object with a key string, a default value and, for many, the
 * admin-managed tier scope. Fields that carry a ManagedPolicy attribute also hold the metadata for
 * an administrative policy: group, category, display and explanation text keys, a supported-on key
 * and, for some string and enum settings, presentation data such as label keys, item keys and a
 * maximum length. The attribute never changes the default or the scope; those come only from the
 * factory call under it. Callers use the fields directly, while Export and
 * GetEnforcedKeysForExport pass on the namespace's own export results. Static field initializers
 * run in textual order, so the namespace field has to stay above every setting.
 */
using System.Collections.Generic;
using Lornetec.CompareRunner;
using Lornetec.CompareTool;
using Lornetec.CompareTool.ComparisonExecution;
using Lornetec.Dms;
using Lornetec.ExceptionHandling;
using Lornetec.Settings;
using Lornetec.Settings.Policy;

namespace Lornetec.CompareTool.Configuration;

/// <summary>
/// All members are static, so the class acts only as a container of setting objects. Every field is
/// static readonly: each setting object is created once, during type initialization, and the
/// reference can't be replaced later, though the value the setting holds is governed by the
/// setting's own type. Being internal, the fields are reachable only inside this assembly.
/// </summary>
internal class FeatureConfigurationRegistry
{
    /// <summary>
    /// Shared by every setting below and by both export methods. Static field initializers run top
    /// to bottom, so this field must stay above all the Ns.Bool, Ns.Enum, Ns.LoadString and
    /// Ns.LoadInt calls; if it were moved lower, it would still be null when they ran and type
    /// initialization would fail with a NullReferenceException wrapped in a
    /// TypeInitializationException. The namespace name given here is shared by every key in the
    /// class, and no key string below repeats another.
    /// </summary>
    private static readonly TelemetrySettingsNamespace Ns = new("Feature");

    /// <summary>
    /// The attribute is metadata only: the default of false and the admin-managed scope come from
    /// the Ns.Bool call below. Groups and Category are Desktop here, while most policies in this
    /// class use DesktopLegal, and the display and explanation keys share the policy name's
    /// Desktop_ prefix instead of Feature_.
    /// </summary>
    [ManagedPolicy(
        Groups     = new[] { "Desktop" },
        PolicyName = "Desktop_HeaderFooterEnabled",
        Category   = "Desktop",
        PolicyClass = PolicyClass.Both,
        DisplayNameKey = "Desktop_HeaderFooterEnabled",
        ExplainTextKey = "Desktop_HeaderFooterEnabled_Explain",
        SupportedOn = "SupportedOn_Desktop_2_3")]
    public static readonly BooleanSetting HeaderFooterEnabled =
        Ns.Bool("HeaderFooterEnabled", false, TierScope.AdminManaged);

    /// <summary>
    /// No tier argument is passed, unlike the admin-managed flags, so this uses the two-argument
    /// Ns.Bool overload; the default is false and there is no policy attribute.
    /// </summary>
    public static readonly BooleanSetting DebugToolsEnabled =
        Ns.Bool("DebugToolsEnabled", false);

    /// <summary>
    /// Inside this class the simple name PdfRedlineEngine means this field, whose type is the
    /// setting wrapper, so the default value is reached through its namespace path; a bare
    /// PdfRedlineEngine.Default would look for a Default member on the wrapper. The type arguments
    /// are in type position, where only types are looked up, so there they resolve to the enum.
    /// </summary>
    public static readonly EnumSetting<PdfRedlineEngine> PdfRedlineEngine =
        Ns.Enum<PdfRedlineEngine>("PdfRedlineEngine", CompareTool.ComparisonExecution.PdfRedlineEngine.Default);

    /// <summary>
    /// The key handed to Ns.Bool is "DmsEnabled", not the field name, and the field is declared
    /// with the telemetry-bearing type while most flags use BooleanSetting. The same Ns.Bool
    /// overload fills both kinds of field, so the declared type decides which members callers can
    /// reach on it. Admin-managed, off by default.
    /// </summary>
    [ManagedPolicy(
        Groups     = new[] { "DesktopLegal" },
        PolicyName = "Desktop_ImanageEnabled",
        Category   = "DesktopLegal",
        PolicyClass = PolicyClass.Both,
        DisplayNameKey = "Feature_ImanageEnabled",
        ExplainTextKey = "Feature_ImanageEnabled_Explain",
        SupportedOn = "SupportedOn_Desktop_2_10")]
    public static readonly BooleanSettingInstanceWithTelemetry IsImanageEnabled =
        Ns.Bool("DmsEnabled", false, TierScope.AdminManaged);

    /// <summary>
    /// Admin-managed and off by default; its key drops the Is prefix of the field name.
    /// </summary>
    [ManagedPolicy(
        Groups     = new[] { "DesktopLegal" },
        PolicyName = "Desktop_SharePointEnabled",
        Category   = "DesktopLegal",
        PolicyClass = PolicyClass.Both,
        DisplayNameKey = "Feature_SharePointEnabled",
        ExplainTextKey = "Feature_SharePointEnabled_Explain",
        SupportedOn = "SupportedOn_Desktop_2_14")]
    public static readonly BooleanSetting IsSharePointEnabled =
        Ns.Bool("SharePointEnabled", false, TierScope.AdminManaged);

    /// <summary>
    /// Admin-managed and off by default; the key again drops the field's Is prefix, the same
    /// pattern as SharePointEnabled above.
    /// </summary>
    [ManagedPolicy(
        Groups     = new[] { "DesktopLegal" },
        PolicyName = "Desktop_SharePointHideMinorVersionsByDefaultEnabled",
        Category   = "DesktopLegal",
        PolicyClass = PolicyClass.Both,
        DisplayNameKey = "Feature_SharePointHideMinorVersionsByDefaultEnabled",
        ExplainTextKey = "Feature_SharePointHideMinorVersionsByDefaultEnabled_Explain",
        SupportedOn = "SupportedOn_Desktop_26_1_0")]
    public static readonly BooleanSetting IsSharePointHideMinorVersionsByDefaultEnabled =
        Ns.Bool("SharePointHideMinorVersionsByDefaultEnabled", false, TierScope.AdminManaged);

    /// <summary>
    /// Heavy-usage mode of the SharePoint file picker, turned on by the user in the cloud storage
    /// settings; off by default.
    /// </summary>
    public static readonly BooleanSetting IsSharePointHeavyUsageModeEnabled =
        Ns.Bool("SharePointHeavyUsageModeEnabled", false);

    /// <summary>
    /// One of the storage integration flags whose default is on; unlike the SharePoint keys, this
    /// key keeps the Is prefix, so key and field name match exactly.
    /// </summary>
    [ManagedPolicy(Groups = new[] { "DesktopLegal" }, PolicyName = "Desktop_IsOneDriveEnabled",
        Category = "DesktopLegal", PolicyClass = PolicyClass.Both,
        DisplayNameKey = "Desktop_IsOneDriveEnabled", ExplainTextKey = "Desktop_IsOneDriveEnabled_Explain", SupportedOn = "SupportedOn_Desktop_25_5_2")]
    public static readonly BooleanSetting IsOneDriveEnabled =
        Ns.Bool("IsOneDriveEnabled", true, TierScope.AdminManaged); // NB default = true

    /// <summary>
    /// Off by default and admin-managed. MipClientId and MipAuthority below share its scope but
    /// carry no policy attribute of their own and default to empty strings.
    /// </summary>
    [ManagedPolicy(
        Groups     = new[] { "DesktopLegal" },
        PolicyName = "Desktop_MipEnabled",
        Category   = "DesktopLegal",
        PolicyClass = PolicyClass.Both,
        DisplayNameKey = "Feature_MipEnabled",
        ExplainTextKey = "Feature_MipEnabled_Explain",
        SupportedOn = "SupportedOn_Desktop_26_9_0")]
    public static readonly BooleanSetting IsMipEnabled =
        Ns.Bool("MipEnabled", false, TierScope.AdminManaged);

    /// <summary>
    /// The default is an empty string and nothing in this class parses or checks the value, so code
    /// that reads it meets the empty case whenever no value has been set.
    /// </summary>
    public static readonly StringSetting MipClientId =
        Ns.LoadString("MipClientId", "", TierScope.AdminManaged);

    /// <summary>
    /// Same shape as MipClientId: admin-managed, empty default and no ManagedPolicy attribute, so
    /// no policy metadata is declared for it here.
    /// </summary>
    public static readonly StringSetting MipAuthority =
        Ns.LoadString("MipAuthority", "", TierScope.AdminManaged);

    /// <summary>
    /// The key is "SmartFileOrdering", shorter than the field name; on by default and created
    /// without a tier argument.
    /// </summary>
    public static readonly BooleanSetting SmartFileOrderingEnabled =
        Ns.Bool("SmartFileOrdering", true);

    /// <summary>
    /// On by default, with no tier argument and no policy attribute.
    /// </summary>
    public static readonly BooleanSetting SbsDetectMovesEnabled =
        Ns.Bool("SbsDetectMovesEnabled", true);

    /// <summary>
    /// An empty default; the location is held as a plain string and no path check is made here.
    /// </summary>
    public static readonly StringSetting WindowsSavePreviousLocation =
        Ns.LoadString("WindowsSavePreviousLocation", "");

    /// <summary>
    /// No explicit type argument is given to Ns.Enum here; it is inferred from the
    /// ComparisonOutputDto default, unlike PdfRedlineEngine above. The field keeps the
    /// telemetry-bearing enum type, so callers see those members too.
    /// </summary>
    public static readonly EnumSettingInstanceWithTelemetry<ComparisonOutputDto> DefaultComparisonOutput =
        Ns.Enum("DefaultComparisonOutput", ComparisonOutputDto.Lornetec);

    /// <summary>
    /// Defaults to RememberLast with no tier argument; the admin-managed
    /// AdminDefaultComparisonOutputStrategy further down is a separate setting with its own enum
    /// type.
    /// </summary>
    public static readonly EnumSetting<ComparisonOutputStrategy> DefaultComparisonOutputStrategy =
        Ns.Enum("DefaultComparisonOutputStrategy", ComparisonOutputStrategy.RememberLast);

    /// <summary>
    /// Admin-managed, empty default and no policy attribute. Unlike DefaultComparisonOutput, which
    /// is an enum setting, this holds its value as a plain string and no parsing is done here.
    /// </summary>
    public static readonly StringSetting AdminDefaultComparisonOutput =
        Ns.LoadString("AdminDefaultComparisonOutput", "", TierScope.AdminManaged);

    /// <summary>
    /// Enum policies carry extra presentation data: a PresentationId, a label key and one item key
    /// per listed choice. Two item keys are given, Suggest then Enforce, and the default passed to
    /// Ns.Enum below is AdminComparisonOutputStrategy.Suggest.
    /// </summary>
    [ManagedPolicy(
        Groups             = new[] { "DesktopLegal" },
        PolicyName         = "Desktop_AdminDefaultComparisonOutputStrategy",
        PresentationId     = "Feature_AdminDefaultComparisonOutputStrategy",
        Category           = "DesktopLegal",
        PolicyClass        = PolicyClass.Both,
        DisplayNameKey     = "Feature_AdminDefaultComparisonOutputStrategy",
        ExplainTextKey     = "Feature_AdminDefaultComparisonOutputStrategy_Explain",
        PresentationLabelKey = "Feature_AdminDefaultComparisonOutputStrategy_Label",
        EnumItemKeys       = new[] { "Feature_AdminDefaultComparisonOutputStrategy_Suggest", "Feature_AdminDefaultComparisonOutputStrategy_Enforce" },
        SupportedOn        = "SupportedOn_Desktop_26_9_0")]
    public static readonly EnumSetting<AdminComparisonOutputStrategy> AdminDefaultComparisonOutputStrategy =
        Ns.Enum("AdminDefaultComparisonOutputStrategy", AdminComparisonOutputStrategy.Suggest, TierScope.AdminManaged);

    /// <summary>
    /// The twelve output flags from here through IsTextOnlyCompareEnabled share one pattern: a
    /// DesktopLegal policy, admin-managed scope and a default of true. Their display and
    /// explanation keys use the Feature_ prefix while the policy names use Desktop_.
    /// </summary>
    [ManagedPolicy(Groups = new[] { "DesktopLegal" }, PolicyName = "Desktop_IsLornetecOutputEnabled",
        Category = "DesktopLegal", PolicyClass = PolicyClass.Both,
        DisplayNameKey = "Feature_IsLornetecOutputEnabled", ExplainTextKey = "Feature_IsLornetecOutputEnabled_Explain",
        SupportedOn = "SupportedOn_Desktop_24_7_200")]
    public static readonly BooleanSetting IsLornetecOutputEnabled =
        Ns.Bool("IsLornetecOutputEnabled", true, TierScope.AdminManaged); // NB: default = true

    /// <summary>
    /// Same pattern as the other output flags; the key matches the field name exactly.
    /// </summary>
    [ManagedPolicy(Groups = new[] { "DesktopLegal" }, PolicyName = "Desktop_IsRedlineOutputEnabled",
        Category = "DesktopLegal", PolicyClass = PolicyClass.Both,
        DisplayNameKey = "Feature_IsRedlineOutputEnabled", ExplainTextKey = "Feature_IsRedlineOutputEnabled_Explain",
        SupportedOn = "SupportedOn_Desktop_24_7_200")]
    public static readonly BooleanSetting IsRedlineOutputEnabled =
        Ns.Bool("IsRedlineOutputEnabled", true, TierScope.AdminManaged);  // NB: default = true

    [ManagedPolicy(Groups = new[] { "DesktopLegal" }, PolicyName = "Desktop_IsRedlineDocxOutputEnabled",
        Category = "DesktopLegal", PolicyClass = PolicyClass.Both,
        DisplayNameKey = "Feature_IsRedlineDocxOutputEnabled", ExplainTextKey = "Feature_IsRedlineDocxOutputEnabled_Explain",
        SupportedOn = "SupportedOn_Desktop_24_7_200")]
    public static readonly BooleanSetting IsRedlineDocxOutputEnabled =
        Ns.Bool("IsRedlineDocxOutputEnabled", true, TierScope.AdminManaged);  // NB: default = true

    /// <summary>
    /// Same pattern; this flag's supported-on key differs from most of its neighbours, which share
    /// one value.
    /// </summary>
    [ManagedPolicy(Groups = new[] { "DesktopLegal" }, PolicyName = "Desktop_IsDeparturesTableOutputEnabled",
        Category = "DesktopLegal", PolicyClass = PolicyClass.Both,
        DisplayNameKey = "Feature_IsDeparturesTableOutputEnabled", ExplainTextKey = "Feature_IsDeparturesTableOutputEnabled_Explain",
        SupportedOn = "SupportedOn_Desktop_25_6_3")]
    public static readonly BooleanSetting IsDeparturesTableOutputEnabled =
        Ns.Bool("IsDeparturesTableOutputEnabled", true, TierScope.AdminManaged);  // NB: default = true

    [ManagedPolicy(Groups = new[] { "DesktopLegal" }, PolicyName = "Desktop_IsTrackChangesWordOutputEnabled",
        Category = "DesktopLegal", PolicyClass = PolicyClass.Both,
        DisplayNameKey = "Feature_IsTrackChangesWordOutputEnabled", ExplainTextKey = "Feature_IsTrackChangesWordOutputEnabled_Explain",
        SupportedOn = "SupportedOn_Desktop_24_7_200")]
    public static readonly BooleanSetting IsTrackChangesWordOutputEnabled =
        Ns.Bool("IsTrackChangesWordOutputEnabled", true, TierScope.AdminManaged);  // NB: default = true

    /// <summary>
    /// Same pattern as the other output flags: admin-managed and on by default.
    /// </summary>
    [ManagedPolicy(Groups = new[] { "DesktopLegal" }, PolicyName = "Desktop_IsChangedPagesOutputEnabled",
        Category = "DesktopLegal", PolicyClass = PolicyClass.Both,
        DisplayNameKey = "Feature_IsChangedPagesOutputEnabled", ExplainTextKey = "Feature_IsChangedPagesOutputEnabled_Explain",
        SupportedOn = "SupportedOn_Desktop_24_7_200")]
    public static readonly BooleanSetting IsChangedPagesOutputEnabled =
        Ns.Bool("IsChangedPagesOutputEnabled", true, TierScope.AdminManaged);  // NB: default = true

    [ManagedPolicy(Groups = new[] { "DesktopLegal" }, PolicyName = "Desktop_IsExcelRedlineOutputEnabled",
        Category = "DesktopLegal", PolicyClass = PolicyClass.Both,
        DisplayNameKey = "Feature_IsExcelRedlineOutputEnabled", ExplainTextKey = "Feature_IsExcelRedlineOutputEnabled_Explain",
        SupportedOn = "SupportedOn_Desktop_24_7_200")]
    public static readonly BooleanSetting IsExcelRedlineOutputEnabled =
        Ns.Bool("IsExcelRedlineOutputEnabled", true, TierScope.AdminManaged);  // NB: default = true

    /// <summary>
    /// Same pattern; like the others, the key string passed to Ns.Bool matches the field name.
    /// </summary>
    [ManagedPolicy(Groups = new[] { "DesktopLegal" }, PolicyName = "Desktop_IsPowerPointRedlineOutputEnabled",
        Category = "DesktopLegal", PolicyClass = PolicyClass.Both,
        DisplayNameKey = "Feature_IsPowerPointRedlineOutputEnabled", ExplainTextKey = "Feature_IsPowerPointRedlineOutputEnabled_Explain",
        SupportedOn = "SupportedOn_Desktop_24_11_100")]
    public static readonly BooleanSetting IsPowerPointRedlineOutputEnabled =
        Ns.Bool("IsPowerPointRedlineOutputEnabled", true, TierScope.AdminManaged);  // NB: default = true

    [ManagedPolicy(Groups = new[] { "DesktopLegal" }, PolicyName = "Desktop_IsNativeOfficeOutputEnabled",
        Category = "DesktopLegal", PolicyClass = PolicyClass.Both,
        DisplayNameKey = "Feature_IsNativeOfficeOutputEnabled", ExplainTextKey = "Feature_IsNativeOfficeOutputEnabled_Explain",
        SupportedOn = "SupportedOn_Desktop_24_7_200")]
    public static readonly BooleanSetting IsNativeOfficeOutputEnabled =
        Ns.Bool("IsNativeOfficeOutputEnabled", true, TierScope.AdminManaged);  // NB: default = true

    /// <summary>
    /// The key ends in Enabled rather than OutputEnabled, matching the field name as written.
    /// </summary>
    [ManagedPolicy(Groups = new[] { "DesktopLegal" }, PolicyName = "Desktop_IsChangesReportEnabled",
        Category = "DesktopLegal", PolicyClass = PolicyClass.Both,
        DisplayNameKey = "Feature_IsChangesReportEnabled", ExplainTextKey = "Feature_IsChangesReportEnabled_Explain",
        SupportedOn = "SupportedOn_Desktop_26_1_0")]
    public static readonly BooleanSetting IsChangesReportEnabled =
        Ns.Bool("IsChangesReportEnabled", true, TierScope.AdminManaged);  // NB: default = true

    [ManagedPolicy(Groups = new[] { "DesktopLegal" }, PolicyName = "Desktop_IsAiReadyRedlineOutputEnabled",
        Category = "DesktopLegal", PolicyClass = PolicyClass.Both,
        DisplayNameKey = "Feature_IsAiReadyRedlineOutputEnabled", ExplainTextKey = "Feature_IsAiReadyRedlineOutputEnabled_Explain",
        SupportedOn = "SupportedOn_Desktop_26_1_0")]
    public static readonly BooleanSetting IsAiReadyRedlineOutputEnabled =
        Ns.Bool("IsAiReadyRedlineOutputEnabled", true, TierScope.AdminManaged);  // NB: default = true

    /// <summary>
    /// The field is IsTextOnlyCompareEnabled but the key passed to Ns.Bool is
    /// "IsTextOnlyCompareOutputEnabled"; the namespace only ever sees the longer string, so
    /// renaming the field leaves the key as it is.
    /// </summary>
    [ManagedPolicy(Groups = new[] { "DesktopLegal" }, PolicyName = "Desktop_IsTextOnlyCompareEnabled",
        Category = "DesktopLegal", PolicyClass = PolicyClass.Both,
        DisplayNameKey = "Feature_IsTextOnlyCompareEnabled", ExplainTextKey = "Feature_IsTextOnlyCompareEnabled_Explain",
        SupportedOn = "SupportedOn_Desktop_26_1_0")]
    public static readonly BooleanSetting IsTextOnlyCompareEnabled =
        Ns.Bool("IsTextOnlyCompareOutputEnabled", true, TierScope.AdminManaged);  // NB: default = true

    /// <summary>
    /// The field is MarkupSettingsConfig while the key is "MarkupSettingsConfiguration".
    /// Admin-managed with an empty default and no policy attribute; the string is not parsed here.
    /// </summary>
    public static readonly StringSetting MarkupSettingsConfig =
        Ns.LoadString("MarkupSettingsConfiguration", "", TierScope.AdminManaged);

    /// <summary>
    /// Off by default, with no tier argument and no policy attribute.
    /// </summary>
    public static readonly BooleanSetting LornetecProjectFileExtensionEnabled =
        Ns.Bool("LornetecProjectFileExtensionEnabled", false);

    /// <summary>
    /// Shown only for licences with the output settings; the licence feature gate sets it at
    /// startup.
    /// </summary>
    public static readonly BooleanSettingInstanceWithTelemetry OutputConfigSettingVisible =
        Ns.Bool("OutputConfigSettingVisible", false);

    /// <summary>
    /// Shown only for licences with markup scheme settings; the licence feature gate sets it at
    /// startup.
    /// </summary>
    public static readonly BooleanSettingInstanceWithTelemetry MarkupSchemeSettingVisible =
        Ns.Bool("MarkupSchemeSettingVisible", false);

    /// <summary>
    /// The comparison output name chosen at first setup; empty when none was saved.
    /// </summary>
    public static readonly StringSettingInstanceWithTelemetry InitialComparisonOutput =
        Ns.LoadString("InitialComparisonOutput", "");

    /// <summary>
    /// Off by default and created without a tier argument; DefaultOcrOption below is its enum
    /// companion in the same namespace.
    /// </summary>
    public static readonly BooleanSetting OcrSelectorOptionsVisible =
        Ns.Bool("OcrSelectorOptionsVisible", false);

    /// <summary>
    /// An explicit type argument is given to Ns.Enum; the default is OcrUiOption.No and no tier is
    /// passed.
    /// </summary>
    public static readonly EnumSetting<OcrUiOption> DefaultOcrOption =
        Ns.Enum<OcrUiOption>("DefaultOcrOption", OcrUiOption.No);

    /// <summary>
    /// Four item keys are listed in the order Skipped, Start, End, Both, and the default passed
    /// below is NewPagePosition.Start, the second of them.
    /// </summary>
    [ManagedPolicy(Groups = new[] { "DesktopLegal" }, PolicyName = "Desktop_SummaryPagePosition",
        PresentationId = "Feature_SummaryPagePosition",
        Category = "DesktopLegal", PolicyClass = PolicyClass.Both,
        DisplayNameKey = "Feature_SummaryPagePosition", ExplainTextKey = "Feature_SummaryPagePosition_Explain",
        PresentationLabelKey = "Feature_SummaryPagePosition_Label",
        EnumItemKeys = new[] { "Feature_SummaryPagePosition_Skipped","Feature_SummaryPagePosition_Start", "Feature_SummaryPagePosition_End", "Feature_SummaryPagePosition_Both" },
        SupportedOn = "SupportedOn_Desktop_26_5_0")]
    public static readonly EnumSetting<NewPagePosition> SummaryPagePosition =
        Ns.Enum<NewPagePosition>("SummaryPagePosition", NewPagePosition.Start, TierScope.AdminManaged);

    /// <summary>
    /// Admin-managed and off by default.
    /// </summary>
    [ManagedPolicy(Groups = new[] { "DesktopLegal" }, PolicyName = "Desktop_IncludeChangedPagesFirstPage",
        Category = "DesktopLegal", PolicyClass = PolicyClass.Both,
        DisplayNameKey = "Feature_IncludeChangedPagesFirstPage",
        ExplainTextKey = "Feature_IncludeChangedPagesFirstPage_Explain",
        SupportedOn = "SupportedOn_Desktop_26_9_0")]
    public static readonly BooleanSetting IncludeChangedPagesFirstPage =
        Ns.Bool("IncludeChangedPagesFirstPage", false, TierScope.AdminManaged);

    /// <summary>
    /// Admin-managed and off by default, with Feature_ display and explanation keys.
    /// </summary>
    [ManagedPolicy(Groups = new[] { "DesktopLegal" }, PolicyName = "Desktop_DeparturesFullClauseText",
        Category = "DesktopLegal", PolicyClass = PolicyClass.Both,
        DisplayNameKey = "Feature_DeparturesFullClauseText",
        ExplainTextKey = "Feature_DeparturesFullClauseText_Explain",
        SupportedOn = "SupportedOn_Desktop_26_11_1")]
    public static readonly BooleanSetting DeparturesFullClauseText =
        Ns.Bool("DeparturesFullClauseText", false, TierScope.AdminManaged);

    /// <summary>
    /// A free string defaulting to "ask" under admin scope; nothing here limits it to a fixed set
    /// of values, as the enum settings are limited by their types.
    /// </summary>
    public static readonly StringSetting AfterCompareAction =
        Ns.LoadString("AfterCompareAction", "ask", TierScope.AdminManaged);
    
    /// <summary>
    /// Two item keys, Reviewing then Edit, with Reviewing as the default. As with PdfRedlineEngine,
    /// the simple name WordOpenMode here means this field, so the default value is written with its
    /// full namespace path.
    /// </summary>
    [ManagedPolicy(Groups = new[] { "DesktopLegal" }, PolicyName = "Desktop_WordOpenMode",
        PresentationId = "Feature_WordOpenMode",
        Category = "DesktopLegal", PolicyClass = PolicyClass.Both,
        DisplayNameKey = "Feature_WordOpenMode", ExplainTextKey = "Feature_WordOpenMode_Explain",
        PresentationLabelKey = "Feature_WordOpenMode_Label",
        EnumItemKeys = new[] { "Feature_WordOpenMode_Reviewing", "Feature_WordOpenMode_Edit" },
        SupportedOn = "SupportedOn_Desktop_26_5_0")]
    public static readonly EnumSetting<WordOpenMode> WordOpenMode =
        Ns.Enum<WordOpenMode>("WordOpenMode", Lornetec.CompareTool.Configuration.WordOpenMode.Reviewing, TierScope.AdminManaged);

    /// <summary>
    /// Off by default, with no tier argument.
    /// </summary>
    public static readonly BooleanSetting InternalFeaturesEnabled =
        Ns.Bool("InternalFeaturesEnabled", false);

    /// <summary>
    /// Admin-managed with a default of true, but declared without a ManagedPolicy attribute.
    /// </summary>
    public static readonly BooleanSetting McpEnabled =
        Ns.Bool("McpEnabled", true, TierScope.AdminManaged);

    /// <summary>
    /// Off by default, with no tier argument.
    /// </summary>
    public static readonly BooleanSetting UseLocalBundleServerEnabled =
        Ns.Bool("UseLocalBundleServerEnabled", false);

    /// <summary>
    /// The policy name uses the Feature_ prefix and the key is "SettingsV2PreWarmEnabled"; neither
    /// is derived from the field name. Admin-managed and on by default.
    /// </summary>
    [ManagedPolicy(Groups = new[] { "DesktopLegal" }, PolicyName = "Feature_SettingsPreWarmEnabled",
        Category = "DesktopLegal", PolicyClass = PolicyClass.Both,
        DisplayNameKey = "Feature_SettingsPreWarmEnabled",
        ExplainTextKey = "Feature_SettingsPreWarmEnabled_Explain",
        SupportedOn = "SupportedOn_Desktop_26_5_0")]
    public static readonly BooleanSetting SettingsPreWarmEnabled =
        Ns.Bool("SettingsV2PreWarmEnabled", true, TierScope.AdminManaged);

    /// <summary>
    /// Admin-managed and off by default.
    /// </summary>
    [ManagedPolicy(Groups = new[] { "DesktopLegal" }, PolicyName = "Desktop_CompareFootnoteNumberingEnabled",
        Category = "DesktopLegal", PolicyClass = PolicyClass.Both,
        DisplayNameKey = "Feature_CompareFootnoteNumberingEnabled",
        ExplainTextKey = "Feature_CompareFootnoteNumberingEnabled_Explain",
        SupportedOn = "SupportedOn_Desktop_25_1_0")]
    public static readonly BooleanSetting CompareFootnoteNumberingEnabled =
        Ns.Bool("CompareFootnoteNumberingEnabled", false, TierScope.AdminManaged);

    /// <summary>
    /// Admin-managed and off by default, like the footnote numbering flag above.
    /// </summary>
    [ManagedPolicy(Groups = new[] { "DesktopLegal" }, PolicyName = "Desktop_SuppressCellRevisionMarkersEnabled",
        Category = "DesktopLegal", PolicyClass = PolicyClass.Both,
        DisplayNameKey = "Feature_SuppressCellRevisionMarkersEnabled",
        ExplainTextKey = "Feature_SuppressCellRevisionMarkersEnabled_Explain",
        SupportedOn = "SupportedOn_Desktop_25_6_1")]
    public static readonly BooleanSetting SuppressCellRevisionMarkersEnabled =
        Ns.Bool("SuppressCellRevisionMarkersEnabled", false, TierScope.AdminManaged);

    /// <summary>
    /// Admin-managed and on by default. ImanageOpenDocumentAfterExport just below shares the admin
    /// scope but has no policy attribute and defaults to off.
    /// </summary>
    [ManagedPolicy(Groups = new[] { "DesktopLegal" }, PolicyName = "Desktop_ImanagePersistentSessionEnabled",
        Category = "DesktopLegal", PolicyClass = PolicyClass.Both,
        DisplayNameKey = "Feature_ImanagePersistentSessionEnabled",
        ExplainTextKey = "Feature_ImanagePersistentSessionEnabled_Explain",
        SupportedOn = "SupportedOn_Desktop_2_14")]
    public static readonly BooleanSetting ImanagePersistentSessionEnabled =
        Ns.Bool("ImanagePersistentSessionEnabled", true, TierScope.AdminManaged);
    /// <summary>
    /// Admin-managed, off by default, and without a policy attribute.
    /// </summary>
    public static readonly BooleanSetting ImanageOpenDocumentAfterExport =
        Ns.Bool("ImanageOpenDocumentAfterExport", false, TierScope.AdminManaged);
    
    /// <summary>
    /// The field is NetDocsEnabled while the key is "IsNetDocsEnabled" and the policy name ends in
    /// Setting. Admin-managed, off by default.
    /// </summary>
    [ManagedPolicy(Groups = new[] { "DesktopLegal" }, PolicyName = "Desktop_IsNetDocsEnabledSetting",
        Category = "DesktopLegal", PolicyClass = PolicyClass.Both,
        DisplayNameKey = "Desktop_IsNetDocsEnabledSetting",
        ExplainTextKey = "Desktop_IsNetDocsEnabledSetting_Explain",
        SupportedOn = "SupportedOn_Desktop_2_12")]
    public static readonly BooleanSetting NetDocsEnabled =
        Ns.Bool("IsNetDocsEnabled", false, TierScope.AdminManaged);

    /// <summary>
    /// Admin-managed and on by default, but with no policy attribute.
    /// </summary>
    public static readonly BooleanSetting NetDocsCheckInOn =
        Ns.Bool("NetDocsCheckInOn", true, TierScope.AdminManaged);

    /// <summary>
    /// Admin-managed and off by default; the key matches the field name.
    /// </summary>
    [ManagedPolicy(Groups = new[] { "DesktopLegal" }, PolicyName = "Desktop_IsWorldoxEnabledSetting",
        Category = "DesktopLegal", PolicyClass = PolicyClass.Both,
        DisplayNameKey = "Desktop_IsWorldoxEnabledSetting",
        ExplainTextKey = "Desktop_IsWorldoxEnabledSetting_Explain",
        SupportedOn = "SupportedOn_Desktop_2_15")]
    public static readonly BooleanSetting IsWorldoxEnabled =
        Ns.Bool("IsWorldoxEnabled", false, TierScope.AdminManaged);

    /// <summary>
    /// Admin-managed and off by default, with the same policy shape as the flag above.
    /// </summary>
    [ManagedPolicy(Groups = new[] { "DesktopLegal" }, PolicyName = "Desktop_IsRenvobexEnabledSetting",
        Category = "DesktopLegal", PolicyClass = PolicyClass.Both,
        DisplayNameKey = "Desktop_IsRenvobexEnabledSetting",
        ExplainTextKey = "Desktop_IsRenvobexEnabledSetting_Explain",
        SupportedOn = "SupportedOn_Desktop_2_15")]
    public static readonly BooleanSetting IsRenvobexEnabled =
        Ns.Bool("IsRenvobexEnabled", false, TierScope.AdminManaged);

    /// <summary>
    /// Admin-managed and off by default; it sits beside the tenant list below.
    /// </summary>
    [ManagedPolicy(Groups = new[] { "DesktopLegal" }, PolicyName = "Desktop_IsQuaritraEnabledSetting",
        Category = "DesktopLegal", PolicyClass = PolicyClass.Both,
        DisplayNameKey = "Desktop_IsQuaritraEnabledSetting",
        ExplainTextKey = "Desktop_IsQuaritraEnabledSetting_Explain",
        SupportedOn = "SupportedOn_Desktop_26_10_0")]
    public static readonly BooleanSetting IsQuaritraEnabled =
        Ns.Bool("IsQuaritraEnabled", false, TierScope.AdminManaged);

    /// <summary>
    /// The only policy here with a MaxLength of 4096. The default "[]" is an empty JSON array, so a
    /// reader that parses it as JSON gets zero entries rather than a parse failure.
    /// </summary>
    [ManagedPolicy(Groups = new[] { "DesktopLegal" }, PolicyName = "Desktop_QuaritraTenantsSetting",
        Category = "DesktopLegal", PolicyClass = PolicyClass.Both,
        DisplayNameKey = "Desktop_QuaritraTenantsSetting",
        ExplainTextKey = "Desktop_QuaritraTenantsSetting_Explain",
        PresentationLabelKey = "Desktop_QuaritraTenantsSetting_Label",
        MaxLength = 4096,
        SupportedOn = "SupportedOn_Desktop_26_10_0")]
    public static readonly StringSetting QuaritraTenantsJson =
        Ns.LoadString("QuaritraTenantsJson", "[]", TierScope.AdminManaged);

    /// <summary>
    /// The key "WordVstoAddInEnabled" drops the Setting suffix of the field name, while the Outlook
    /// flag below keeps that suffix in its key.
    /// </summary>
    [ManagedPolicy(Groups = new[] { "DesktopLegal" }, PolicyName = "Desktop_WordVstoAddInEnabled",
        Category = "DesktopLegal", PolicyClass = PolicyClass.Both,
        DisplayNameKey = "Feature_WordVstoAddInEnabled",
        ExplainTextKey = "Feature_WordVstoAddInEnabled_Explain",
        SupportedOn = "SupportedOn_Desktop_2_8")]
    public static readonly BooleanSetting WordVstoAddInEnabledSetting =
        Ns.Bool("WordVstoAddInEnabled", true, TierScope.AdminManaged);  // NB: default = true

    /// <summary>
    /// Admin-managed and on by default; its key repeats the field name with the Setting suffix.
    /// </summary>
    [ManagedPolicy(Groups = new[] { "DesktopLegal" }, PolicyName = "Desktop_OutlookVstoAddInEnabled",
        Category = "DesktopLegal", PolicyClass = PolicyClass.Both,
        DisplayNameKey = "Feature_OutlookVstoAddInEnabled",
        ExplainTextKey = "Feature_OutlookVstoAddInEnabled_Explain",
        SupportedOn = "SupportedOn_Desktop_2_11")]
    public static readonly BooleanSetting OutlookVstoAddInEnabledSetting =
        Ns.Bool("OutlookVstoAddInEnabledSetting", true, TierScope.AdminManaged);  // NB: default = true


    /// <summary>
    /// Off by default and created without a tier argument.
    /// </summary>
    public static readonly BooleanSetting NotShowHelpPageOpenDialogAgainSetting =
        Ns.Bool("NotShowHelpPageOpenDialogAgain", false);

    /// <summary>
    /// Off by default, with no tier argument, like the help-page flag above.
    /// </summary>
    public static readonly BooleanSetting NotShowChangedPagesStyleWarningOpenDialogAgainSetting =
        Ns.Bool("NotShowChangedPagesStyleWarningOpenDialogAgain", false);

    /// <summary>
    /// MaxLength is 62, and the default is a non-empty contact string, unlike the custom message
    /// strings further down, which all default to empty.
    /// </summary>
    [ManagedPolicy(Groups = new[] { "DesktopLegal" }, PolicyName = "Desktop_CustomErrorContactInfoSetting",
        PresentationId = "Feature_CustomErrorContactInfoSetting",
        Category = "DesktopLegal", PolicyClass = PolicyClass.Both,
        DisplayNameKey = "Feature_CustomErrorContactInfoSetting",
        ExplainTextKey = "Feature_CustomErrorContactInfoSetting_Explain",
        PresentationLabelKey = "Feature_CustomErrorContactInfoSetting_Label",
        MaxLength = 62,
        SupportedOn = "SupportedOn_Desktop_2_11")]
    public static readonly StringSetting CustomErrorContactInfoSetting =
        Ns.LoadString("CustomErrorContactInfoSetting", "support@vendor.example", TierScope.AdminManaged);

    /// <summary>
    /// Admin-managed and on by default; the display and explanation keys use the Desktop_ prefix
    /// like the policy name.
    /// </summary>
    [ManagedPolicy(Groups = new[] { "DesktopLegal" }, PolicyName = "Desktop_RedlinePdfOutputEnabledSetting",
        Category = "DesktopLegal", PolicyClass = PolicyClass.Both,
        DisplayNameKey = "Desktop_RedlinePdfOutputEnabledSetting",
        ExplainTextKey = "Desktop_RedlinePdfOutputEnabledSetting_Explain",
        SupportedOn = "SupportedOn_Desktop_2_11")]
    public static readonly BooleanSetting RedlinePdfOutputEnabledSetting =
        Ns.Bool("RedlinePdfOutputEnabledSetting", true, TierScope.AdminManaged);

    /// <summary>
    /// In the Desktop group with a Feature_ policy name; admin-managed and off by default.
    /// </summary>
    [ManagedPolicy(Groups = new[] { "Desktop" }, PolicyName = "Feature_ClearFilesAfterCompareSetting",
        Category = "Desktop", PolicyClass = PolicyClass.Both,
        DisplayNameKey = "Feature_ClearFilesAfterCompareSetting",
        ExplainTextKey = "Feature_ClearFilesAfterCompareSetting_Explain",
        SupportedOn = "SupportedOn_Desktop_2_11_100")]
    public static readonly BooleanSetting ClearFilesAfterCompareSetting =
        Ns.Bool("ClearFilesAfterCompareSetting", false, TierScope.AdminManaged);

    /// <summary>
    /// Off by default and created without a tier argument.
    /// </summary>
    public static readonly BooleanSetting PreviewSettingsEnabled =
        Ns.Bool("PreviewSettingsEnabled", false);

    /// <summary>
    /// Off by default, with no tier argument.
    /// </summary>
    public static readonly BooleanSetting EnableLanguageSelectorInViewer =
        Ns.Bool("EnableLanguageSelectorInViewer", false);

    /// <summary>
    /// Off by default, with no tier argument.
    /// </summary>
    public static readonly BooleanSetting ShowLogsButton =
        Ns.Bool("ShowLogsButton", false);

    /// <summary>
    /// The default is written through the Dms namespace because the simple name
    /// ExportInitialDirectoryPolicy here means this field. Admin-managed but with no policy
    /// attribute.
    /// </summary>
    public static readonly EnumSetting<ExportInitialDirectoryPolicy> ExportInitialDirectoryPolicy =
        Ns.Enum<ExportInitialDirectoryPolicy>("ExportInitialDirectoryPolicy", Dms.ExportInitialDirectoryPolicy.None, TierScope.AdminManaged);

    /// <summary>
    /// Admin-managed and off by default.
    /// </summary>
    [ManagedPolicy(Groups = new[] { "DesktopLegal" }, PolicyName = "Desktop_IsLoadLatestDmsPairEnabled",
        Category = "DesktopLegal", PolicyClass = PolicyClass.Both,
        DisplayNameKey = "Feature_IsLoadLatestDmsPairEnabled",
        ExplainTextKey = "Feature_IsLoadLatestDmsPairEnabled_Explain",
        SupportedOn = "SupportedOn_Desktop_2_13_1")]
    public static readonly BooleanSetting IsLoadLatestDmsPairEnabled =
        Ns.Bool("IsLoadLatestDmsPairEnabled", false, TierScope.AdminManaged);

    /// <summary>
    /// Admin-managed and off by default.
    /// </summary>
    [ManagedPolicy(Groups = new[] { "DesktopLegal" }, PolicyName = "Desktop_ImanageAutoLogInEnabled",
        Category = "DesktopLegal", PolicyClass = PolicyClass.Both,
        DisplayNameKey = "Feature_ImanageAutoLogInEnabled",
        ExplainTextKey = "Feature_ImanageAutoLogInEnabled_Explain",
        SupportedOn = "SupportedOn_Desktop_24_7_200")]
    public static readonly BooleanSetting ImanageAutoLogInEnabled =
        Ns.Bool("ImanageAutoLogInEnabled", false, TierScope.AdminManaged);

    /// <summary>
    /// Off by default, with no tier argument.
    /// </summary>
    public static readonly BooleanSetting ShowNativeInOffice =
        Ns.Bool("ShowNativeInOffice", false);

    /// <summary>
    /// An empty default with no tier argument; the string is not parsed here.
    /// </summary>
    public static readonly StringSetting QuickCompare =
        Ns.LoadString("QuickCompare", "");

    /// <summary>
    /// In the Desktop group with presentation data; admin-managed with an empty default.
    /// </summary>
    [ManagedPolicy(Groups = new[] { "Desktop" }, PolicyName = "Desktop_AdminOneClickCompareSuggestion",
        PresentationId = "Feature_AdminOneClickCompareSuggestion",
        Category = "Desktop", PolicyClass = PolicyClass.Both,
        DisplayNameKey = "Feature_AdminOneClickCompareSuggestion",
        ExplainTextKey = "Feature_AdminOneClickCompareSuggestion_Explain",
        PresentationLabelKey = "Feature_AdminOneClickCompareSuggestion_Label",
        SupportedOn = "SupportedOn_Desktop_2_15_300")]
    public static readonly StringSetting AdminOneClickCompareSuggestion =
        Ns.LoadString("AdminOneClickCompareSuggestion", "", TierScope.AdminManaged);

    /// <summary>
    /// Admin-managed and off by default.
    /// </summary>
    [ManagedPolicy(Groups = new[] { "Desktop" }, PolicyName = "Desktop_OneClickExportOptionsEnabled",
        Category = "Desktop", PolicyClass = PolicyClass.Both,
        DisplayNameKey = "Desktop_OneClickExportOptionsEnabled",
        ExplainTextKey = "Desktop_OneClickExportOptionsEnabled_Explain",
        SupportedOn = "SupportedOn_Desktop_2_15_300")]
    public static readonly BooleanSetting OneClickExportOptionsEnabled =
        Ns.Bool("OneClickExportOptionsEnabled", false, TierScope.AdminManaged);

    /// <summary>
    /// Admin-managed and off by default.
    /// </summary>
    [ManagedPolicy(Groups = new[] { "Desktop" }, PolicyName = "Desktop_HideOneClickTab",
        Category = "Desktop", PolicyClass = PolicyClass.Both,
        DisplayNameKey = "Desktop_HideOneClickTab",
        ExplainTextKey = "Desktop_HideOneClickTab_Explain",
        SupportedOn = "SupportedOn_Desktop_2_15_300")]
    public static readonly BooleanSetting HideOneClickTab =
        Ns.Bool("HideOneClickTab", false, TierScope.AdminManaged);
    
    /// <summary>
    /// The default font name is "Arial" and MaxLength is 62, the same limit as the contact info
    /// setting.
    /// </summary>
    [ManagedPolicy(Groups = new[] { "Desktop" }, PolicyName = "Desktop_FreeTextFontSetting",
        PresentationId = "Feature_FreeTextFontSetting",
        Category = "Desktop", PolicyClass = PolicyClass.Both,
        DisplayNameKey = "Feature_FreeTextFontSetting",
        ExplainTextKey = "Feature_FreeTextFontSetting_Explain",
        PresentationLabelKey = "Feature_FreeTextFontSetting_Label",
        MaxLength = 62,
        SupportedOn = "SupportedOn_Desktop_2_15")]
    public static readonly StringSetting FreeTextFontSetting =
        Ns.LoadString("FreeTextFontSetting", "Arial", TierScope.AdminManaged);

    /// <summary>
    /// The first of four admin-managed custom text settings, each with an empty default and
    /// Feature_ presentation and label keys.
    /// </summary>
    [ManagedPolicy(Groups = new[] { "Desktop" }, PolicyName = "Desktop_CustomCompareErrorMessage",
        PresentationId = "Feature_CustomCompareErrorMessage",
        Category = "Desktop", PolicyClass = PolicyClass.Both,
        DisplayNameKey = "Feature_CustomCompareErrorMessage",
        ExplainTextKey = "Feature_CustomCompareErrorMessage_Explain",
        PresentationLabelKey = "Feature_CustomCompareErrorMessage_Label",
        SupportedOn = "SupportedOn_Desktop_2_15_100")]
    public static readonly StringSetting CustomCompareErrorMessage =
        Ns.LoadString("CustomCompareErrorMessage", "", TierScope.AdminManaged);

    /// <summary>
    /// Admin-managed with an empty default, the same shape as the custom error message above.
    /// </summary>
    [ManagedPolicy(Groups = new[] { "Desktop" }, PolicyName = "Desktop_CustomEmailSupportMessage",
        PresentationId = "Feature_CustomEmailSupportMessage",
        Category = "Desktop", PolicyClass = PolicyClass.Both,
        DisplayNameKey = "Feature_CustomEmailSupportMessage",
        ExplainTextKey = "Feature_CustomEmailSupportMessage_Explain",
        PresentationLabelKey = "Feature_CustomEmailSupportMessage_Label",
        SupportedOn = "SupportedOn_Desktop_2_15_200")]
    public static readonly StringSetting CustomEmailSupportMessage =
        Ns.LoadString("CustomEmailSupportMessage", "", TierScope.AdminManaged);
    
    /// <summary>
    /// Admin-managed with an empty default.
    /// </summary>
    [ManagedPolicy(Groups = new[] { "Desktop" }, PolicyName = "Desktop_CustomEmailSubject",
        PresentationId = "Feature_CustomEmailSubject",
        Category = "Desktop", PolicyClass = PolicyClass.Both,
        DisplayNameKey = "Feature_CustomEmailSubject",
        ExplainTextKey = "Feature_CustomEmailSubject_Explain",
        PresentationLabelKey = "Feature_CustomEmailSubject_Label",
        SupportedOn = "SupportedOn_Desktop_24_11_100")]
    public static readonly StringSetting CustomEmailSubject =
        Ns.LoadString("CustomEmailSubject", "", TierScope.AdminManaged);
    
    /// <summary>
    /// Admin-managed with an empty default, the last of the four custom text settings.
    /// </summary>
    [ManagedPolicy(Groups = new[] { "Desktop" }, PolicyName = "Desktop_CustomEmailBody",
        PresentationId = "Feature_CustomEmailBody",
        Category = "Desktop", PolicyClass = PolicyClass.Both,
        DisplayNameKey = "Feature_CustomEmailBody",
        ExplainTextKey = "Feature_CustomEmailBody_Explain",
        PresentationLabelKey = "Feature_CustomEmailBody_Label",
        SupportedOn = "SupportedOn_Desktop_25_10_0")]
    public static readonly StringSetting CustomEmailBody =
        Ns.LoadString("CustomEmailBody", "", TierScope.AdminManaged);

    /// <summary>
    /// The policy name uses the Feature_ prefix; admin-managed and on by default.
    /// </summary>
    [ManagedPolicy(Groups = new[] { "Desktop" }, PolicyName = "Feature_CompareErrorWindowAllowsToEmailLogs",
        Category = "Desktop", PolicyClass = PolicyClass.Both,
        DisplayNameKey = "Feature_CompareErrorWindowAllowsToEmailLogs",
        ExplainTextKey = "Feature_CompareErrorWindowAllowsToEmailLogs_Explain",
        SupportedOn = "SupportedOn_Desktop_2_15_100")]
    public static readonly BooleanSetting CompareErrorWindowAllowsToEmailLogs =
        Ns.Bool("CompareErrorWindowAllowsToEmailLogs", true, TierScope.AdminManaged);
    
    /// <summary>
    /// The key "IsExcelVstoAddInEnabledSetting" adds an Is prefix the field lacks. Admin-managed
    /// and on by default, but unlike the Word and Outlook add-in flags it has no policy attribute.
    /// </summary>
    public static readonly BooleanSetting ExcelVstoAddInEnabledSetting =
        Ns.Bool("IsExcelVstoAddInEnabledSetting", true, TierScope.AdminManaged);

    /// <summary>
    /// Admin-managed and on by default, with no policy attribute.
    /// </summary>
    public static readonly BooleanSetting UploadFileAndMarkAsRelatedNotShowDialogAgainSetting =
        Ns.Bool("UploadFileAndMarkAsRelatedNotShowDialogAgainSetting", true, TierScope.AdminManaged);

    /// <summary>
    /// Off by default, with no tier argument.
    /// </summary>
    public static readonly BooleanSetting NotShowWarningBeforeAppExit =
        Ns.Bool("NotShowWarningBeforeAppExit", false);

    /// <summary>
    /// In the Desktop group, with display and explanation keys using the Desktop_ prefix;
    /// admin-managed and off by default.
    /// </summary>
    [ManagedPolicy(Groups = new[] { "Desktop" }, PolicyName = "Desktop_NotShowWelcomeBalloonNotification",
        Category = "Desktop", PolicyClass = PolicyClass.Both,
        DisplayNameKey = "Desktop_NotShowWelcomeBalloonNotification",
        ExplainTextKey = "Desktop_NotShowWelcomeBalloonNotification_Explain",
        SupportedOn = "SupportedOn_Desktop_24_10")]
    public static readonly BooleanSetting NotShowWelcomeBalloonNotification =
        Ns.Bool("NotShowWelcomeBalloonNotification", false, TierScope.AdminManaged);

    /// <summary>
    /// In the DesktopLegal group; admin-managed and off by default.
    /// </summary>
    [ManagedPolicy(Groups = new[] { "DesktopLegal" }, PolicyName = "Desktop_NotShowWarningBeforeBulkCompareWindowClose",
        Category = "DesktopLegal", PolicyClass = PolicyClass.Both,
        DisplayNameKey = "Feature_NotShowWarningBeforeBulkCompareWindowClose",
        ExplainTextKey = "Feature_NotShowWarningBeforeBulkCompareWindowClose_Explain",
        SupportedOn = "SupportedOn_Desktop_25_4_0")]
    public static readonly BooleanSetting NotShowWarningBeforeBulkCompareWindowClose =
        Ns.Bool("NotShowWarningBeforeBulkCompareWindowClose", false, TierScope.AdminManaged);

    /// <summary>
    /// An empty default with no tier argument; no path check is made here.
    /// </summary>
    public static readonly StringSetting QuickCompareQuickLocalSaveLocation =
        Ns.LoadString("QuickCompareQuickLocalSaveLocation", "");

    /// <summary>
    /// Off by default, with no tier argument.
    /// </summary>
    public static readonly BooleanSetting QuickCompareQuickSaveOpenLocation =
        Ns.Bool("QuickCompareQuickSaveOpenLocation", false);

    /// <summary>
    /// The default ShowExpanded is written with the full namespace path because the simple name
    /// CompareWindowSummaryPolicy here means this field.
    /// </summary>
    public static readonly EnumSetting<CompareWindowSummaryPolicy> CompareWindowSummaryPolicy =
        Ns.Enum<CompareWindowSummaryPolicy>("CompareWindowSummaryPolicy", Lornetec.CompareTool.Configuration.CompareWindowSummaryPolicy.ShowExpanded, TierScope.AdminManaged);

    /// <summary>
    /// Here the field name differs from the enum name, so
    /// DmsPreviousVersionStrategy.ImmediatePrevious needs no qualification.
    /// </summary>
    public static readonly EnumSetting<DmsPreviousVersionStrategy> DmsVersionSelectionStrategy =
        Ns.Enum<DmsPreviousVersionStrategy>("DmsVersionSelectionStrategy", DmsPreviousVersionStrategy.ImmediatePrevious, TierScope.AdminManaged);

    /// <summary>
    /// Three item keys, Default, Process and Thread, with TaskRunnerTypeOption.Default as the
    /// default value; this is the only policy in the class that sets EnumRequired, and it sets it
    /// to false.
    /// </summary>
    [ManagedPolicy(Groups = new[] { "Desktop" }, PolicyName = "Desktop_TaskRunnerType",
        PresentationId = "Desktop_TaskRunnerType",
        Category = "Desktop", PolicyClass = PolicyClass.Both,
        DisplayNameKey = "Desktop_TaskRunnerType",
        ExplainTextKey = "Desktop_TaskRunnerType_Explain",
        PresentationLabelKey = "Desktop_TaskRunnerType_Label",
        EnumItemKeys = new[] { "Desktop_TaskRunnerType_Default", "Desktop_TaskRunnerType_Process", "Desktop_TaskRunnerType_Thread" },
        EnumRequired = false,
        SupportedOn = "SupportedOn_Desktop_25_8")]
    public static readonly EnumSetting<TaskRunnerTypeOption> TaskRunnerType =
        Ns.Enum<TaskRunnerTypeOption>("TaskRunnerType", TaskRunnerTypeOption.Default, TierScope.AdminManaged);

    /// <summary>
    /// The main window group: remember-maximized on, state "Normal", and width and height with a
    /// default of 0.
    /// </summary>
    public static readonly BooleanSetting MainWindowRememberMaximized =
        Ns.Bool("MainWindowRememberMaximized", true);

    /// <summary>
    /// Held as a string with default "Normal"; no conversion to a window state type is done here.
    /// </summary>
    public static readonly StringSetting MainWindowState =
        Ns.LoadString("MainWindowState", "Normal");

    /// <summary>
    /// Integer settings come from Ns.LoadInt and are declared with the telemetry-bearing type; the
    /// default is 0.
    /// </summary>
    public static readonly IntegerSettingInstanceWithTelemetry MainWindowWidth =
        Ns.LoadInt("MainWindowWidth", 0);

    /// <summary>
    /// Default 0, the same as the width.
    /// </summary>
    public static readonly IntegerSettingInstanceWithTelemetry MainWindowHeight =
        Ns.LoadInt("MainWindowHeight", 0);

    /// <summary>
    /// The compare selector window group: remember-maximized off, state "Normal", and a width of
    /// 700 by a height of 400.
    /// </summary>
    public static readonly BooleanSetting CompareSelectorWindowRememberMaximized =
        Ns.Bool("CompareSelectorWindowRememberMaximized", false);

    /// <summary>
    /// A string with default "Normal", like the main window state.
    /// </summary>
    public static readonly StringSetting CompareSelectorWindowState =
        Ns.LoadString("CompareSelectorWindowState", "Normal");

    /// <summary>
    /// The default width is 700.
    /// </summary>
    public static readonly IntegerSettingInstanceWithTelemetry CompareSelectorWindowWidth =
        Ns.LoadInt("CompareSelectorWindowWidth", 700);

    /// <summary>
    /// The default height is 400.
    /// </summary>
    public static readonly IntegerSettingInstanceWithTelemetry CompareSelectorWindowHeight =
        Ns.LoadInt("CompareSelectorWindowHeight", 400);

    /// <summary>
    /// In the Desktop group; admin-managed with an empty default.
    /// </summary>
    [ManagedPolicy(Groups = new[] { "Desktop" }, PolicyName = "Desktop_OrganizationIdentifier",
        PresentationId = "Feature_OrganizationIdentifier",
        Category = "Desktop", PolicyClass = PolicyClass.Both,
        DisplayNameKey = "Feature_OrganizationIdentifier",
        ExplainTextKey = "Feature_OrganizationIdentifier_Explain",
        PresentationLabelKey = "Feature_OrganizationIdentifier_Label",
        SupportedOn = "SupportedOn_Desktop_25_9_0")]
    public static readonly StringSetting OrganizationIdentifier =
        Ns.LoadString("OrganizationIdentifier", "", TierScope.AdminManaged);

    /// <summary>
    /// The policy name uses the Feature_ prefix; admin-managed and off by default.
    /// </summary>
    [ManagedPolicy(Groups = new[] { "Desktop" }, PolicyName = "Feature_OpenComparisonInNewTab",
        Category = "Desktop", PolicyClass = PolicyClass.Both,
        DisplayNameKey = "Feature_OpenComparisonInNewTab",
        ExplainTextKey = "Feature_OpenComparisonInNewTab_Explain",
        SupportedOn = "SupportedOn_Desktop_25_10_0")]
    public static readonly BooleanSetting OpenComparisonInNewTab =
        Ns.Bool("OpenComparisonInNewTab", false, TierScope.AdminManaged);

    /// <summary>
    /// Off by default, with no tier argument.
    /// </summary>
    public static readonly BooleanSetting UsePortableCompareSelector =
        Ns.Bool("UsePortableCompareSelector", false);
    
    /// <summary>
    /// Off by default, with no tier argument.
    /// </summary>
    public static readonly BooleanSetting UseCompareSelectorInWindow =
        Ns.Bool("UseCompareSelectorInWindow", false);

    /// <summary>
    /// Off by default, with no tier argument.
    /// </summary>
    public static readonly BooleanSetting ShowOpenCompareSelectorInWindow =
        Ns.Bool("ShowOpenCompareSelectorInWindow", false);

    /// <summary>
    /// On by default, with no tier argument.
    /// </summary>
    public static readonly BooleanSetting PreserveWordCommentsInPdfConversion =
        Ns.Bool("PreserveWordCommentsInPdfConversion", true);

    /// <summary>
    /// Admin-managed and on by default, with no policy attribute.
    /// </summary>
    public static readonly BooleanSetting StripPdfLineNumbersGlobal =
        Ns.Bool("StripPdfLineNumbersGlobal", true, TierScope.AdminManaged);

    /// <summary>
    /// Delegates to the namespace. Reading Ns triggers type initialization first, which runs every
    /// field initializer above, so all the settings exist by the time Export runs. The values are
    /// typed as nullable objects.
    /// </summary>
    public static IDictionary<string, object?> Export() => Ns.Export();
    /// <summary>
    /// Reads the same Ns instance as Export; the two methods are separate calls, so each result
    /// reflects the namespace at the moment of its own call.
    /// </summary>
    public static IEnumerable<string> GetEnforcedKeysForExport() => Ns.GetEnforcedKeys();
}
