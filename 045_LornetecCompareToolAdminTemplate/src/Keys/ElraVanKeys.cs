/*
 * Defines string keys for one settings area. Each setting name has a matching _Explain key, each
 * choice gets its own suffixed key, and some settings also have a _Label key. Values come from
 * nameof, so each string equals its constant's identifier; Desktop is the one exception, a literal
 * that happens to match. Because the strings are compile-time constants, they are copied into any
 * assembly that reads them, so changing one means rebuilding those callers too.
 */
namespace Lornetec.CompareTool.AdminTemplates.Keys;

/// <summary>
/// A static class holding only const fields, so it has no state, no initialization order and
/// nothing to construct.
/// </summary>
public static class ElraVanKeys
{
    /// <summary>
    /// A plain literal rather than nameof, so renaming this constant leaves its value "Desktop"
    /// unchanged. Every other key here takes the new name as its value when renamed.
    /// </summary>
    public const string Desktop = "Desktop";

    /// <summary>
    /// The digits after SupportedOn_Desktop_ are only part of the key text, so nothing here parses
    /// or orders them; an ordinal sort of these strings puts 2_10 before 2_3.
    /// </summary>
    public const string SupportedOn_Desktop_2_1 = nameof(SupportedOn_Desktop_2_1);
    public const string SupportedOn_Desktop_2_3 = nameof(SupportedOn_Desktop_2_3);
    public const string SupportedOn_Desktop_2_8 = nameof(SupportedOn_Desktop_2_8);
    public const string SupportedOn_Desktop_2_10 = nameof(SupportedOn_Desktop_2_10);
    public const string SupportedOn_Desktop_2_11_100 = nameof(SupportedOn_Desktop_2_11_100);
    public const string SupportedOn_Desktop_2_12_200 = nameof(SupportedOn_Desktop_2_12_200);
    public const string SupportedOn_Desktop_2_13 = nameof(SupportedOn_Desktop_2_13);
    public const string SupportedOn_Desktop_2_13_1 = nameof(SupportedOn_Desktop_2_13_1);
    public const string SupportedOn_Desktop_2_14 = nameof(SupportedOn_Desktop_2_14);
    public const string SupportedOn_Desktop_2_15 = nameof(SupportedOn_Desktop_2_15);
    public const string SupportedOn_Desktop_2_15_100 = nameof(SupportedOn_Desktop_2_15_100);
    public const string SupportedOn_Desktop_2_15_200 = nameof(SupportedOn_Desktop_2_15_200);
    public const string SupportedOn_Desktop_2_15_300 = nameof(SupportedOn_Desktop_2_15_300);
    public const string SupportedOn_Desktop_24_10 = nameof(SupportedOn_Desktop_24_10);
    public const string SupportedOn_Desktop_24_11 = nameof(SupportedOn_Desktop_24_11);
    public const string SupportedOn_Desktop_24_11_100 = nameof(SupportedOn_Desktop_24_11_100);
    /// <summary>
    /// From here on, version keys carry three numeric parts, such as 25_2_0, while earlier ones use
    /// two or three parts. A lookup must use the exact form, since 25_2 and 25_2_0 would be
    /// different strings.
    /// </summary>
    public const string SupportedOn_Desktop_25_2_0 = nameof(SupportedOn_Desktop_25_2_0);
    public const string SupportedOn_Desktop_25_3_0 = nameof(SupportedOn_Desktop_25_3_0);
    public const string SupportedOn_Desktop_25_4_0 = nameof(SupportedOn_Desktop_25_4_0);
    public const string SupportedOn_Desktop_25_8_0 = nameof(SupportedOn_Desktop_25_8_0);
    public const string SupportedOn_Desktop_25_9_0 = nameof(SupportedOn_Desktop_25_9_0);
    public const string SupportedOn_Desktop_25_10_0 = nameof(SupportedOn_Desktop_25_10_0);
    public const string SupportedOn_Desktop_26_1_0 = nameof(SupportedOn_Desktop_26_1_0);
    public const string SupportedOn_Desktop_26_6_0 = nameof(SupportedOn_Desktop_26_6_0);

    /// <summary>
    /// Each setting has the same shape: a base key plus the same name with _Explain appended, so an
    /// explanation key can be matched to its setting by removing that suffix.
    /// </summary>
    public const string Desktop_ProductKey = nameof(Desktop_ProductKey);
    public const string Desktop_ProductKey_Explain = nameof(Desktop_ProductKey_Explain);

