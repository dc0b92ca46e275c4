namespace Lornetec.CompareTool.AdminTemplates.Keys;

/// <summary>
/// Localisation keys for the Feature phase of the Lornetec Admin Templates.
/// </summary>
public static partial class ElraVanLegalKeys
{
    /**
   // category    : Lornetec
   // subCategory : Feature
   // explain     : Key for the feature.MipEnabled.
   */
    public const string Feature_MipEnabled = nameof(Feature_MipEnabled);
    /// <summary>
    /// The _Explain suffix pairs the explanation text with the policy key above; the pair must stay
    /// in step when either is renamed.
    /// </summary>
    public const string Feature_MipEnabled_Explain = nameof(Feature_MipEnabled_Explain);

    /**
   // category    : Lornetec
   // subCategory : Feature
   // explain     : Key for the feature.NotShowWarningBeforeBulkCompareWindowClose.
   */
    public const string Feature_NotShowWarningBeforeBulkCompareWindowClose =
        nameof(Feature_NotShowWarningBeforeBulkCompareWindowClose);

    /// <summary>
    /// Paired explanation for the bulk compare close warning policy.
    /// </summary>
    public const string Feature_NotShowWarningBeforeBulkCompareWindowClose_Explain =
        nameof(Feature_NotShowWarningBeforeBulkCompareWindowClose_Explain);


    /**
   // category    : Lornetec
   // subCategory : Feature
   // explain     : Key for the feature.TrackChangesOutputUploadAsImanageNewVersionEnabled.
   */
    public const string Feature_TrackChangesOutputUploadAsImanageNewVersionEnabled =
        nameof(Feature_TrackChangesOutputUploadAsImanageNewVersionEnabled);

    /// <summary>
    /// Paired explanation for the track changes upload policy.
    /// </summary>
    public const string Feature_TrackChangesOutputUploadAsImanageNewVersionEnabled_Explain =
        nameof(Feature_TrackChangesOutputUploadAsImanageNewVersionEnabled_Explain);


    /**
   // category    : Lornetec
   // subCategory : Feature
   // explain     : Key for the feature.SaveImanageFileWithRelatedEnabled.
   */
    public const string Feature_SaveImanageFileWithRelatedEnabled =
        nameof(Feature_SaveImanageFileWithRelatedEnabled);

    /// <summary>
    /// Paired explanation for the save with related policy.
    /// </summary>
    public const string Feature_SaveImanageFileWithRelatedEnabled_Explain =
        nameof(Feature_SaveImanageFileWithRelatedEnabled_Explain);


    /**
   // category    : Lornetec
   // subCategory : Feature
   // explain     : Key for the feature.ImanagePersistentSessionEnabled.
   */
    public const string Feature_ImanagePersistentSessionEnabled =
        nameof(Feature_ImanagePersistentSessionEnabled);

    /// <summary>
    /// Paired explanation for the persistent session policy.
    /// </summary>
    public const string Feature_ImanagePersistentSessionEnabled_Explain =
        nameof(Feature_ImanagePersistentSessionEnabled_Explain);


    /**
   // category    : Lornetec
   // subCategory : Feature
   // explain     : Key for the feature.Imanage_UseSystemBrowser.
   */
    public const string Imanage_UseSystemBrowser =
        nameof(Imanage_UseSystemBrowser);

    /// <summary>
    /// This key lacks the Feature_ prefix though it sits in the Feature block, so its resource
    /// entry is keyed without that prefix.
    /// </summary>
    public const string Imanage_UseSystemBrowser_Explain =
        nameof(Imanage_UseSystemBrowser_Explain);


    /**
   // category    : Lornetec
   // subCategory : Feature
   // explain     : Key for the feature.Imanage_SkipSystemBrowserConfirm.
   */
    public const string Imanage_SkipSystemBrowserConfirm =
        nameof(Imanage_SkipSystemBrowserConfirm);

    /// <summary>
    /// Also unprefixed, like its sibling above; the resource entry must match exactly.
    /// </summary>
    public const string Imanage_SkipSystemBrowserConfirm_Explain =
        nameof(Imanage_SkipSystemBrowserConfirm_Explain);


