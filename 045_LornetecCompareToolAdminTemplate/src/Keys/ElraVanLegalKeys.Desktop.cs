/*
 * Declares part of a static partial class made only of string constants, each set with nameof so
 * its value is exactly its own identifier; for example, Desktop_IsOneDriveEnabled holds
 * "Desktop_IsOneDriveEnabled". Most settings have a base key and a sibling that adds _Explain.
 * Some also have a _Label key further down, and settings with fixed choices have one key per
 * option, such as _Start or _Enforce. Because the class is partial, these constants share one
 * member scope with the Feature and category parts. No code runs here and no state changes.
 */
namespace Lornetec.CompareTool.AdminTemplates.Keys;

/// <summary>
/// Localisation keys for the Desktop phase of the Lornetec Admin Templates.
/// </summary>
public static partial class ElraVanLegalKeys
{
    /**
   // category    : Lornetec
   // subCategory : Desktop
   // explain     : Key for the DesktopPath.NetDocsEnabledSetting policy.
   */
    public const string Desktop_IsNetDocsEnabledSetting =
        nameof(Desktop_IsNetDocsEnabledSetting);

    /// <summary>
    /// The value is "Desktop_IsNetDocsEnabledSetting_Explain", so it differs from the base key
    /// above only by the _Explain suffix. Renaming either identifier changes its string, because
    /// nameof yields the name exactly as written, and the one-suffix relation between the pair is
    /// then lost.
    /// </summary>
    public const string Desktop_IsNetDocsEnabledSetting_Explain =
        nameof(Desktop_IsNetDocsEnabledSetting_Explain);


    /**
   // category    : Lornetec
   // subCategory : Desktop
   // explain     : Key for the DesktopPath.RenvobexEnabledSetting.
   */
    public const string Desktop_IsRenvobexEnabledSetting =
        nameof(Desktop_IsRenvobexEnabledSetting);

    /// <summary>
    /// Paired explanation for the Renvobex policy.
    /// </summary>
    public const string Desktop_IsRenvobexEnabledSetting_Explain =
        nameof(Desktop_IsRenvobexEnabledSetting_Explain);


    /**
   // category    : Lornetec
   // subCategory : Desktop
   // explain     : Key for the DesktopPath.QuaritraEnabledSetting.
   */
    public const string Desktop_IsQuaritraEnabledSetting =
        nameof(Desktop_IsQuaritraEnabledSetting);

    /// <summary>
    /// Paired explanation for the Quaritra policy.
    /// </summary>
    public const string Desktop_IsQuaritraEnabledSetting_Explain =
        nameof(Desktop_IsQuaritraEnabledSetting_Explain);


    /**
   // category    : Lornetec
   // subCategory : Desktop
   // explain     : Key for the DesktopPath.QuaritraTenantsSetting policy.
   */
    public const string Desktop_QuaritraTenantsSetting =
        nameof(Desktop_QuaritraTenantsSetting);

    /// <summary>
    /// These are const fields, so callers in other assemblies get the text copied in at compile
    /// time. If this value changes, those assemblies keep the old string until they are rebuilt.
    /// </summary>
    public const string Desktop_QuaritraTenantsSetting_Explain =
        nameof(Desktop_QuaritraTenantsSetting_Explain);


    /**
   // category    : Lornetec
   // subCategory : Desktop
   // explain     : Key for the DesktopPath.IsOneDriveEnabled.
   */
    public const string Desktop_IsOneDriveEnabled =
        nameof(Desktop_IsOneDriveEnabled);

    /// <summary>
    /// The base key Desktop_IsOneDriveEnabled has no Setting suffix, unlike most neighbours. Its
    /// explain value is therefore "Desktop_IsOneDriveEnabled_Explain", not a form ending in
    /// EnabledSetting_Explain, and any text lookup has to use this exact spelling.
    /// </summary>
    public const string Desktop_IsOneDriveEnabled_Explain =
        nameof(Desktop_IsOneDriveEnabled_Explain);