    /// <summary>
    /// The lower-case s in sendExceptionReports is part of the key. ResourceManager lookups are
    /// case-sensitive unless IgnoreCase is set, so a resource entry spelled SendExceptionReports
    /// would not match.
    /// </summary>
    public const string Desktop_sendExceptionReports = nameof(Desktop_sendExceptionReports);
    public const string Desktop_sendExceptionReports_Explain = nameof(Desktop_sendExceptionReports_Explain);
    /// <summary>
    /// Choice keys reuse the setting name plus a choice suffix. This setting has two choices,
    /// AlwaysSend and NeverSend, each a separate string.
    /// </summary>
    public const string Desktop_sendExceptionReports_AlwaysSend = nameof(Desktop_sendExceptionReports_AlwaysSend);
    public const string Desktop_sendExceptionReports_NeverSend = nameof(Desktop_sendExceptionReports_NeverSend);

    public const string Desktop_WordApplicationInstancePolicy = nameof(Desktop_WordApplicationInstancePolicy);
    public const string Desktop_WordApplicationInstancePolicy_Explain = nameof(Desktop_WordApplicationInstancePolicy_Explain);
    public const string Desktop_WordApplicationInstancePolicy_MultipleInstance = nameof(Desktop_WordApplicationInstancePolicy_MultipleInstance);
    public const string Desktop_WordApplicationInstancePolicy_SingleInstance = nameof(Desktop_WordApplicationInstancePolicy_SingleInstance);

    /// <summary>
    /// This setting has three choice keys where the settings above have two. Only the number of
    /// constants after the base name sets how many choices there are; nothing enforces a fixed set.
    /// </summary>
    public const string Desktop_CompareWindowSummaryPolicy = nameof(Desktop_CompareWindowSummaryPolicy);
    public const string Desktop_CompareWindowSummaryPolicy_Explain = nameof(Desktop_CompareWindowSummaryPolicy_Explain);
    public const string Desktop_CompareWindowSummaryPolicy_ShowCollapsed = nameof(Desktop_CompareWindowSummaryPolicy_ShowCollapsed);
    public const string Desktop_CompareWindowSummaryPolicy_Hidden = nameof(Desktop_CompareWindowSummaryPolicy_Hidden);
    public const string Desktop_CompareWindowSummaryPolicy_ShowExpanded = nameof(Desktop_CompareWindowSummaryPolicy_ShowExpanded);

