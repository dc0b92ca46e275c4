/*
 * Supplies string constants used as lookup keys for entries, and each value is spelled exactly
 * like its own field name. Keys come in families: a base key for a setting, the same text with
 * "_Explain", often one with "_Label", and, for settings with a fixed set of choices, one key per
 * choice. Because the fields are const, their values are copied into calling code at compile time,
 * so changing a value means rebuilding every assembly that references it. Renaming a field alone
 * does not change its value. The class holds no state and needs no call order.
 */
namespace Lornetec.Sweeper.Culture.Keys;

/// <summary>
/// In-code keys for <see cref="AdminTemplates"/> entries.
/// </summary>
public static class AdminTemplatesKeys
{
    /// <summary>
    /// The category key stands alone, with no "_Explain" or "_Label" partner, unlike the setting
    /// keys below.
    /// </summary>
    public const string Category_ZaldeRex = "Category_ZaldeRex";

    /// <summary>
    /// The four SupportedOn keys have digit groups in their text and no suffixed partners. A lookup
    /// compares the whole string, so "26_06_100", with its leading zero, and "26_9_2", without one,
    /// must be kept exactly as written.
    /// </summary>
    public const string SupportedOn_ZaldeRex_1_0 = "SupportedOn_ZaldeRex_1_0";

    public const string SupportedOn_ZaldeRex_26_06_100 = "SupportedOn_ZaldeRex_26_06_100";

    public const string SupportedOn_ZaldeRex_26_9_2 = "SupportedOn_ZaldeRex_26_9_2";

    public const string SupportedOn_ZaldeRex_26_10_1 = "SupportedOn_ZaldeRex_26_10_1";

    /// <summary>
    /// Each value is written out in full rather than built from the base key. Renaming a setting
    /// therefore means editing the base key and each of its suffixed keys by hand, here three keys.
    /// </summary>
    public const string ZaldeRex_AdminProfileCollection = "ZaldeRex_AdminProfileCollection";

    public const string ZaldeRex_AdminProfileCollection_Explain = "ZaldeRex_AdminProfileCollection_Explain";

    public const string ZaldeRex_AdminProfileCollection_Label = "ZaldeRex_AdminProfileCollection_Label";

    public const string ZaldeRex_EnforcedCleaningRules = "ZaldeRex_EnforcedCleaningRules";

    public const string ZaldeRex_EnforcedCleaningRules_Explain = "ZaldeRex_EnforcedCleaningRules_Explain";

    public const string ZaldeRex_EnforcedCleaningRules_Label = "ZaldeRex_EnforcedCleaningRules_Label";

    public const string ZaldeRex_HttpListenerPort = "ZaldeRex_HttpListenerPort";

    public const string ZaldeRex_HttpListenerPort_Explain = "ZaldeRex_HttpListenerPort_Explain";

    public const string ZaldeRex_HttpListenerPort_Label = "ZaldeRex_HttpListenerPort_Label";

    public const string ZaldeRex_CustomEmailSubject = "ZaldeRex_CustomEmailSubject";

    public const string ZaldeRex_CustomEmailSubject_Explain = "ZaldeRex_CustomEmailSubject_Explain";

    public const string ZaldeRex_CustomEmailSubject_Label = "ZaldeRex_CustomEmailSubject_Label";

    public const string ZaldeRex_CustomEmailBody = "ZaldeRex_CustomEmailBody";

    public const string ZaldeRex_CustomEmailBody_Explain = "ZaldeRex_CustomEmailBody_Explain";

    public const string ZaldeRex_CustomEmailBody_Label = "ZaldeRex_CustomEmailBody_Label";

    /// <summary>
    /// This family has six keys: the base, "_Explain", "_Label", and one key for each of the three
    /// choices None, List and Table that follow.
    /// </summary>
    public const string ZaldeRex_EmailAttachmentSummary = "ZaldeRex_EmailAttachmentSummary";

    public const string ZaldeRex_EmailAttachmentSummary_Explain = "ZaldeRex_EmailAttachmentSummary_Explain";

    public const string ZaldeRex_EmailAttachmentSummary_Label = "ZaldeRex_EmailAttachmentSummary_Label";

    public const string ZaldeRex_EmailAttachmentSummary_None = "ZaldeRex_EmailAttachmentSummary_None";

    public const string ZaldeRex_EmailAttachmentSummary_List = "ZaldeRex_EmailAttachmentSummary_List";

    public const string ZaldeRex_EmailAttachmentSummary_Table = "ZaldeRex_EmailAttachmentSummary_Table";