    /**
   // category    : Lornetec
   // subCategory : Desktop
   // explain     : Key for the DesktopPath.IsWorldoxEnabled policy.
   */
    public const string Desktop_IsWorldoxEnabledSetting =
        nameof(Desktop_IsWorldoxEnabledSetting);

    /// <summary>
    /// The label for this setting, Desktop_IsWorldoxEnabledSetting_Label, is declared in the block
    /// of labels near the end of the class. Keys are grouped by suffix rather than by setting, so a
    /// setting's strings can sit far apart.
    /// </summary>
    public const string Desktop_IsWorldoxEnabledSetting_Explain =
        nameof(Desktop_IsWorldoxEnabledSetting_Explain);

    /**
   // category    : Lornetec
   // subCategory : Desktop
   // explain     : Key for the DesktopPath.SharePointEnabledSetting.
   */
    public const string Feature_SharePointEnabled =
        nameof(Feature_SharePointEnabled);

    /// <summary>
    /// The base and explain keys here begin with Feature_, while the label near the end is
    /// Desktop_SharePointEnabledSetting_Label. The strings for this one setting therefore do not
    /// share a stem, and none can be formed from another by adding a suffix.
    /// </summary>
    public const string Feature_SharePointEnabled_Explain =
        nameof(Feature_SharePointEnabled_Explain);

    /**
   // category    : Lornetec
   // subCategory : Desktop
   // explain     : Key for the feature.SharePointHideMinorVersionsByDefaultEnabled.
   */
    public const string Feature_SharePointHideMinorVersionsByDefaultEnabled =
        nameof(Feature_SharePointHideMinorVersionsByDefaultEnabled);


    /// <summary>
    /// The Feature_ prefix belongs to the identifier, so it is part of the string value. It does
    /// not depend on which file of the partial class declares the constant.
    /// </summary>
    public const string Feature_SharePointHideMinorVersionsByDefaultEnabled_Explain =
        nameof(Feature_SharePointHideMinorVersionsByDefaultEnabled_Explain);


    /**
   // category    : Lornetec
   // subCategory : Desktop
   // explain     : Key for the DesktopPath.RedlinePdfOutputEnabledSetting policy.
   */
    public const string Desktop_RedlinePdfOutputEnabledSetting =
        nameof(Desktop_RedlinePdfOutputEnabledSetting);

    /// <summary>
    /// Every constant name must be unique across all parts of the partial class. Declaring
    /// Desktop_RedlinePdfOutputEnabledSetting_Explain again in another part is a compile error, not
    /// a second value.
    /// </summary>
    public const string Desktop_RedlinePdfOutputEnabledSetting_Explain =
        nameof(Desktop_RedlinePdfOutputEnabledSetting_Explain);


    /**
   // category    : Lornetec
   // subCategory : RedlineProfiles
   // explain     : Key for the RedlineProfiles.RedlinebaseProfile.
   */
    public const string RedlineProfiles_RedlineBaseProfile =
        nameof(RedlineProfiles_RedlineBaseProfile);

    /// <summary>
    /// The string follows the identifier's casing, RedlineBaseProfile with an upper-case B,
    /// whatever casing the header text uses. A case-sensitive comparison sees only the identifier's
    /// form.
    /// </summary>
    public const string RedlineProfiles_RedlineBaseProfile_Explain =
        nameof(RedlineProfiles_RedlineBaseProfile_Explain);


    /**
   // category    : Lornetec
   // subCategory : RedlineProfiles
   // explain     : Key for the RedlineProfiles.AdminRedlineProfile1.
   */
    public const string RedlineProfiles_AdminRedlineProfile1 =
        nameof(RedlineProfiles_AdminRedlineProfile1);

