/*
 * Gives each message a named string key. Every value below is "Messages." followed by exactly its
 * own field name, so Error_Unknown holds "Messages.Error_Unknown": 9 characters of prefix plus 13
 * of name, 22 in all. Using a field instead of typing the literal turns a misspelled key into a
 * compile error rather than a silent mismatch at run time. The class holds no state and no
 * methods. Its constants are fixed at compile time, so they need no setup and no order of calls.
 */
namespace Lornetec.Culture.Keys
{
    /// <summary>
    /// Being static, the class cannot be instantiated or derived from. Because every member is
    /// const, the C# compiler copies each value into any assembly that uses it. An edited value
    /// therefore reaches another assembly only after that assembly is rebuilt as well.
    /// </summary>
    public static class MessagesKeys
    {
        /// <summary>
        /// Name and value match by convention only. Renaming a field but leaving its string alone
        /// keeps the key the same. Changing only the string changes the key, and every caller still
        /// compiles without complaint.
        /// </summary>
        public const string Activation_Balloon_Title = "Messages.Activation_Balloon_Title";
        public const string Activation_Balloon_Content = "Messages.Activation_Balloon_Content";
        public const string TrayIcon_Tooltip = "Messages.TrayIcon_Tooltip";
        /// <summary>
        /// Const strings are literals, and equal literals are interned to a single instance. If two
        /// fields here were given the same text, no comparison could tell them apart, so each value
        /// has to differ from all the others.
        /// </summary>
        public const string Update_InProgress = "Messages.Update_InProgress";
        public const string Update_NotNeeded = "Messages.Update_NotNeeded";
        /// <summary>
        /// The Error_ keys are not in one block: more of them appear all through the class. To find
        /// them all, search by the prefix rather than by position.
        /// </summary>
        public const string Error_BackgroundActivationFailed = "Messages.Error_BackgroundActivationFailed";
        public const string Error_EmailNotValid = "Messages.Error_EmailNotValid";
        /// <summary>
        /// "Messages.Error_Unknown" differs from "Messages.Error_Export_Unknown" and
        /// "Messages.Error_Upload_Unknown" at the character right after "Error_", where U meets E
        /// and U. These are three separate keys, not variants of one key.
        /// </summary>
        public const string Error_Unknown = "Messages.Error_Unknown";
        public const string Error_ExportToPdf = "Messages.Error_ExportToPdf";
        public const string Error_ViewerCrash = "Messages.Error_ViewerCrash";
        public const string Error_FileManagerCrash = "Messages.Error_FileManagerCrash";
        public const string Error_CantSaveToLocation = "Messages.Error_CantSaveToLocation";
        /// <summary>
        /// The _Format suffix belongs to both the field name and the key string. Dropping it from
        /// only one of the two would break the name-equals-value pattern that every other constant
        /// here keeps.
        /// </summary>
        public const string Error_ProcessNotResponding_Format = "Messages.Error_ProcessNotResponding_Format";
        public const string Error_InputFileCorrupted = "Messages.Error_InputFileCorrupted";
        public const string Error_LicenseExpired = "Messages.Error_LicenseExpired";
        /// <summary>
        /// "Messages.Error_LicenseExpired" and "Messages.Error_TrialLicenseExpired" differ only by
        /// the inserted word Trial. Choosing the wrong field still compiles and simply resolves to
        /// the other entry.
        /// </summary>
        public const string Error_TrialLicenseExpired = "Messages.Error_TrialLicenseExpired";
        public const string Error_ComparisonFilesIdentical = "Messages.Error_ComparisonFilesIdentical";
        /// <summary>
        /// These three keys share one leading name segment. That segment is also part of each
        /// string, so moving them into another naming group means changing the name and the value
        /// together.
        /// </summary>
        public const string Outlook_AttachmentsTooLarge = "Messages.Outlook_AttachmentsTooLarge";
        public const string Outlook_DialogOpen = "Messages.Outlook_DialogOpen";
        public const string Outlook_ExportFailed_Generic = "Messages.Outlook_ExportFailed_Generic";
        public const string SharePoint_AuthExpiredUserAction = "Messages.SharePoint_AuthExpiredUserAction";
        public const string SharePoint_TenantMismatch = "Messages.SharePoint_TenantMismatch";
        public const string Export_Email_CreateFailed = "Messages.Export_Email_CreateFailed";
        /// <summary>
        /// Exporter keys come in several separate runs, and more of them appear near the end of the
        /// class. Nothing here requires a new exporter key to sit next to the others.
        /// </summary>
        public const string Exporter_Clipboard_FilesCopied = "Messages.Exporter_Clipboard_FilesCopied";
        public const string Exporter_Print_Success = "Messages.Exporter_Print_Success";
        public const string Exporter_Renvobex_Success = "Messages.Exporter_Renvobex_Success";
        public const string Exporter_Open_Success = "Messages.Exporter_Open_Success";
        public const string Exporter_Imanage_Success = "Messages.Exporter_Imanage_Success";
        public const string Exporter_Imanage_Cancelled = "Messages.Exporter_Imanage_Cancelled";
        public const string Exporter_QuickSave_Success = "Messages.Exporter_QuickSave_Success";
        public const string Exporter_NetDocuments_Success = "Messages.Exporter_NetDocuments_Success";
        /// <summary>
        /// This key sits among the exporter keys, but its value begins "Messages.Error_". A search
        /// for "Messages.Exporter_" therefore misses it.
        /// </summary>
        public const string Error_SingleFileExporter = "Messages.Error_SingleFileExporter";
        /// <summary>
        /// Save success, failure and cancel are three distinct strings. The generic failure key
        /// further down is a separate entry that carries _Format, so it is not a fourth member of
        /// this set.
        /// </summary>
        public const string Exporter_Save_Successful = "Messages.Exporter_Save_Successful";
        public const string Exporter_Save_Failed = "Messages.Exporter_Save_Failed";
        public const string Exporter_Save_Cancelled = "Messages.Exporter_Save_Cancelled";
        public const string Exporter_Email_Success = "Messages.Exporter_Email_Success";
        public const string ExportDialog_SaveOrOpen = "Messages.ExportDialog_SaveOrOpen";
        public const string ExportDialog_RememberMyChoice = "Messages.ExportDialog_RememberMyChoice";
        /// <summary>
        /// "Messages.ExportDialog_UnsavedChanges" is a strict prefix of this key. A StartsWith test
        /// would match both, while exact equality keeps them apart.
        /// </summary>
        public const string ExportDialog_UnsavedChanges_Message = "Messages.ExportDialog_UnsavedChanges_Message";
        public const string ExportDialog_UnsavedChanges = "Messages.ExportDialog_UnsavedChanges";
        public const string ExportDialog_WouldYouLikeToSave = "Messages.ExportDialog_WouldYouLikeToSave";
        public const string Error_CannotCompareFolders = "Messages.Error_CannotCompareFolders";
        /// <summary>
        /// This key and Error_UnsupportedFileType near the end are two independent entries. Picking
        /// one over the other selects a different key, not a different form of the same one.
        /// </summary>
        public const string Error_UnsupportedFileType_Format = "Messages.Error_UnsupportedFileType_Format";
        public const string DialogFilter_CompatibleFiles = "Messages.DialogFilter_CompatibleFiles";
        public const string Error_UnableToObfuscateFiles = "Messages.Error_UnableToObfuscateFiles";
        /// <summary>
        /// All four SwitchChannel_ keys are contiguous, and no other key in the class uses that
        /// prefix.
        /// </summary>
        public const string SwitchChannel_UseUpdateFunc = "Messages.SwitchChannel_UseUpdateFunc";
        public const string SwitchChannel_DowngradeWarning = "Messages.SwitchChannel_DowngradeWarning";
        public const string SwitchChannel_UnknownChannel = "Messages.SwitchChannel_UnknownChannel";
        public const string SwitchChannel_Current_Label = "Messages.SwitchChannel_Current_Label";
        public const string NetDocuments_NotDetected = "Messages.NetDocuments_NotDetected";
        /// <summary>
        /// In this run the severity word (Error, Warn, Info) comes after the RedlineProfile_
        /// segment, unlike the class-wide keys where Error_ leads. Both orders exist, so a new key
        /// must match its own field name letter for letter, whichever order it uses.
        /// </summary>
        public const string RedlineProfile_Error_SaveFailed = "Messages.RedlineProfile_Error_SaveFailed";
        public const string RedlineProfile_Error_RemoveFailed = "Messages.RedlineProfile_Error_RemoveFailed";
        public const string RedlineProfile_Error_Export_Format = "Messages.RedlineProfile_Error_Export_Format";
        public const string RedlineProfile_Rename_NameExists_Format = "Messages.RedlineProfile_Rename_NameExists_Format";
        public const string RedlineProfile_Warn_NotImported_Format = "Messages.RedlineProfile_Warn_NotImported_Format";
        public const string RedlineProfile_Info_Imported_Success_Format = "Messages.RedlineProfile_Info_Imported_Success_Format";
        public const string RedlineProfile_Error_Import_Format = "Messages.RedlineProfile_Error_Import_Format";
        /// <summary>
        /// The four LogsExporter_ keys are the only ones with that prefix. Their values start
        /// "Messages.LogsExporter_", which a search for "Messages.Exporter_" does not match.
        /// </summary>
        public const string LogsExporter_Error_PrepareLogs = "Messages.LogsExporter_Error_PrepareLogs";
        public const string LogsExporter_Info_UnableToOpenOutlook = "Messages.LogsExporter_Info_UnableToOpenOutlook";
        public const string LogsExporter_Email_Subject = "Messages.LogsExporter_Email_Subject";
        public const string LogsExporter_SaveDialog_Filter = "Messages.LogsExporter_SaveDialog_Filter";
        public const string Error_Export_Unknown = "Messages.Error_Export_Unknown";
        /// <summary>
        /// Confirm_ keys appear here and again further down. The leading word is part of the
        /// string, so Confirm_DeactivateDesktop and the later Confirm_ keys share the prefix
        /// "Messages.Confirm_".
        /// </summary>
        public const string Confirm_DeactivateDesktop = "Messages.Confirm_DeactivateDesktop";
        public const string Error_Upload_Unknown = "Messages.Error_Upload_Unknown";
        public const string Error_FileUploadFailed = "Messages.Error_FileUploadFailed";
        public const string Error_FileNotFound = "Messages.Error_FileNotFound";
        /// <summary>
        /// Warn_ and Warning_ are both used as leading words in this class. They produce different
        /// strings, so "Messages.Warn_Print_TryAgain" can never equal a Warning_ key with the same
        /// ending.
        /// </summary>
        public const string Warn_Print_TryAgain = "Messages.Warn_Print_TryAgain";
        public const string Error_InvalidPathName = "Messages.Error_InvalidPathName";
        public const string Error_NoGraphSelected = "Messages.Error_NoGraphSelected";
        public const string Error_CannotSaveInvalidPath = "Messages.Error_CannotSaveInvalidPath";
        /// <summary>
        /// Confirm_OverwritePath_Format and Info_PathSaved_Format both end in _Format. The suffix
        /// stays in each value, giving "Messages.Info_PathSaved_Format".
        /// </summary>
        public const string Confirm_OverwritePath_Format = "Messages.Confirm_OverwritePath_Format";
        public const string Info_PathSaved_Format = "Messages.Info_PathSaved_Format";
        public const string Error_DefaultProfileDeleteBlocked = "Messages.Error_DefaultProfileDeleteBlocked";
        public const string Confirm_DeleteProfile_Format = "Messages.Confirm_DeleteProfile_Format";
        public const string Warn_ChangedPages_NoStyle = "Messages.Warn_ChangedPages_NoStyle";
        /// <summary>
        /// These Update_ keys share the "Messages.Update_" prefix with the two update keys near the
        /// top, even though they are declared far apart.
        /// </summary>
        public const string Update_Check_Error_Format = "Messages.Update_Check_Error_Format";
        public const string Update_Question_Format = "Messages.Update_Question_Format";
        public const string Update_Action_UpdateNow = "Messages.Update_Action_UpdateNow";
        public const string Update_Action_UpdateLater = "Messages.Update_Action_UpdateLater";
        public const string Update_FailedToRestart = "Messages.Update_FailedToRestart";
        /// <summary>
        /// The error and warning forms differ by their leading word and by "Some". That gives
        /// "Messages.Error_FilesNotFound_Format" and "Messages.Warning_SomeFilesNotFound_Format" as
        /// two distinct entries.
        /// </summary>
        public const string Error_FilesNotFound_Format = "Messages.Error_FilesNotFound_Format";
        public const string Warning_SomeFilesNotFound_Format = "Messages.Warning_SomeFilesNotFound_Format";
        public const string Error_UnknownCliParam = "Messages.Error_UnknownCliParam";
        public const string OneClick_ContactAdmin = "Messages.OneClick_ContactAdmin";
        public const string OneClick_Configure = "Messages.OneClick_Configure";
        /// <summary>
        /// Exporter_Generic_Success has no _Format suffix, but its failure partner does. The two
        /// halves of the pair are not symmetric, so each has to be chosen by its exact name.
        /// </summary>
        public const string Exporter_Generic_Success = "Messages.Exporter_Generic_Success";
        public const string Exporter_Generic_Failed_Format = "Messages.Exporter_Generic_Failed_Format";
        public const string Help_Open_Browser_Confirm = "Messages.Help_Open_Browser_Confirm";
        public const string RedlineProfile_AddedByAdmin_Warning = "Messages.RedlineProfile_AddedByAdmin_Warning";
        public const string RedlineProfile_MaxProfiles_Format = "Messages.RedlineProfile_MaxProfiles_Format";
        public const string Terms_Decline_Confirm = "Messages.Terms_Decline_Confirm";
        /// <summary>
        /// Seven Vsto_ keys follow one another. Four end in _NotFound_Message, and the remaining
        /// three end in _Error, _Info_Format and _Warn_Format, and every one of those suffixes is
        /// part of its value.
        /// </summary>
        public const string Vsto_Outlook_NotFound_Message = "Messages.Vsto_Outlook_NotFound_Message";
        public const string Vsto_Word_NotFound_Message = "Messages.Vsto_Word_NotFound_Message";
        public const string Vsto_Excel_NotFound_Message = "Messages.Vsto_Excel_NotFound_Message";
        public const string Vsto_Runtime_NotFound_Message = "Messages.Vsto_Runtime_NotFound_Message";
        public const string Vsto_InvalidArchive_Error = "Messages.Vsto_InvalidArchive_Error";
        public const string Vsto_LatestInstalled_Info_Format = "Messages.Vsto_LatestInstalled_Info_Format";
        public const string Vsto_UnknownStatus_Warn_Format = "Messages.Vsto_UnknownStatus_Warn_Format";