    /// <summary>
    /// The settings from here through IncludePageNumbers have only a base key and an "_Explain"
    /// key, with no "_Label".
    /// </summary>
    public const string ZaldeRex_IncludeIndex = "ZaldeRex_IncludeIndex";

    public const string ZaldeRex_IncludeIndex_Explain = "ZaldeRex_IncludeIndex_Explain";

    public const string ZaldeRex_IncludeBookmarks = "ZaldeRex_IncludeBookmarks";

    public const string ZaldeRex_IncludeBookmarks_Explain = "ZaldeRex_IncludeBookmarks_Explain";

    public const string ZaldeRex_IncludePageNumbers = "ZaldeRex_IncludePageNumbers";

    public const string ZaldeRex_IncludePageNumbers_Explain = "ZaldeRex_IncludePageNumbers_Explain";

    /// <summary>
    /// PageNumberFormat has a label but no choice keys, unlike PageNumberPosition just below.
    /// </summary>
    public const string ZaldeRex_PageNumberFormat = "ZaldeRex_PageNumberFormat";

    public const string ZaldeRex_PageNumberFormat_Explain = "ZaldeRex_PageNumberFormat_Explain";

    public const string ZaldeRex_PageNumberFormat_Label = "ZaldeRex_PageNumberFormat_Label";

    /// <summary>
    /// PageNumberPosition has five keys: the base, "_Explain", "_Label", and the three choices
    /// Left, Center and Right.
    /// </summary>
    public const string ZaldeRex_PageNumberPosition = "ZaldeRex_PageNumberPosition";

    public const string ZaldeRex_PageNumberPosition_Explain = "ZaldeRex_PageNumberPosition_Explain";

    public const string ZaldeRex_PageNumberPosition_Label = "ZaldeRex_PageNumberPosition_Label";

    /// <summary>
    /// Each choice key appends the choice name to the full base key, for example
    /// "ZaldeRex_PageNumberPosition" plus "_Left".
    /// </summary>
    public const string ZaldeRex_PageNumberPosition_Left = "ZaldeRex_PageNumberPosition_Left";

    public const string ZaldeRex_PageNumberPosition_Center = "ZaldeRex_PageNumberPosition_Center";

    public const string ZaldeRex_PageNumberPosition_Right = "ZaldeRex_PageNumberPosition_Right";

    /// <summary>
    /// SendStatistics and SendErrorReports each pair a base key with an "_Explain" key only.
    /// </summary>
    public const string ZaldeRex_SendStatistics = "ZaldeRex_SendStatistics";

    public const string ZaldeRex_SendStatistics_Explain = "ZaldeRex_SendStatistics_Explain";

    public const string ZaldeRex_SendErrorReports = "ZaldeRex_SendErrorReports";

    public const string ZaldeRex_SendErrorReports_Explain = "ZaldeRex_SendErrorReports_Explain";

    /// <summary>
    /// OrganizationIdentifier is a full three-key family with a label.
    /// </summary>
    public const string ZaldeRex_OrganizationIdentifier = "ZaldeRex_OrganizationIdentifier";

    public const string ZaldeRex_OrganizationIdentifier_Explain = "ZaldeRex_OrganizationIdentifier_Explain";

    public const string ZaldeRex_OrganizationIdentifier_Label = "ZaldeRex_OrganizationIdentifier_Label";

    /// <summary>
    /// Here "Imanage" is joined directly to the following word, whereas the keys further down use
    /// an "Imanage_" segment. "ZaldeRex_ImanageUseSystemBrowser" and "ZaldeRex_Imanage_Enabled" are
    /// therefore unrelated strings, and neither prefix matches the other.
    /// </summary>
    public const string ZaldeRex_ImanageUseSystemBrowser = "ZaldeRex_ImanageUseSystemBrowser";

    public const string ZaldeRex_ImanageUseSystemBrowser_Explain = "ZaldeRex_ImanageUseSystemBrowser_Explain";

    public const string ZaldeRex_ImanageSkipSystemBrowserConfirm = "ZaldeRex_ImanageSkipSystemBrowserConfirm";

    public const string ZaldeRex_ImanageSkipSystemBrowserConfirm_Explain = "ZaldeRex_ImanageSkipSystemBrowserConfirm_Explain";

    /// <summary>
    /// DomainRulesJson and AddInSettingsJson are ordinary three-key families. "Json" is only part
    /// of the key text.
    /// </summary>
    public const string ZaldeRex_DomainRulesJson = "ZaldeRex_DomainRulesJson";