    /**
   // category    : Lornetec
   // subCategory : RedlineProfiles
   // explain     : Key for the RedlineProfiles.AdminRedlineProfile2.
   */
    public const string RedlineProfiles_AdminRedlineProfile2 =
        nameof(RedlineProfiles_AdminRedlineProfile2);

    /**
   // category    : Lornetec
   // subCategory : RedlineProfiles
   // explain     : Key for the RedlineProfiles.AdminRedlineProfile3.
   */
    public const string RedlineProfiles_AdminRedlineProfile3 =
        nameof(RedlineProfiles_AdminRedlineProfile3);

    /**
   // category    : Lornetec
   // subCategory : RedlineProfiles
   // explain     : Key for the RedlineProfiles.AdminRedlineProfile4.
   */
    public const string RedlineProfiles_AdminRedlineProfile4 =
        nameof(RedlineProfiles_AdminRedlineProfile4);

    /**
   // category    : Lornetec
   // subCategory : RedlineProfiles
   // explain     : Key for the RedlineProfiles.AdminRedlineProfile5.
   */
    public const string RedlineProfiles_AdminRedlineProfile5 =
        nameof(RedlineProfiles_AdminRedlineProfile5);

    /**
   // category    : Lornetec
   // subCategory : RedlineProfiles
   // explain     : Key for the RedlineProfiles.AdminRedlineProfile6.
   */
    public const string RedlineProfiles_AdminRedlineProfile6 =
        nameof(RedlineProfiles_AdminRedlineProfile6);

    /**
   // category    : Lornetec
   // subCategory : RedlineProfiles
   // explain     : Key for the RedlineProfiles.AdminRedlineProfile7.
   */
    public const string RedlineProfiles_AdminRedlineProfile7 =
        nameof(RedlineProfiles_AdminRedlineProfile7);

    /**
   // category    : Lornetec
   // subCategory : RedlineProfiles
   // explain     : Key for the RedlineProfiles.AdminRedlineProfile8.
   */
    public const string RedlineProfiles_AdminRedlineProfile8 =
        nameof(RedlineProfiles_AdminRedlineProfile8);

    /**
   // category    : Lornetec
   // subCategory : RedlineProfiles
   // explain     : Key for the RedlineProfiles.AdminRedlineProfile9.
   */
    public const string RedlineProfiles_AdminRedlineProfile9 =
        nameof(RedlineProfiles_AdminRedlineProfile9);

    /// <summary>
    /// None of the nine keys AdminRedlineProfile1 to AdminRedlineProfile9 has an explain key formed
    /// from its own name plus _Explain. This one has no digit and is the only explain key in that
    /// group.
    /// </summary>
    public const string RedlineProfiles_AdminRedlineProfile_Explain =
        nameof(RedlineProfiles_AdminRedlineProfile_Explain);

    /**
   // category    : Lornetec
   // subCategory : RedlineProfiles
   // explain     : Key for the RedlineProfiles.DefaultProfileName.
   */
    public const string RedlineProfiles_DefaultProfileName =
        nameof(RedlineProfiles_DefaultProfileName);

    /// <summary>
    /// The base, explain and label keys of this setting share the stem
    /// RedlineProfiles_DefaultProfileName. Appending _Explain or _Label to the base value gives the
    /// other two exactly.
    /// </summary>
    public const string RedlineProfiles_DefaultProfileName_Explain =
        nameof(RedlineProfiles_DefaultProfileName_Explain);

    /**
   // category    : Lornetec
   // subCategory : RedlineProfiles
   // explain     : Key for the RedlineProfiles.UserTeamName policy.
   */
    public const string RedlineProfiles_UserTeamName =
        nameof(RedlineProfiles_UserTeamName);

    /// <summary>
    /// The label RedlineProfiles_UserTeamName_Label shares this stem.
    /// RedlineProfiles_AdminRedlineProfileTeamName_Label, further down, is a separate string and is
    /// not formed from this one.
    /// </summary>
    public const string RedlineProfiles_UserTeamName_Explain =
        nameof(RedlineProfiles_UserTeamName_Explain);