    /// <summary>
    /// Feature_ and Desktop_ prefixes are mixed within this block, and the prefix is only text in
    /// the key, so grouping by prefix would split these neighbouring settings.
    /// </summary>
    public const string Feature_FreeTextFontSetting = nameof(Feature_FreeTextFontSetting);
    public const string Feature_FreeTextFontSetting_Explain = nameof(Feature_FreeTextFontSetting_Explain);
    public const string Feature_CustomCompareErrorMessage = nameof(Feature_CustomCompareErrorMessage);
    public const string Feature_CustomCompareErrorMessage_Explain = nameof(Feature_CustomCompareErrorMessage_Explain);
    public const string Feature_CustomEmailSupportMessage = nameof(Feature_CustomEmailSupportMessage);
    public const string Feature_CustomEmailSupportMessage_Explain = nameof(Feature_CustomEmailSupportMessage_Explain);
    public const string Feature_CustomEmailSubject = nameof(Feature_CustomEmailSubject);
    public const string Feature_CustomEmailSubject_Explain = nameof(Feature_CustomEmailSubject_Explain);
    public const string Feature_CustomEmailBody = nameof(Feature_CustomEmailBody);
    public const string Feature_CustomEmailBody_Explain = nameof(Feature_CustomEmailBody_Explain);
    public const string Feature_ClearFilesAfterCompareSetting = nameof(Feature_ClearFilesAfterCompareSetting);
    public const string Feature_ClearFilesAfterCompareSetting_Explain = nameof(Feature_ClearFilesAfterCompareSetting_Explain);
    public const string Feature_OpenComparisonInNewTab = nameof(Feature_OpenComparisonInNewTab);
    public const string Feature_OpenComparisonInNewTab_Explain = nameof(Feature_OpenComparisonInNewTab_Explain);
    public const string Desktop_OneClickExportOptionsEnabled = nameof(Desktop_OneClickExportOptionsEnabled);
    public const string Desktop_OneClickExportOptionsEnabled_Explain = nameof(Desktop_OneClickExportOptionsEnabled_Explain);
    public const string Feature_AdminOneClickCompareSuggestion = nameof(Feature_AdminOneClickCompareSuggestion);
    public const string Feature_AdminOneClickCompareSuggestion_Explain = nameof(Feature_AdminOneClickCompareSuggestion_Explain);
    public const string Desktop_HideOneClickTab = nameof(Desktop_HideOneClickTab);
    public const string Desktop_HideOneClickTab_Explain = nameof(Desktop_HideOneClickTab_Explain);
    public const string Desktop_SendStatistics = nameof(Desktop_SendStatistics);
    public const string Desktop_SendStatistics_Explain = nameof(Desktop_SendStatistics_Explain);
    public const string Desktop_HeaderFooterEnabled = nameof(Desktop_HeaderFooterEnabled);
    public const string Desktop_HeaderFooterEnabled_Explain = nameof(Desktop_HeaderFooterEnabled_Explain);
    public const string Desktop_PreserveWordCommentsInPdfConversion = nameof(Desktop_PreserveWordCommentsInPdfConversion);
    public const string Desktop_PreserveWordCommentsInPdfConversion_Explain = nameof(Desktop_PreserveWordCommentsInPdfConversion_Explain);
    /// <summary>
    /// The key starts with a lower-case word, wereTermsAndConditionsAccepted, which must match the
    /// resource entry exactly.
    /// </summary>
    public const string Desktop_wereTermsAndConditionsAccepted = nameof(Desktop_wereTermsAndConditionsAccepted);
    public const string Desktop_wereTermsAndConditionsAccepted_Explain = nameof(Desktop_wereTermsAndConditionsAccepted_Explain);
    public const string Feature_CompareErrorWindowAllowsToEmailLogs = nameof(Feature_CompareErrorWindowAllowsToEmailLogs);
    public const string Feature_CompareErrorWindowAllowsToEmailLogs_Explain = nameof(Feature_CompareErrorWindowAllowsToEmailLogs_Explain);
    public const string Desktop_AutomaticUpdatesEnabled = nameof(Desktop_AutomaticUpdatesEnabled);
    public const string Desktop_AutomaticUpdatesEnabled_Explain = nameof(Desktop_AutomaticUpdatesEnabled_Explain);
    public const string Desktop_NotShowWelcomeBalloonNotification = nameof(Desktop_NotShowWelcomeBalloonNotification);
    public const string Desktop_NotShowWelcomeBalloonNotification_Explain = nameof(Desktop_NotShowWelcomeBalloonNotification_Explain);

    /// <summary>
    /// These three choice keys come before their base key Desktop_StartOnStartupOption. Const
    /// fields have no initialization order, so placing them first does not change their values.
    /// </summary>
    public const string Desktop_StartOnStartupOption_Start = nameof(Desktop_StartOnStartupOption_Start);
    public const string Desktop_StartOnStartupOption_NotStart = nameof(Desktop_StartOnStartupOption_NotStart);
    public const string Desktop_StartOnStartupOption_SilentStart = nameof(Desktop_StartOnStartupOption_SilentStart);

    public const string Desktop_StartOnStartupOption = nameof(Desktop_StartOnStartupOption);
    public const string Desktop_StartOnStartupOption_Explain = nameof(Desktop_StartOnStartupOption_Explain);

    /// <summary>
    /// This setting has its own Default choice. The PDF setting below adds a fourth choice, so the
    /// two engine settings do not share one set of choice keys.
    /// </summary>
    public const string Desktop_DocxConversionEngine_Default = nameof(Desktop_DocxConversionEngine_Default);
    public const string Desktop_DocxConversionEngine_Office = nameof(Desktop_DocxConversionEngine_Office);
    public const string Desktop_DocxConversionEngine_Internal = nameof(Desktop_DocxConversionEngine_Internal);
    public const string Desktop_DocxConversionEngine = nameof(Desktop_DocxConversionEngine);
    public const string Desktop_DocxConversionEngine_Explain = nameof(Desktop_DocxConversionEngine_Explain);