    /**
   // category    : Lornetec
   // subCategory : Feature
   // explain     : Key for the feature.SettingsPreWarmEnabled.
   */
    public const string Feature_SettingsPreWarmEnabled =
        nameof(Feature_SettingsPreWarmEnabled);

    /// <summary>
    /// Paired explanation for the settings pre-warm policy.
    /// </summary>
    public const string Feature_SettingsPreWarmEnabled_Explain =
        nameof(Feature_SettingsPreWarmEnabled_Explain);


    /**
   // category    : Lornetec
   // subCategory : Feature
   // explain     : Key for the feature.ImanageOnPremisesClientId.
   */
    public const string Feature_ImanageOnPremisesClientId =
        nameof(Feature_ImanageOnPremisesClientId);

    /// <summary>
    /// The matching _Label key for this value policy is declared with the other labels further
    /// down.
    /// </summary>
    public const string Feature_ImanageOnPremisesClientId_Explain =
        nameof(Feature_ImanageOnPremisesClientId_Explain);

    /**
   // category    : Lornetec
   // subCategory : Feature
   // explain     : Key for the feature.ImanageEndpointsCsvPolicy.
   */
    public const string Feature_ImanageEndpointsCsvPolicy =
        nameof(Feature_ImanageEndpointsCsvPolicy);

    /// <summary>
    /// Its _Label key is likewise declared with the other labels.
    /// </summary>
    public const string Feature_ImanageEndpointsCsvPolicy_Explain =
        nameof(Feature_ImanageEndpointsCsvPolicy_Explain);

    /**
   // category    : Lornetec
   // subCategory : Feature
   // explain     : Key for the feature.CommunicationEnabled.
   */
    public const string Feature_CommunicationEnabled =
        nameof(Feature_CommunicationEnabled);

    /// <summary>
    /// Paired explanation for the communication policy.
    /// </summary>
    public const string Feature_CommunicationEnabled_Explain =
        nameof(Feature_CommunicationEnabled_Explain);

    /**
   // category    : Lornetec
   // subCategory : Feature
   // explain     : Key for the feature.CommunicationPort.
   */
    public const string Feature_CommunicationPort =
        nameof(Feature_CommunicationPort);


    /// <summary>
    /// The port value's label key is declared with the other labels.
    /// </summary>
    public const string Feature_CommunicationPort_Explain =
        nameof(Feature_CommunicationPort_Explain);

    /**
   // category    : Lornetec
   // subCategory : Feature
   // explain     : Key for the feature.ImanageEnabled.
   */
    public const string Feature_ImanageEnabled =
        nameof(Feature_ImanageEnabled);

    /// <summary>
    /// Paired explanation for the enable policy.
    /// </summary>
    public const string Feature_ImanageEnabled_Explain =
        nameof(Feature_ImanageEnabled_Explain);

    /**
   // category    : Lornetec
   // subCategory : Feature
   // explain     : Key for the feature.WordVstoAddInEnabled.
   */
    public const string Feature_WordVstoAddInEnabled =
        nameof(Feature_WordVstoAddInEnabled);

    /// <summary>
    /// Paired explanation for the Word add-in policy.
    /// </summary>
    public const string Feature_WordVstoAddInEnabled_Explain =
        nameof(Feature_WordVstoAddInEnabled_Explain);


    /**
   // category    : Lornetec
   // subCategory : Feature
   // explain     : Key for the feature.OutlookVstoAddInEnabled.
   */
    public const string Feature_OutlookVstoAddInEnabled =
        nameof(Feature_OutlookVstoAddInEnabled);

    /// <summary>
    /// Paired explanation for the Outlook add-in policy.
    /// </summary>
    public const string Feature_OutlookVstoAddInEnabled_Explain =
        nameof(Feature_OutlookVstoAddInEnabled_Explain);

    /**
   // category    : Lornetec
   // subCategory : EmailSettings
   // explain     : Key for the feature.CustomErrorContactInfoSetting.
   */
    public const string Feature_CustomErrorContactInfoSetting =
        nameof(Feature_CustomErrorContactInfoSetting);

    /// <summary>
    /// Its block comment names an EmailSettings subcategory, yet the key still carries the Feature_
    /// prefix; the string alone decides the lookup.
    /// </summary>
    public const string Feature_CustomErrorContactInfoSetting_Explain =
        nameof(Feature_CustomErrorContactInfoSetting_Explain);
}