    /**
   // category    : Lornetec
   // subCategory : RedlineProfiles
   // explain     : Key for the Feature.AdminBaseProfilesOnly.
   */
    public const string RedlineProfiles_AdminBaseProfilesOnly =
        nameof(RedlineProfiles_AdminBaseProfilesOnly);

    /// <summary>
    /// The value begins with RedlineProfiles_ because the identifier does, whatever other name the
    /// header text above mentions.
    /// </summary>
    public const string RedlineProfiles_AdminBaseProfilesOnly_Explain =
        nameof(RedlineProfiles_AdminBaseProfilesOnly_Explain);


    /**
   // category    : Lornetec
   // subCategory : Desktop
   // explain     : Key for the Desktop.NeverShareObfuscatedDocuments policy.
   */
    public const string Desktop_NeverShareObfuscatedDocuments =
        nameof(Desktop_NeverShareObfuscatedDocuments);


    public const string Desktop_NeverShareObfuscatedDocuments_Explain =
        nameof(Desktop_NeverShareObfuscatedDocuments_Explain);

    /// <summary>
    /// From here to the summary-page keys, each setting is a plain base and _Explain pair with no
    /// header comment and no option keys. Each pair uses the Feature_ prefix even though it is
    /// declared in this Desktop part.
    /// </summary>
    public const string Feature_IsLoadLatestDmsPairEnabled =
        nameof(Feature_IsLoadLatestDmsPairEnabled);
    public const string Feature_IsLoadLatestDmsPairEnabled_Explain =
        nameof(Feature_IsLoadLatestDmsPairEnabled_Explain);

    public const string Feature_CompareFootnoteNumberingEnabled =
        nameof(Feature_CompareFootnoteNumberingEnabled);
    public const string Feature_CompareFootnoteNumberingEnabled_Explain =
        nameof(Feature_CompareFootnoteNumberingEnabled_Explain);

    public const string Feature_SuppressCellRevisionMarkersEnabled =
        nameof(Feature_SuppressCellRevisionMarkersEnabled);
    public const string Feature_SuppressCellRevisionMarkersEnabled_Explain =
        nameof(Feature_SuppressCellRevisionMarkersEnabled_Explain);

    public const string Feature_ImanageAutoLogInEnabled =
        nameof(Feature_ImanageAutoLogInEnabled);
    public const string Feature_ImanageAutoLogInEnabled_Explain =
        nameof(Feature_ImanageAutoLogInEnabled_Explain);

    /// <summary>
    /// The label for this output switch is Desktop_IsLornetecOutputEnabled_Label, with a Desktop_
    /// prefix. This holds for the label of every switch from Lornetec output to native Office
    /// output, so those label names cannot be formed by appending _Label to the Feature_ base key.
    /// </summary>
    public const string Feature_IsLornetecOutputEnabled =
        nameof(Feature_IsLornetecOutputEnabled);
    public const string Feature_IsLornetecOutputEnabled_Explain =
        nameof(Feature_IsLornetecOutputEnabled_Explain);

    public const string Feature_IsRedlineOutputEnabled =
        nameof(Feature_IsRedlineOutputEnabled);
    public const string Feature_IsRedlineOutputEnabled_Explain =
        nameof(Feature_IsRedlineOutputEnabled_Explain);

    public const string Feature_IsRedlineDocxOutputEnabled =
        nameof(Feature_IsRedlineDocxOutputEnabled);
    public const string Feature_IsRedlineDocxOutputEnabled_Explain =
        nameof(Feature_IsRedlineDocxOutputEnabled_Explain);

    public const string Feature_IsTrackChangesWordOutputEnabled =
        nameof(Feature_IsTrackChangesWordOutputEnabled);
    public const string Feature_IsTrackChangesWordOutputEnabled_Explain =
        nameof(Feature_IsTrackChangesWordOutputEnabled_Explain);