    public const string ZaldeRex_DomainRulesJson_Explain = "ZaldeRex_DomainRulesJson_Explain";

    public const string ZaldeRex_DomainRulesJson_Label = "ZaldeRex_DomainRulesJson_Label";

    public const string ZaldeRex_AddInSettingsJson = "ZaldeRex_AddInSettingsJson";

    public const string ZaldeRex_AddInSettingsJson_Explain = "ZaldeRex_AddInSettingsJson_Explain";

    public const string ZaldeRex_AddInSettingsJson_Label = "ZaldeRex_AddInSettingsJson_Label";

    /// <summary>
    /// The "AddIn_" segment is part of each string, so "ZaldeRex_AddIn_AttachmentSummaryFormat"
    /// further down does not collide with "ZaldeRex_EmailAttachmentSummary" above.
    /// </summary>
    public const string ZaldeRex_AddIn_NoRecipientsProfileId = "ZaldeRex_AddIn_NoRecipientsProfileId";

    public const string ZaldeRex_AddIn_NoRecipientsProfileId_Explain = "ZaldeRex_AddIn_NoRecipientsProfileId_Explain";

    public const string ZaldeRex_AddIn_NoRecipientsProfileId_Label = "ZaldeRex_AddIn_NoRecipientsProfileId_Label";

    /// <summary>
    /// The three SendGate settings each have a base, an "_Explain" and a "_Label" key, giving nine
    /// constants from here through TrackedChangesDetected.
    /// </summary>
    public const string ZaldeRex_AddIn_SendGateNotFinishedCleaning = "ZaldeRex_AddIn_SendGateNotFinishedCleaning";

    public const string ZaldeRex_AddIn_SendGateNotFinishedCleaning_Explain = "ZaldeRex_AddIn_SendGateNotFinishedCleaning_Explain";

    public const string ZaldeRex_AddIn_SendGateNotFinishedCleaning_Label = "ZaldeRex_AddIn_SendGateNotFinishedCleaning_Label";

    public const string ZaldeRex_AddIn_SendGateUnsupportedFile = "ZaldeRex_AddIn_SendGateUnsupportedFile";

    public const string ZaldeRex_AddIn_SendGateUnsupportedFile_Explain = "ZaldeRex_AddIn_SendGateUnsupportedFile_Explain";

    public const string ZaldeRex_AddIn_SendGateUnsupportedFile_Label = "ZaldeRex_AddIn_SendGateUnsupportedFile_Label";

    public const string ZaldeRex_AddIn_SendGateTrackedChangesDetected = "ZaldeRex_AddIn_SendGateTrackedChangesDetected";

    public const string ZaldeRex_AddIn_SendGateTrackedChangesDetected_Explain = "ZaldeRex_AddIn_SendGateTrackedChangesDetected_Explain";

    public const string ZaldeRex_AddIn_SendGateTrackedChangesDetected_Label = "ZaldeRex_AddIn_SendGateTrackedChangesDetected_Label";

    /// <summary>
    /// This format setting has a label but no choice keys. The None, List and Table keys belong
    /// only to EmailAttachmentSummary.
    /// </summary>
    public const string ZaldeRex_AddIn_AttachmentSummaryFormat = "ZaldeRex_AddIn_AttachmentSummaryFormat";

    public const string ZaldeRex_AddIn_AttachmentSummaryFormat_Explain = "ZaldeRex_AddIn_AttachmentSummaryFormat_Explain";

    public const string ZaldeRex_AddIn_AttachmentSummaryFormat_Label = "ZaldeRex_AddIn_AttachmentSummaryFormat_Label";

    /// <summary>
    /// AllowProfileOverride and CleanInNewOutlook each have only a base key and an "_Explain" key.
    /// </summary>
    public const string ZaldeRex_AddIn_AllowProfileOverride = "ZaldeRex_AddIn_AllowProfileOverride";

    public const string ZaldeRex_AddIn_AllowProfileOverride_Explain = "ZaldeRex_AddIn_AllowProfileOverride_Explain";

    public const string ZaldeRex_AddIn_CleanInNewOutlook = "ZaldeRex_AddIn_CleanInNewOutlook";

    public const string ZaldeRex_AddIn_CleanInNewOutlook_Explain = "ZaldeRex_AddIn_CleanInNewOutlook_Explain";

    /// <summary>
    /// Among the "Imanage_" settings, only ServerUrl has a "_Label". Enabled and AutoLoginEnabled
    /// have just a base and an "_Explain" key.
    /// </summary>
    public const string ZaldeRex_Imanage_Enabled = "ZaldeRex_Imanage_Enabled";