        /// <summary>
        /// The blank lines before this key only group the declarations visually. Spacing and
        /// declaration order have no effect on any const value.
        /// </summary>
        public const string ComparisonError_Title_UnableToComplete = "Messages.ComparisonError_Title_UnableToComplete";
        public const string ComparisonError_Content_Default = "Messages.ComparisonError_Content_Default";
        public const string ComparisonError_ShareObfuscatedDocuments = "Messages.ComparisonError_ShareObfuscatedDocuments";
        public const string ComparisonError_SeeMoreText = "Messages.ComparisonError_SeeMoreText";
        public const string ComparisonError_PrivacyPolicy = "Messages.ComparisonError_PrivacyPolicy";
        public const string Error_Generic_SomethingWentWrong = "Messages.Error_Generic_SomethingWentWrong";
        public const string Help_FindOutMorePrefix = "Messages.Help_FindOutMorePrefix";
        public const string Help_KnowledgeBase = "Messages.Help_KnowledgeBase";
        /// <summary>
        /// These three keys differ only in their final segment (FilesOnly, ZippedOnly,
        /// FilesAndZipped). They are mutually distinct, and no one of them is a prefix of another.
        /// </summary>
        public const string Export_Info_UseFilesOnly = "Messages.Export_Info_UseFilesOnly";
        public const string Export_Info_UseZippedOnly = "Messages.Export_Info_UseZippedOnly";
        public const string Export_Info_UseFilesAndZipped = "Messages.Export_Info_UseFilesAndZipped";
        public const string Error_InitializeUIFailed = "Messages.Error_InitializeUIFailed";
        /// <summary>
        /// The body key and the title key follow different naming patterns: one ends in _Body, the
        /// other places StartupError before _Title. Each still equals "Messages." plus its own
        /// name.
        /// </summary>
        public const string Error_ApplicationFailedToStart_Body = "Messages.Error_ApplicationFailedToStart_Body";
        public const string Error_StartupError_Title = "Messages.Error_StartupError_Title";
        public const string Error_EmailContainsComma = "Messages.Error_EmailContainsComma";
        public const string Error_WrongPassword = "Messages.Error_WrongPassword";
        public const string Error_FileProcessing = "Messages.Error_FileProcessing";
        /// <summary>
        /// Error_MipAccessDenied, Error_MipAccessDenied_Format and
        /// Error_MipAccessDeniedCanView_Format are three entries. The last two differ by the word
        /// CanView inserted before _Format, and the first is a strict prefix of both.
        /// </summary>
        public const string Error_MipSignInRequired = "Messages.Error_MipSignInRequired";
        public const string Error_MipAccessDenied = "Messages.Error_MipAccessDenied";
        public const string Error_MipAccessDenied_Format = "Messages.Error_MipAccessDenied_Format";
        public const string Error_MipAccessDeniedCanView_Format = "Messages.Error_MipAccessDeniedCanView_Format";
        public const string Error_MipTransient = "Messages.Error_MipTransient";
        /// <summary>
        /// Both keys here end in _Format, and the word order inside each name is kept exactly in
        /// its value, so "ContactAdminOr" appears verbatim in the string.
        /// </summary>
        public const string Integration_Disabled_ContactAdminOr_Format = "Messages.Integration_Disabled_ContactAdminOr_Format";
        public const string CouldNotLoadResource_DmsMayNeedEnabled_Format = "Messages.CouldNotLoadResource_DmsMayNeedEnabled_Format";
        public const string CouldNotLoadResource_Simple_Format = "Messages.CouldNotLoadResource_Simple_Format";
        /// <summary>
        /// The non-integer key has no _Format suffix, while the range key does. They are separate
        /// strings, not two forms of one entry.
        /// </summary>
        public const string Validation_NotInteger = "Messages.Validation_NotInteger";
        public const string Validation_NumberInRange_Format = "Messages.Validation_NumberInRange_Format";
        public const string Error_ComparisonLaunch_Unknown_Format = "Messages.Error_ComparisonLaunch_Unknown_Format";
        public const string Dialog_DontShowAgain = "Messages.Dialog_DontShowAgain";
        public const string Error_RedlineProfiles_GetFailed = "Messages.Error_RedlineProfiles_GetFailed";
        /// <summary>
        /// The fifteen SystemVerification_ keys from here down sit in one unbroken run, and no key
        /// elsewhere in the class uses that prefix.
        /// </summary>
        public const string SystemVerification_Error_EnvironmentChecks = "Messages.SystemVerification_Error_EnvironmentChecks";
        public const string SystemVerification_OcrFailed_Contact = "Messages.SystemVerification_OcrFailed_Contact";
        public const string SystemVerification_OcrTest_Failed = "Messages.SystemVerification_OcrTest_Failed";
        public const string SystemVerification_RedlineCompare_Failed = "Messages.SystemVerification_RedlineCompare_Failed";
        public const string SystemVerification_PowerPoint_AccessFailed = "Messages.SystemVerification_PowerPoint_AccessFailed";
        public const string SystemVerification_SbsPdf_Failed = "Messages.SystemVerification_SbsPdf_Failed";
        public const string SystemVerification_WordToPdf_Failed = "Messages.SystemVerification_WordToPdf_Failed";
        public const string SystemVerification_PptToPdf_Failed = "Messages.SystemVerification_PptToPdf_Failed";
        public const string SystemVerification_OfficeNotDetected = "Messages.SystemVerification_OfficeNotDetected";
        /// <summary>
        /// This is the only key in the SystemVerification_ run that ends in _Warn. Its neighbours
        /// end in Failed, Contact or NotDetected.
        /// </summary>
        public const string SystemVerification_OutlookNotDetected_Warn = "Messages.SystemVerification_OutlookNotDetected_Warn";
        public const string SystemVerification_ContextMenu_SetupFailed = "Messages.SystemVerification_ContextMenu_SetupFailed";
        public const string SystemVerification_WordAddin_InstallFailed = "Messages.SystemVerification_WordAddin_InstallFailed";
        public const string SystemVerification_WordPdfToDocx_LocateWordFailed = "Messages.SystemVerification_WordPdfToDocx_LocateWordFailed";
        public const string SystemVerification_WordPdfToDocx_ConfigureFailed = "Messages.SystemVerification_WordPdfToDocx_ConfigureFailed";
        public const string SystemVerification_WordSettings_ConfigureFailed = "Messages.SystemVerification_WordSettings_ConfigureFailed";
        public const string Tagging_PlaceholderInstruction = "Messages.Tagging_PlaceholderInstruction";
        public const string ComparisonError_IncludeObfuscatedDocuments = "Messages.ComparisonError_IncludeObfuscatedDocuments";
        public const string ComparisonError_IncludeObfuscatedDocuments_Tooltip = "Messages.ComparisonError_IncludeObfuscatedDocuments_Tooltip";
        public const string ComparisonError_CreatesSupportTicket = "Messages.ComparisonError_CreatesSupportTicket";
        public const string ComparisonError_NotifyProgressByEmail = "Messages.ComparisonError_NotifyProgressByEmail";
        public const string ComparisonError_EmailErrorLogs = "Messages.ComparisonError_EmailErrorLogs";
        public const string Imanage_ChangeVersion = "Messages.Imanage_ChangeVersion";
        public const string Imanage_CompareTwoVersions = "Messages.Imanage_CompareTwoVersions";
        public const string Terms_Checkbox_AcceptRead = "Messages.Terms_Checkbox_AcceptRead";
        /// <summary>
        /// The Activation_UserStatistics_ keys are split into two runs, these three and four more
        /// after a blank line further down. All seven share the prefix
        /// "Messages.Activation_UserStatistics_".
        /// </summary>
        public const string Activation_UserStatistics_ShareUsageData = "Messages.Activation_UserStatistics_ShareUsageData";
        public const string Activation_UserStatistics_WeUseThisData = "Messages.Activation_UserStatistics_WeUseThisData";
        public const string Activation_UserStatistics_About_Paragraph = "Messages.Activation_UserStatistics_About_Paragraph";
        public const string Activation_OfficeAddIns_Header = "Messages.Activation_OfficeAddIns_Header";
        public const string Activation_OfficeAddIns_Word = "Messages.Activation_OfficeAddIns_Word";
        public const string Activation_OfficeAddIns_Outlook = "Messages.Activation_OfficeAddIns_Outlook";
        /// <summary>
        /// Activation_ keys continue for a long stretch and return in later runs. The Activation_
        /// prefix alone does not mark a single contiguous block.
        /// </summary>
        public const string Activation_InstallForFree = "Messages.Activation_InstallForFree";
        public const string Activation_Summary_Header_Success = "Messages.Activation_Summary_Header_Success";
        public const string Activation_Summary_LicenseActivated = "Messages.Activation_Summary_LicenseActivated";
        public const string Activation_Trial_Header = "Messages.Activation_Trial_Header";
        public const string Activation_Trial_Intro = "Messages.Activation_Trial_Intro";
        public const string Activation_Trial_Instructions = "Messages.Activation_Trial_Instructions";
        public const string Activation_Trial_OnceReceived = "Messages.Activation_Trial_OnceReceived";
        public const string Activation_ProductKey_Label = "Messages.Activation_ProductKey_Label";
        public const string Activation_Purchase_Header = "Messages.Activation_Purchase_Header";
        public const string Activation_Purchase_Redirect = "Messages.Activation_Purchase_Redirect";
        public const string Activation_Purchase_IfNothingHappens = "Messages.Activation_Purchase_IfNothingHappens";
        public const string Activation_Purchase_OnceComplete = "Messages.Activation_Purchase_OnceComplete";
        /// <summary>
        /// The eight Activation_Initial_ keys from here on are contiguous and end at the
        /// PurchaseHelp key.
        /// </summary>
        public const string Activation_Initial_Header = "Messages.Activation_Initial_Header";
        public const string Activation_Initial_IHaveProductKey = "Messages.Activation_Initial_IHaveProductKey";
        public const string Activation_Initial_Activate = "Messages.Activation_Initial_Activate";
        public const string Activation_Initial_IDontHaveProductKey = "Messages.Activation_Initial_IDontHaveProductKey";
        public const string Activation_Initial_SelectFromOptions = "Messages.Activation_Initial_SelectFromOptions";
        public const string Activation_Initial_StartFreeTrial = "Messages.Activation_Initial_StartFreeTrial";
        public const string Activation_Initial_PurchaseLicense = "Messages.Activation_Initial_PurchaseLicense";
        public const string Activation_Initial_PurchaseHelp = "Messages.Activation_Initial_PurchaseHelp";
        /// <summary>
        /// Each of these three keys has a different leading word. They fall into no shared group,
        /// and each is matched only by its full string.
        /// </summary>
        public const string ValidationChecklist_Issue_Label = "Messages.ValidationChecklist_Issue_Label";
        public const string Error_CouldNotConnect = "Messages.Error_CouldNotConnect";
        public const string Save_Dialog_Title = "Messages.Save_Dialog_Title";
        public const string TermsAndConditions_PleaseAccept = "Messages.TermsAndConditions_PleaseAccept";