    public const string Feature_IsChangedPagesOutputEnabled =
        nameof(Feature_IsChangedPagesOutputEnabled);
    public const string Feature_IsChangedPagesOutputEnabled_Explain =
        nameof(Feature_IsChangedPagesOutputEnabled_Explain);

    public const string Feature_IsExcelRedlineOutputEnabled =
        nameof(Feature_IsExcelRedlineOutputEnabled);
    public const string Feature_IsExcelRedlineOutputEnabled_Explain =
        nameof(Feature_IsExcelRedlineOutputEnabled_Explain);

    public const string Feature_IsPowerPointRedlineOutputEnabled =
        nameof(Feature_IsPowerPointRedlineOutputEnabled);
    public const string Feature_IsPowerPointRedlineOutputEnabled_Explain =
        nameof(Feature_IsPowerPointRedlineOutputEnabled_Explain);

    public const string Feature_IsDeparturesTableOutputEnabled =
        nameof(Feature_IsDeparturesTableOutputEnabled);
    public const string Feature_IsDeparturesTableOutputEnabled_Explain =
        nameof(Feature_IsDeparturesTableOutputEnabled_Explain);

    public const string Feature_IsChangesReportEnabled =
        nameof(Feature_IsChangesReportEnabled);
    public const string Feature_IsChangesReportEnabled_Explain =
        nameof(Feature_IsChangesReportEnabled_Explain);

    /// <summary>
    /// This pair follows the same pattern as its neighbours. Its value,
    /// "Feature_IsAiReadyRedlineOutputEnabled", keeps the mixed casing of the identifier exactly.
    /// </summary>
    public const string Feature_IsAiReadyRedlineOutputEnabled =
        nameof(Feature_IsAiReadyRedlineOutputEnabled);
    public const string Feature_IsAiReadyRedlineOutputEnabled_Explain =
        nameof(Feature_IsAiReadyRedlineOutputEnabled_Explain);

    public const string Feature_IsTextOnlyCompareEnabled =
        nameof(Feature_IsTextOnlyCompareEnabled);
    public const string Feature_IsTextOnlyCompareEnabled_Explain =
        nameof(Feature_IsTextOnlyCompareEnabled_Explain);

    public const string Feature_IsNativeOfficeOutputEnabled =
        nameof(Feature_IsNativeOfficeOutputEnabled);
    public const string Feature_IsNativeOfficeOutputEnabled_Explain =
        nameof(Feature_IsNativeOfficeOutputEnabled_Explain);

    /// <summary>
    /// Unlike the output switches above, this setting's label, Feature_CustomStatusTags_Label,
    /// keeps the Feature_ prefix. Appending _Label to the base value therefore gives the label
    /// value.
    /// </summary>
    public const string Feature_CustomStatusTags =
        nameof(Feature_CustomStatusTags);
    public const string Feature_CustomStatusTags_Explain =
        nameof(Feature_CustomStatusTags_Explain);

    public const string Feature_OutputFilenamePatternGlobal =
        nameof(Feature_OutputFilenamePatternGlobal);
    public const string Feature_OutputFilenamePatternGlobal_Explain =
        nameof(Feature_OutputFilenamePatternGlobal_Explain);

    public const string Feature_ThreePaneShowCommentsGlobal =
        nameof(Feature_ThreePaneShowCommentsGlobal);
    public const string Feature_ThreePaneShowCommentsGlobal_Explain =
        nameof(Feature_ThreePaneShowCommentsGlobal_Explain);