    public const string ZaldeRex_Imanage_Enabled_Explain = "ZaldeRex_Imanage_Enabled_Explain";

    public const string ZaldeRex_Imanage_ServerUrl = "ZaldeRex_Imanage_ServerUrl";

    public const string ZaldeRex_Imanage_ServerUrl_Explain = "ZaldeRex_Imanage_ServerUrl_Explain";

    public const string ZaldeRex_Imanage_ServerUrl_Label = "ZaldeRex_Imanage_ServerUrl_Label";

    public const string ZaldeRex_Imanage_AutoLoginEnabled = "ZaldeRex_Imanage_AutoLoginEnabled";

    public const string ZaldeRex_Imanage_AutoLoginEnabled_Explain = "ZaldeRex_Imanage_AutoLoginEnabled_Explain";

    /// <summary>
    /// The NetDocuments settings are two base and "_Explain" pairs.
    /// </summary>
    public const string ZaldeRex_NetDocuments_Enabled = "ZaldeRex_NetDocuments_Enabled";

    public const string ZaldeRex_NetDocuments_Enabled_Explain = "ZaldeRex_NetDocuments_Enabled_Explain";

    public const string ZaldeRex_NetDocuments_CheckInEnabled = "ZaldeRex_NetDocuments_CheckInEnabled";

    public const string ZaldeRex_NetDocuments_CheckInEnabled_Explain = "ZaldeRex_NetDocuments_CheckInEnabled_Explain";

    /// <summary>
    /// The Quaritra Enabled setting is a base and "_Explain" pair, while Tenants has a label as
    /// well.
    /// </summary>
    public const string ZaldeRex_Quaritra_Enabled = "ZaldeRex_Quaritra_Enabled";

    public const string ZaldeRex_Quaritra_Enabled_Explain = "ZaldeRex_Quaritra_Enabled_Explain";

    public const string ZaldeRex_Quaritra_Tenants = "ZaldeRex_Quaritra_Tenants";

    public const string ZaldeRex_Quaritra_Tenants_Explain = "ZaldeRex_Quaritra_Tenants_Explain";

    public const string ZaldeRex_Quaritra_Tenants_Label = "ZaldeRex_Quaritra_Tenants_Label";

    /// <summary>
    /// ProductKey is a three-key family with a label.
    /// </summary>
    public const string ZaldeRex_ProductKey = "ZaldeRex_ProductKey";

    public const string ZaldeRex_ProductKey_Explain = "ZaldeRex_ProductKey_Explain";

    public const string ZaldeRex_ProductKey_Label = "ZaldeRex_ProductKey_Label";

    /// <summary>
    /// These two settings, and TelemetryAcknowledge after them, have only a base key and an
    /// "_Explain" key.
    /// </summary>
    public const string ZaldeRex_WereTermsAndConditionsAccepted = "ZaldeRex_WereTermsAndConditionsAccepted";

    public const string ZaldeRex_WereTermsAndConditionsAccepted_Explain = "ZaldeRex_WereTermsAndConditionsAccepted_Explain";

    public const string ZaldeRex_TelemetryAcknowledge = "ZaldeRex_TelemetryAcknowledge";

    public const string ZaldeRex_TelemetryAcknowledge_Explain = "ZaldeRex_TelemetryAcknowledge_Explain";

    /// <summary>
    /// MipEnabled is a base and "_Explain" pair.
    /// </summary>
    public const string ZaldeRex_MipEnabled = "ZaldeRex_MipEnabled";

    public const string ZaldeRex_MipEnabled_Explain = "ZaldeRex_MipEnabled_Explain";

    /// <summary>
    /// MipSaveBehavior has five keys: the base, "_Explain", "_Label", and the choices Warn and
    /// Block.
    /// </summary>
    public const string ZaldeRex_MipSaveBehavior = "ZaldeRex_MipSaveBehavior";

    public const string ZaldeRex_MipSaveBehavior_Explain = "ZaldeRex_MipSaveBehavior_Explain";

    public const string ZaldeRex_MipSaveBehavior_Label = "ZaldeRex_MipSaveBehavior_Label";

    /// <summary>
    /// As with the other choice keys, the choice name is appended to the full base key. A new
    /// option needs a new constant in this same form.
    /// </summary>
    public const string ZaldeRex_MipSaveBehavior_Warn = "ZaldeRex_MipSaveBehavior_Warn";

    public const string ZaldeRex_MipSaveBehavior_Block = "ZaldeRex_MipSaveBehavior_Block";
}