        /// <summary>
        /// These four join the three Activation_UserStatistics_ keys declared earlier. Their
        /// position has no effect on their values.
        /// </summary>
        public const string Activation_UserStatistics_IntroParagraph = "Messages.Activation_UserStatistics_IntroParagraph";
        public const string Activation_UserStatistics_InformDevelopment = "Messages.Activation_UserStatistics_InformDevelopment";
        public const string Activation_UserStatistics_ImprovePerformance = "Messages.Activation_UserStatistics_ImprovePerformance";
        public const string Activation_UserStatistics_FixBugs = "Messages.Activation_UserStatistics_FixBugs";

        /// <summary>
        /// The three Language_ApplyOnNextStart_ keys differ only in their last segment: Message,
        /// RestartNow and StayInApp.
        /// </summary>
        public const string Language_ApplyOnNextStart_Message = "Messages.Language_ApplyOnNextStart_Message";
        public const string Language_ApplyOnNextStart_RestartNow = "Messages.Language_ApplyOnNextStart_RestartNow";
        public const string Language_ApplyOnNextStart_StayInApp = "Messages.Language_ApplyOnNextStart_StayInApp";
        /// <summary>
        /// This Info_ key and the earlier Warn_ChangedPages_NoStyle share the middle segment
        /// ChangedPages. Their leading words differ, so the strings never coincide.
        /// </summary>
        public const string Info_ChangedPages_NoChanges = "Messages.Info_ChangedPages_NoChanges";
        /// <summary>
        /// The Quaritra exporter keys are separate from Exporter_Renvobex_Success. Each pair of field
        /// and value must stay unique.
        /// </summary>
        public const string Exporter_Quaritra_Success = "Messages.Exporter_Quaritra_Success";
        public const string Exporter_Quaritra_Cancelled = "Messages.Exporter_Quaritra_Cancelled";
        public const string Exporter_Quaritra_Failed = "Messages.Exporter_Quaritra_Failed";
        /// <summary>
        /// These Mip keys are declared apart from the earlier Mip block. Being const strings, they
        /// behave exactly as if they had been declared next to those keys.
        /// </summary>
        public const string Error_MipConsentRequired = "Messages.Error_MipConsentRequired";
        public const string Error_MipUnsupported = "Messages.Error_MipUnsupported";
        /// <summary>
        /// Both warnings end in NotExported_Format and differ only in Comparisons versus Documents.
        /// Choosing between them selects a different entry.
        /// </summary>
        public const string Warning_SomeComparisonsNotExported_Format = "Messages.Warning_SomeComparisonsNotExported_Format";
        public const string Warning_SomeDocumentsNotExported_Format = "Messages.Warning_SomeDocumentsNotExported_Format";
        /// <summary>
        /// The six OpenRedline_ keys are contiguous, and no key elsewhere in the class carries that
        /// prefix.
        /// </summary>
        public const string OpenRedline_InvalidLink = "Messages.OpenRedline_InvalidLink";
        public const string OpenRedline_DownloadFailed = "Messages.OpenRedline_DownloadFailed";
        public const string OpenRedline_NotARevision = "Messages.OpenRedline_NotARevision";
        public const string OpenRedline_EngineVersionMismatch = "Messages.OpenRedline_EngineVersionMismatch";
        public const string OpenRedline_RedlineUnavailable = "Messages.OpenRedline_RedlineUnavailable";
        public const string OpenRedline_CannotRecompare = "Messages.OpenRedline_CannotRecompare";
        /// <summary>
        /// The four Activation_ServerUnreachable_ keys differ by their last segment, and the header
        /// key is not a prefix of any of the others.
        /// </summary>
        public const string Activation_ServerUnreachable_Header = "Messages.Activation_ServerUnreachable_Header";
        public const string Activation_ServerUnreachable_Body = "Messages.Activation_ServerUnreachable_Body";
        public const string Activation_ServerUnreachable_TryAgain = "Messages.Activation_ServerUnreachable_TryAgain";
        public const string Activation_ServerUnreachable_EnterProductKey = "Messages.Activation_ServerUnreachable_EnterProductKey";
        /// <summary>
        /// "Messages.Quaritra_" and "Messages.Exporter_Quaritra_" are different prefixes. A search
        /// on one misses the other, and two more Quaritra_ keys appear a few lines below.
        /// </summary>
        public const string Quaritra_InvalidLink = "Messages.Quaritra_InvalidLink";
        public const string Quaritra_TenantNotConfigured_Format = "Messages.Quaritra_TenantNotConfigured_Format";
        public const string Quaritra_DownloadUrlRejected = "Messages.Quaritra_DownloadUrlRejected";
        public const string Quaritra_NoDownloadUrl_Format = "Messages.Quaritra_NoDownloadUrl_Format";
        public const string Activation_CheckingLicense = "Messages.Activation_CheckingLicense";
        public const string Splash_Starting = "Messages.Splash_Starting";
        public const string Link_NetworkFilesPrompt = "Messages.Link_NetworkFilesPrompt";
        /// <summary>
        /// Here the _Format key is declared before its plain partner. Declaration order does not
        /// affect const values, so either order gives the same two strings.
        /// </summary>
        public const string Error_MipWrongTenant_Format = "Messages.Error_MipWrongTenant_Format";
        public const string Error_MipWrongTenant = "Messages.Error_MipWrongTenant";
        /// <summary>
        /// This key pairs with the _Format variant declared much earlier.
        /// "Messages.Error_UnsupportedFileType" is a strict prefix of that variant's value.
        /// </summary>
        public const string Error_UnsupportedFileType = "Messages.Error_UnsupportedFileType";
        public const string Quaritra_NotSignedIn_Format = "Messages.Quaritra_NotSignedIn_Format";
        public const string Quaritra_NoVersions_Format = "Messages.Quaritra_NoVersions_Format";
        /// <summary>
        /// "Messages.Exporter_Clipboard_TextCopied" and "Messages.Exporter_Clipboard_FilesCopied"
        /// share everything up to the last segment, so only exact equality separates them.
        /// </summary>
        public const string Exporter_Clipboard_TextCopied = "Messages.Exporter_Clipboard_TextCopied";
    }
}