    /// <summary>
    /// This setting has a fixed set of choices. Besides the base and explain keys, it has four
    /// option keys, _Skipped, _Start, _End and _Both, each equal to its own name; for example,
    /// Feature_SummaryPagePosition_Both holds "Feature_SummaryPagePosition_Both".
    /// </summary>
    public const string Feature_SummaryPagePosition =
        nameof(Feature_SummaryPagePosition);
    public const string Feature_SummaryPagePosition_Explain =
        nameof(Feature_SummaryPagePosition_Explain);
    /// <summary>
    /// Option keys extend the setting's stem by one suffix, just as _Explain does. The only thing
    /// that tells an option key from the explain key is the text after the stem.
    /// </summary>
    public const string Feature_SummaryPagePosition_Skipped =
        nameof(Feature_SummaryPagePosition_Skipped);
    public const string Feature_SummaryPagePosition_Start =
        nameof(Feature_SummaryPagePosition_Start);
    public const string Feature_SummaryPagePosition_End =
        nameof(Feature_SummaryPagePosition_End);
    public const string Feature_SummaryPagePosition_Both =
        nameof(Feature_SummaryPagePosition_Both);

    /// <summary>
    /// The pattern returns to a plain base and explain pair, with no option keys, until the Word
    /// open-mode setting.
    /// </summary>
    public const string Feature_IncludeChangedPagesFirstPage =
        nameof(Feature_IncludeChangedPagesFirstPage);
    public const string Feature_IncludeChangedPagesFirstPage_Explain =
        nameof(Feature_IncludeChangedPagesFirstPage_Explain);

    public const string Feature_DeparturesFullClauseText =
        nameof(Feature_DeparturesFullClauseText);
    public const string Feature_DeparturesFullClauseText_Explain =
        nameof(Feature_DeparturesFullClauseText_Explain);

    /// <summary>
    /// Two option keys follow, _Reviewing and _Edit, in the same stem-plus-suffix form as the
    /// summary-page options.
    /// </summary>
    public const string Feature_WordOpenMode =
        nameof(Feature_WordOpenMode);
    public const string Feature_WordOpenMode_Explain =
        nameof(Feature_WordOpenMode_Explain);
    public const string Feature_WordOpenMode_Reviewing =
        nameof(Feature_WordOpenMode_Reviewing);
    public const string Feature_WordOpenMode_Edit =
        nameof(Feature_WordOpenMode_Edit);

    /// <summary>
    /// Three option keys follow, _Ask, _Open and _Save, each equal to its own identifier.
    /// </summary>
    public const string Feature_AfterCompareAction =
        nameof(Feature_AfterCompareAction);
    public const string Feature_AfterCompareAction_Explain =
        nameof(Feature_AfterCompareAction_Explain);
    public const string Feature_AfterCompareAction_Ask =
        nameof(Feature_AfterCompareAction_Ask);
    public const string Feature_AfterCompareAction_Open =
        nameof(Feature_AfterCompareAction_Open);
    public const string Feature_AfterCompareAction_Save =
        nameof(Feature_AfterCompareAction_Save);