    public const string Desktop_PdfToDocxConversionEngine_Default = nameof(Desktop_PdfToDocxConversionEngine_Default);
    public const string Desktop_PdfToDocxConversionEngine_Office = nameof(Desktop_PdfToDocxConversionEngine_Office);
    public const string Desktop_PdfToDocxConversionEngine_Internal = nameof(Desktop_PdfToDocxConversionEngine_Internal);
    public const string Desktop_PdfToDocxConversionEngine_Apryse = nameof(Desktop_PdfToDocxConversionEngine_Apryse);
    public const string Desktop_PdfToDocxConversionEngine = nameof(Desktop_PdfToDocxConversionEngine);
    public const string Desktop_PdfToDocxConversionEngine_Explain = nameof(Desktop_PdfToDocxConversionEngine_Explain);

    /// <summary>
    /// The same pattern again: Default, Process and Thread choices, then the base key and its
    /// _Explain key.
    /// </summary>
    public const string Desktop_TaskRunnerType_Default = nameof(Desktop_TaskRunnerType_Default);
    public const string Desktop_TaskRunnerType_Process = nameof(Desktop_TaskRunnerType_Process);
    public const string Desktop_TaskRunnerType_Thread = nameof(Desktop_TaskRunnerType_Thread);
    public const string Desktop_TaskRunnerType = nameof(Desktop_TaskRunnerType);
    public const string Desktop_TaskRunnerType_Explain = nameof(Desktop_TaskRunnerType_Explain);
    
    /// <summary>
    /// Shaped like the Feature_ settings above: a base key and an _Explain key here, with its
    /// _Label key further down.
    /// </summary>
    public const string Feature_OrganizationIdentifier = nameof(Feature_OrganizationIdentifier);
    public const string Feature_OrganizationIdentifier_Explain = nameof(Feature_OrganizationIdentifier_Explain);

    /// <summary>
    /// These two-part version keys sit beside SupportedOn_Desktop_25_8_0 and
    /// SupportedOn_Desktop_25_9_0 above but are distinct strings, so each form needs its own
    /// resource entry, or GetString returns null for it.
    /// </summary>
    public const string SupportedOn_Desktop_25_8 = nameof(SupportedOn_Desktop_25_8);
    public const string SupportedOn_Desktop_25_9 = nameof(SupportedOn_Desktop_25_9);

    // Labels
    public const string Desktop_ProductKey_Label = nameof(Desktop_ProductKey_Label);
    /// <summary>
    /// Label keys exist only for the settings listed here. Desktop_SendStatistics and
    /// Desktop_HeaderFooterEnabled, for example, have no _Label constant, so building a label key
    /// as base name plus _Label would name a key this class does not define.
    /// </summary>
    public const string Feature_FreeTextFontSetting_Label = nameof(Feature_FreeTextFontSetting_Label);
    public const string Feature_CustomCompareErrorMessage_Label = nameof(Feature_CustomCompareErrorMessage_Label);
    public const string Feature_CustomEmailSupportMessage_Label = nameof(Feature_CustomEmailSupportMessage_Label);
    public const string Feature_CustomEmailSubject_Label = nameof(Feature_CustomEmailSubject_Label);
    public const string Feature_CustomEmailBody_Label = nameof(Feature_CustomEmailBody_Label);
    public const string Feature_AdminOneClickCompareSuggestion_Label = nameof(Feature_AdminOneClickCompareSuggestion_Label);
    public const string Feature_OrganizationIdentifier_Label = nameof(Feature_OrganizationIdentifier_Label);
    /// <summary>
    /// Each setting that has choice keys above also has a label here, from sendExceptionReports
    /// through TaskRunnerType, and the same lower-case s is kept.
    /// </summary>
    public const string Desktop_sendExceptionReports_Label = nameof(Desktop_sendExceptionReports_Label);
    public const string Desktop_WordApplicationInstancePolicy_Label = nameof(Desktop_WordApplicationInstancePolicy_Label);
    public const string Desktop_CompareWindowSummaryPolicy_Label = nameof(Desktop_CompareWindowSummaryPolicy_Label);
    public const string Desktop_StartOnStartupOption_Label = nameof(Desktop_StartOnStartupOption_Label);
    public const string Desktop_DocxConversionEngine_Label = nameof(Desktop_DocxConversionEngine_Label);
    public const string Desktop_PdfToDocxConversionEngine_Label = nameof(Desktop_PdfToDocxConversionEngine_Label);
    public const string Desktop_TaskRunnerType_Label = nameof(Desktop_TaskRunnerType_Label);
}