    /// <summary>
    /// Ten option keys follow, from _Redline to _NativeOffice. Their suffixes do not all repeat the
    /// switch names above: the Excel option ends in _RedlineExcel, while the switch is
    /// Feature_IsExcelRedlineOutputEnabled. An option key therefore cannot be built from a switch
    /// key by simple string edits.
    /// </summary>
    public const string Feature_AdminDefaultComparisonOutput =
        nameof(Feature_AdminDefaultComparisonOutput);
    public const string Feature_AdminDefaultComparisonOutput_Explain =
        nameof(Feature_AdminDefaultComparisonOutput_Explain);
    public const string Feature_AdminDefaultComparisonOutput_Redline =
        nameof(Feature_AdminDefaultComparisonOutput_Redline);
    public const string Feature_AdminDefaultComparisonOutput_TrackChangesWord =
        nameof(Feature_AdminDefaultComparisonOutput_TrackChangesWord);
    public const string Feature_AdminDefaultComparisonOutput_RedlineDocx =
        nameof(Feature_AdminDefaultComparisonOutput_RedlineDocx);
    public const string Feature_AdminDefaultComparisonOutput_Lornetec =
        nameof(Feature_AdminDefaultComparisonOutput_Lornetec);
    public const string Feature_AdminDefaultComparisonOutput_RedlineExcel =
        nameof(Feature_AdminDefaultComparisonOutput_RedlineExcel);
    /// <summary>
    /// The value keeps the identifier's spelling, Powerpoint with a lower-case p. Under an ordinal,
    /// case-sensitive comparison, that text differs from the PowerPoint spelling in
    /// Feature_IsPowerPointRedlineOutputEnabled.
    /// </summary>
    public const string Feature_AdminDefaultComparisonOutput_RedlinePowerpoint =
        nameof(Feature_AdminDefaultComparisonOutput_RedlinePowerpoint);
    public const string Feature_AdminDefaultComparisonOutput_DeparturesTable =
        nameof(Feature_AdminDefaultComparisonOutput_DeparturesTable);
    public const string Feature_AdminDefaultComparisonOutput_ChangedPages =
        nameof(Feature_AdminDefaultComparisonOutput_ChangedPages);
    public const string Feature_AdminDefaultComparisonOutput_TextOnly =
        nameof(Feature_AdminDefaultComparisonOutput_TextOnly);
    public const string Feature_AdminDefaultComparisonOutput_NativeOffice =
        nameof(Feature_AdminDefaultComparisonOutput_NativeOffice);

    /// <summary>
    /// This setting is separate from the output choice above and has two option keys, _Suggest and
    /// _Enforce. Its stem extends the previous one, so Feature_AdminDefaultComparisonOutput is a
    /// prefix of every key in this group as well.
    /// </summary>
    public const string Feature_AdminDefaultComparisonOutputStrategy =
        nameof(Feature_AdminDefaultComparisonOutputStrategy);
    public const string Feature_AdminDefaultComparisonOutputStrategy_Explain =
        nameof(Feature_AdminDefaultComparisonOutputStrategy_Explain);
    public const string Feature_AdminDefaultComparisonOutputStrategy_Suggest =
        nameof(Feature_AdminDefaultComparisonOutputStrategy_Suggest);
    public const string Feature_AdminDefaultComparisonOutputStrategy_Enforce =
        nameof(Feature_AdminDefaultComparisonOutputStrategy_Enforce);

    /// <summary>
    /// Label keys start here and run to the end of the class, each ending in _Label. The settings
    /// behind the first four are declared in the Feature part, and the shared partial class lets
    /// code here refer to those names directly.
    /// </summary>
    public const string Feature_ImanageOnPremisesClientId_Label =
        nameof(Feature_ImanageOnPremisesClientId_Label);
    public const string Feature_ImanageEndpointsCsvPolicy_Label =
        nameof(Feature_ImanageEndpointsCsvPolicy_Label);
    public const string Feature_CommunicationPort_Label =
        nameof(Feature_CommunicationPort_Label);
    public const string Feature_CustomErrorContactInfoSetting_Label =
        nameof(Feature_CustomErrorContactInfoSetting_Label);
    public const string RedlineProfiles_RedlineBaseProfile_Label =
        nameof(RedlineProfiles_RedlineBaseProfile_Label);
    /// <summary>
    /// Like its explain key, this label has no digit. It is the only label among the keys for the
    /// nine numbered admin profiles.
    /// </summary>
    public const string RedlineProfiles_AdminRedlineProfile_Label =
        nameof(RedlineProfiles_AdminRedlineProfile_Label);
    public const string RedlineProfiles_AdminRedlineProfileTeamName_Label =
        nameof(RedlineProfiles_AdminRedlineProfileTeamName_Label);
    public const string RedlineProfiles_DefaultProfileName_Label =
        nameof(RedlineProfiles_DefaultProfileName_Label);
    public const string RedlineProfiles_UserTeamName_Label =
        nameof(RedlineProfiles_UserTeamName_Label);
    /// <summary>
    /// These Desktop_ labels mostly match their base keys by appending _Label, as with
    /// Desktop_IsNetDocsEnabledSetting. From Desktop_SharePointEnabledSetting_Label onward, though,
    /// the base keys are Feature_ names.
    /// </summary>
    public const string Desktop_IsNetDocsEnabledSetting_Label =
        nameof(Desktop_IsNetDocsEnabledSetting_Label);
    public const string Desktop_IsRenvobexEnabledSetting_Label =
        nameof(Desktop_IsRenvobexEnabledSetting_Label);
    public const string Desktop_QuaritraTenantsSetting_Label =
        nameof(Desktop_QuaritraTenantsSetting_Label);
    public const string Desktop_IsWorldoxEnabledSetting_Label =
        nameof(Desktop_IsWorldoxEnabledSetting_Label);
    public const string Desktop_SharePointEnabledSetting_Label =
        nameof(Desktop_SharePointEnabledSetting_Label);
    /// <summary>
    /// The setting key for this label is Feature_ImanageAutoLogInEnabled, so the Desktop_ prefix
    /// here is not taken from the setting's name.
    /// </summary>
    public const string Desktop_ImanageAutoLogInEnabled_Label =
        nameof(Desktop_ImanageAutoLogInEnabled_Label);
    public const string Desktop_IsLornetecOutputEnabled_Label =
        nameof(Desktop_IsLornetecOutputEnabled_Label);
    public const string Desktop_IsRedlineOutputEnabled_Label =
        nameof(Desktop_IsRedlineOutputEnabled_Label);
    public const string Desktop_IsRedlineDocxOutputEnabled_Label =
        nameof(Desktop_IsRedlineDocxOutputEnabled_Label);
    public const string Desktop_IsTrackChangesWordOutputEnabled_Label =
        nameof(Desktop_IsTrackChangesWordOutputEnabled_Label);
    public const string Desktop_IsChangedPagesOutputEnabled_Label =
        nameof(Desktop_IsChangedPagesOutputEnabled_Label);
    public const string Desktop_IsExcelRedlineOutputEnabled_Label =
        nameof(Desktop_IsExcelRedlineOutputEnabled_Label);
    public const string Desktop_IsPowerPointRedlineOutputEnabled_Label =
        nameof(Desktop_IsPowerPointRedlineOutputEnabled_Label);
    public const string Desktop_IsNativeOfficeOutputEnabled_Label =
        nameof(Desktop_IsNativeOfficeOutputEnabled_Label);
    /// <summary>
    /// From here the labels return to the Feature_ prefix and match their setting keys by appending
    /// _Label; for example, Feature_SummaryPagePosition becomes Feature_SummaryPagePosition_Label.
    /// </summary>
    public const string Feature_CustomStatusTags_Label =
        nameof(Feature_CustomStatusTags_Label);
    public const string Feature_OutputFilenamePatternGlobal_Label =
        nameof(Feature_OutputFilenamePatternGlobal_Label);
    public const string Feature_SummaryPagePosition_Label =
        nameof(Feature_SummaryPagePosition_Label);
    public const string Feature_WordOpenMode_Label =
        nameof(Feature_WordOpenMode_Label);
    public const string Feature_AfterCompareAction_Label =
        nameof(Feature_AfterCompareAction_Label);
    public const string Feature_AdminDefaultComparisonOutput_Label =
        nameof(Feature_AdminDefaultComparisonOutput_Label);
    /// <summary>
    /// With this label, the strategy setting uses five keys in this part: base, explain, _Suggest,
    /// _Enforce and this _Label.
    /// </summary>
    public const string Feature_AdminDefaultComparisonOutputStrategy_Label =
        nameof(Feature_AdminDefaultComparisonOutputStrategy_Label);
}
