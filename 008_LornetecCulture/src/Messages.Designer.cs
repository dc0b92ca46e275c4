namespace Lornetec.Culture {
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    public class Messages {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Messages() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Lornetec.Culture.Messages", typeof(Messages).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string Activation_Balloon_Content {
            get {
                return ResourceManager.GetString("Activation_Balloon_Content", resourceCulture);
            }
        }
        
        public static string Activation_Balloon_Title {
            get {
                return ResourceManager.GetString("Activation_Balloon_Title", resourceCulture);
            }
        }
        
        public static string Activation_CheckingLicense {
            get {
                return ResourceManager.GetString("Activation_CheckingLicense", resourceCulture);
            }
        }
        
        public static string Activation_Initial_Activate {
            get {
                return ResourceManager.GetString("Activation_Initial_Activate", resourceCulture);
            }
        }
        
        public static string Activation_Initial_Header {
            get {
                return ResourceManager.GetString("Activation_Initial_Header", resourceCulture);
            }
        }
        
        public static string Activation_Initial_IDontHaveProductKey {
            get {
                return ResourceManager.GetString("Activation_Initial_IDontHaveProductKey", resourceCulture);
            }
        }
        
        public static string Activation_Initial_IHaveProductKey {
            get {
                return ResourceManager.GetString("Activation_Initial_IHaveProductKey", resourceCulture);
            }
        }
        
        public static string Activation_Initial_PurchaseHelp {
            get {
                return ResourceManager.GetString("Activation_Initial_PurchaseHelp", resourceCulture);
            }
        }
        
        public static string Activation_Initial_PurchaseLicense {
            get {
                return ResourceManager.GetString("Activation_Initial_PurchaseLicense", resourceCulture);
            }
        }
        
        public static string Activation_Initial_SelectFromOptions {
            get {
                return ResourceManager.GetString("Activation_Initial_SelectFromOptions", resourceCulture);
            }
        }
        
        public static string Activation_Initial_StartFreeTrial {
            get {
                return ResourceManager.GetString("Activation_Initial_StartFreeTrial", resourceCulture);
            }
        }
        
        public static string Activation_InstallForFree {
            get {
                return ResourceManager.GetString("Activation_InstallForFree", resourceCulture);
            }
        }
        
        public static string Activation_OfficeAddIns_Header {
            get {
                return ResourceManager.GetString("Activation_OfficeAddIns_Header", resourceCulture);
            }
        }
        
        public static string Activation_OfficeAddIns_Outlook {
            get {
                return ResourceManager.GetString("Activation_OfficeAddIns_Outlook", resourceCulture);
            }
        }
        
        public static string Activation_OfficeAddIns_Word {
            get {
                return ResourceManager.GetString("Activation_OfficeAddIns_Word", resourceCulture);
            }
        }
        
        public static string Activation_ProductKey_Label {
            get {
                return ResourceManager.GetString("Activation_ProductKey_Label", resourceCulture);
            }
        }
        
        public static string Activation_Purchase_Header {
            get {
                return ResourceManager.GetString("Activation_Purchase_Header", resourceCulture);
            }
        }
        
        public static string Activation_Purchase_IfNothingHappens {
            get {
                return ResourceManager.GetString("Activation_Purchase_IfNothingHappens", resourceCulture);
            }
        }
        
        public static string Activation_Purchase_OnceComplete {
            get {
                return ResourceManager.GetString("Activation_Purchase_OnceComplete", resourceCulture);
            }
        }
        
        public static string Activation_Purchase_Redirect {
            get {
                return ResourceManager.GetString("Activation_Purchase_Redirect", resourceCulture);
            }
        }
        
        public static string Activation_ServerUnreachable_Body {
            get {
                return ResourceManager.GetString("Activation_ServerUnreachable_Body", resourceCulture);
            }
        }
        
        public static string Activation_ServerUnreachable_EnterProductKey {
            get {
                return ResourceManager.GetString("Activation_ServerUnreachable_EnterProductKey", resourceCulture);
            }
        }
        
        public static string Activation_ServerUnreachable_Header {
            get {
                return ResourceManager.GetString("Activation_ServerUnreachable_Header", resourceCulture);
            }
        }
        
        public static string Activation_ServerUnreachable_TryAgain {
            get {
                return ResourceManager.GetString("Activation_ServerUnreachable_TryAgain", resourceCulture);
            }
        }
        
        public static string Activation_Summary_Header_Success {
            get {
                return ResourceManager.GetString("Activation_Summary_Header_Success", resourceCulture);
            }
        }
        
        public static string Activation_Summary_LicenseActivated {
            get {
                return ResourceManager.GetString("Activation_Summary_LicenseActivated", resourceCulture);
            }
        }
        
        public static string Activation_Trial_Header {
            get {
                return ResourceManager.GetString("Activation_Trial_Header", resourceCulture);
            }
        }
        
        public static string Activation_Trial_Instructions {
            get {
                return ResourceManager.GetString("Activation_Trial_Instructions", resourceCulture);
            }
        }
        
        public static string Activation_Trial_Intro {
            get {
                return ResourceManager.GetString("Activation_Trial_Intro", resourceCulture);
            }
        }
        
        public static string Activation_Trial_OnceReceived {
            get {
                return ResourceManager.GetString("Activation_Trial_OnceReceived", resourceCulture);
            }
        }
        
        public static string Activation_UserStatistics_About_Paragraph {
            get {
                return ResourceManager.GetString("Activation_UserStatistics_About_Paragraph", resourceCulture);
            }
        }
        
        public static string Activation_UserStatistics_FixBugs {
            get {
                return ResourceManager.GetString("Activation_UserStatistics_FixBugs", resourceCulture);
            }
        }
        
        public static string Activation_UserStatistics_ImprovePerformance {
            get {
                return ResourceManager.GetString("Activation_UserStatistics_ImprovePerformance", resourceCulture);
            }
        }
        
        public static string Activation_UserStatistics_InformDevelopment {
            get {
                return ResourceManager.GetString("Activation_UserStatistics_InformDevelopment", resourceCulture);
            }
        }
        
        public static string Activation_UserStatistics_IntroParagraph {
            get {
                return ResourceManager.GetString("Activation_UserStatistics_IntroParagraph", resourceCulture);
            }
        }
        
        public static string Activation_UserStatistics_ShareUsageData {
            get {
                return ResourceManager.GetString("Activation_UserStatistics_ShareUsageData", resourceCulture);
            }
        }
        
        public static string Activation_UserStatistics_WeUseThisData {
            get {
                return ResourceManager.GetString("Activation_UserStatistics_WeUseThisData", resourceCulture);
            }
        }
        
        public static string ComparisonError_Content_Default {
            get {
                return ResourceManager.GetString("ComparisonError_Content_Default", resourceCulture);
            }
        }
        
        public static string ComparisonError_CreatesSupportTicket {
            get {
                return ResourceManager.GetString("ComparisonError_CreatesSupportTicket", resourceCulture);
            }
        }
        
        public static string ComparisonError_EmailErrorLogs {
            get {
                return ResourceManager.GetString("ComparisonError_EmailErrorLogs", resourceCulture);
            }
        }
        
        public static string ComparisonError_IncludeObfuscatedDocuments {
            get {
                return ResourceManager.GetString("ComparisonError_IncludeObfuscatedDocuments", resourceCulture);
            }
        }
        
        public static string ComparisonError_IncludeObfuscatedDocuments_Tooltip {
            get {
                return ResourceManager.GetString("ComparisonError_IncludeObfuscatedDocuments_Tooltip", resourceCulture);
            }
        }
        
        public static string ComparisonError_NotifyProgressByEmail {
            get {
                return ResourceManager.GetString("ComparisonError_NotifyProgressByEmail", resourceCulture);
            }
        }
        
        public static string ComparisonError_PrivacyPolicy {
            get {
                return ResourceManager.GetString("ComparisonError_PrivacyPolicy", resourceCulture);
            }
        }
        
        public static string ComparisonError_SeeMoreText {
            get {
                return ResourceManager.GetString("ComparisonError_SeeMoreText", resourceCulture);
            }
        }
        
        public static string ComparisonError_ShareObfuscatedDocuments {
            get {
                return ResourceManager.GetString("ComparisonError_ShareObfuscatedDocuments", resourceCulture);
            }
        }
        
        public static string ComparisonError_Title_UnableToComplete {
            get {
                return ResourceManager.GetString("ComparisonError_Title_UnableToComplete", resourceCulture);
            }
        }
        
        public static string Confirm_DeactivateDesktop {
            get {
                return ResourceManager.GetString("Confirm_DeactivateDesktop", resourceCulture);
            }
        }
        
        public static string Confirm_DeleteProfile_Format {
            get {
                return ResourceManager.GetString("Confirm_DeleteProfile_Format", resourceCulture);
            }
        }
        
        public static string Confirm_OverwritePath_Format {
            get {
                return ResourceManager.GetString("Confirm_OverwritePath_Format", resourceCulture);
            }
        }
        
        public static string CouldNotLoadResource_DmsMayNeedEnabled_Format {
            get {
                return ResourceManager.GetString("CouldNotLoadResource_DmsMayNeedEnabled_Format", resourceCulture);
            }
        }
        
        public static string CouldNotLoadResource_Simple_Format {
            get {
                return ResourceManager.GetString("CouldNotLoadResource_Simple_Format", resourceCulture);
            }
        }
        
        public static string Dialog_DontShowAgain {
            get {
                return ResourceManager.GetString("Dialog_DontShowAgain", resourceCulture);
            }
        }
        
        public static string DialogFilter_CompatibleFiles {
            get {
                return ResourceManager.GetString("DialogFilter_CompatibleFiles", resourceCulture);
            }
        }
        
        public static string Quaritra_DownloadUrlRejected {
            get {
                return ResourceManager.GetString("Quaritra_DownloadUrlRejected", resourceCulture);
            }
        }
        
        public static string Quaritra_InvalidLink {
            get {
                return ResourceManager.GetString("Quaritra_InvalidLink", resourceCulture);
            }
        }
        
        public static string Quaritra_NoDownloadUrl_Format {
            get {
                return ResourceManager.GetString("Quaritra_NoDownloadUrl_Format", resourceCulture);
            }
        }
        
        public static string Quaritra_NotSignedIn_Format {
            get {
                return ResourceManager.GetString("Quaritra_NotSignedIn_Format", resourceCulture);
            }
        }
        
        public static string Quaritra_NoVersions_Format {
            get {
                return ResourceManager.GetString("Quaritra_NoVersions_Format", resourceCulture);
            }
        }
        
        public static string Quaritra_TenantNotConfigured_Format {
            get {
                return ResourceManager.GetString("Quaritra_TenantNotConfigured_Format", resourceCulture);
            }
        }
        
        public static string Error_ApplicationFailedToStart_Body {
            get {
                return ResourceManager.GetString("Error_ApplicationFailedToStart_Body", resourceCulture);
            }
        }
        
        public static string Error_BackgroundActivationFailed {
            get {
                return ResourceManager.GetString("Error_BackgroundActivationFailed", resourceCulture);
            }
        }
        
        public static string Error_CannotCompareFolders {
            get {
                return ResourceManager.GetString("Error_CannotCompareFolders", resourceCulture);
            }
        }
        
        public static string Error_CannotSaveInvalidPath {
            get {
                return ResourceManager.GetString("Error_CannotSaveInvalidPath", resourceCulture);
            }
        }
        
        public static string Error_CantSaveToLocation {
            get {
                return ResourceManager.GetString("Error_CantSaveToLocation", resourceCulture);
            }
        }
        
        public static string Error_ComparisonFilesIdentical {
            get {
                return ResourceManager.GetString("Error_ComparisonFilesIdentical", resourceCulture);
            }
        }
        
        public static string Error_ComparisonLaunch_Unknown_Format {
            get {
                return ResourceManager.GetString("Error_ComparisonLaunch_Unknown_Format", resourceCulture);
            }
        }
        
        public static string Error_CouldNotConnect {
            get {
                return ResourceManager.GetString("Error_CouldNotConnect", resourceCulture);
            }
        }
        
        public static string Error_DefaultProfileDeleteBlocked {
            get {
                return ResourceManager.GetString("Error_DefaultProfileDeleteBlocked", resourceCulture);
            }
        }
        
        public static string Error_EmailContainsComma {
            get {
                return ResourceManager.GetString("Error_EmailContainsComma", resourceCulture);
            }
        }
        
        public static string Error_EmailNotValid {
            get {
                return ResourceManager.GetString("Error_EmailNotValid", resourceCulture);
            }
        }
        
        public static string Error_Export_Unknown {
            get {
                return ResourceManager.GetString("Error_Export_Unknown", resourceCulture);
            }
        }
        
        public static string Error_ExportToPdf {
            get {
                return ResourceManager.GetString("Error_ExportToPdf", resourceCulture);
            }
        }
        
        public static string Error_FileManagerCrash {
            get {
                return ResourceManager.GetString("Error_FileManagerCrash", resourceCulture);
            }
        }
        
        public static string Error_FileNotFound {
            get {
                return ResourceManager.GetString("Error_FileNotFound", resourceCulture);
            }
        }
        
        public static string Error_FileProcessing {
            get {
                return ResourceManager.GetString("Error_FileProcessing", resourceCulture);
            }
        }
        
        public static string Error_FilesNotFound_Format {
            get {
                return ResourceManager.GetString("Error_FilesNotFound_Format", resourceCulture);
            }
        }
        
        public static string Error_FileUploadFailed {
            get {
                return ResourceManager.GetString("Error_FileUploadFailed", resourceCulture);
            }
        }
        
        public static string Error_Generic_SomethingWentWrong {
            get {
                return ResourceManager.GetString("Error_Generic_SomethingWentWrong", resourceCulture);
            }
        }
        
        public static string Error_InitializeUIFailed {
            get {
                return ResourceManager.GetString("Error_InitializeUIFailed", resourceCulture);
            }
        }
        
        public static string Error_InputFileCorrupted {
            get {
                return ResourceManager.GetString("Error_InputFileCorrupted", resourceCulture);
            }
        }
        
        public static string Error_InvalidPathName {
            get {
                return ResourceManager.GetString("Error_InvalidPathName", resourceCulture);
            }
        }
        
        public static string Error_LicenseExpired {
            get {
                return ResourceManager.GetString("Error_LicenseExpired", resourceCulture);
            }
        }
        
        public static string Error_MipAccessDenied {
            get {
                return ResourceManager.GetString("Error_MipAccessDenied", resourceCulture);
            }
        }
        
        public static string Error_MipAccessDenied_Format {
            get {
                return ResourceManager.GetString("Error_MipAccessDenied_Format", resourceCulture);
            }
        }
        
        public static string Error_MipAccessDeniedCanView_Format {
            get {
                return ResourceManager.GetString("Error_MipAccessDeniedCanView_Format", resourceCulture);
            }
        }
        
        public static string Error_MipConsentRequired {
            get {
                return ResourceManager.GetString("Error_MipConsentRequired", resourceCulture);
            }
        }
        
        public static string Error_MipSignInRequired {
            get {
                return ResourceManager.GetString("Error_MipSignInRequired", resourceCulture);
            }
        }
        
        public static string Error_MipTransient {
            get {
                return ResourceManager.GetString("Error_MipTransient", resourceCulture);
            }
        }
        
        public static string Error_MipUnsupported {
            get {
                return ResourceManager.GetString("Error_MipUnsupported", resourceCulture);
            }
        }
        
        public static string Error_MipWrongTenant {
            get {
                return ResourceManager.GetString("Error_MipWrongTenant", resourceCulture);
            }
        }
        
        public static string Error_MipWrongTenant_Format {
            get {
                return ResourceManager.GetString("Error_MipWrongTenant_Format", resourceCulture);
            }
        }
        
        public static string Error_NoGraphSelected {
            get {
                return ResourceManager.GetString("Error_NoGraphSelected", resourceCulture);
            }
        }
        
        public static string Error_ProcessNotResponding_Format {
            get {
                return ResourceManager.GetString("Error_ProcessNotResponding_Format", resourceCulture);
            }
        }
        
        public static string Error_RedlineProfiles_GetFailed {
            get {
                return ResourceManager.GetString("Error_RedlineProfiles_GetFailed", resourceCulture);
            }
        }
        
        public static string Error_SingleFileExporter {
            get {
                return ResourceManager.GetString("Error_SingleFileExporter", resourceCulture);
            }
        }
        
        public static string Error_StartupError_Title {
            get {
                return ResourceManager.GetString("Error_StartupError_Title", resourceCulture);
            }
        }
        
        public static string Error_TrialLicenseExpired {
            get {
                return ResourceManager.GetString("Error_TrialLicenseExpired", resourceCulture);
            }
        }
        
        public static string Error_UnableToObfuscateFiles {
            get {
                return ResourceManager.GetString("Error_UnableToObfuscateFiles", resourceCulture);
            }
        }
        
        public static string Error_Unknown {
            get {
                return ResourceManager.GetString("Error_Unknown", resourceCulture);
            }
        }
        
        public static string Error_UnknownCliParam {
            get {
                return ResourceManager.GetString("Error_UnknownCliParam", resourceCulture);
            }
        }
        
        public static string Error_UnsupportedFileType {
            get {
                return ResourceManager.GetString("Error_UnsupportedFileType", resourceCulture);
            }
        }
        
        public static string Error_UnsupportedFileType_Format {
            get {
                return ResourceManager.GetString("Error_UnsupportedFileType_Format", resourceCulture);
            }
        }
        
        public static string Error_Upload_Unknown {
            get {
                return ResourceManager.GetString("Error_Upload_Unknown", resourceCulture);
            }
        }
        
        public static string Error_ViewerCrash {
            get {
                return ResourceManager.GetString("Error_ViewerCrash", resourceCulture);
            }
        }
        
        public static string Error_WrongPassword {
            get {
                return ResourceManager.GetString("Error_WrongPassword", resourceCulture);
            }
        }
        
        public static string Export_Email_CreateFailed {
            get {
                return ResourceManager.GetString("Export_Email_CreateFailed", resourceCulture);
            }
        }
        
        public static string Export_Info_UseFilesAndZipped {
            get {
                return ResourceManager.GetString("Export_Info_UseFilesAndZipped", resourceCulture);
            }
        }
        
        public static string Export_Info_UseFilesOnly {
            get {
                return ResourceManager.GetString("Export_Info_UseFilesOnly", resourceCulture);
            }
        }
        
        public static string Export_Info_UseZippedOnly {
            get {
                return ResourceManager.GetString("Export_Info_UseZippedOnly", resourceCulture);
            }
        }
        
        public static string ExportDialog_RememberMyChoice {
            get {
                return ResourceManager.GetString("ExportDialog_RememberMyChoice", resourceCulture);
            }
        }
        
        public static string ExportDialog_SaveOrOpen {
            get {
                return ResourceManager.GetString("ExportDialog_SaveOrOpen", resourceCulture);
            }
        }
        
        public static string ExportDialog_UnsavedChanges {
            get {
                return ResourceManager.GetString("ExportDialog_UnsavedChanges", resourceCulture);
            }
        }
        
        public static string ExportDialog_UnsavedChanges_Message {
            get {
                return ResourceManager.GetString("ExportDialog_UnsavedChanges_Message", resourceCulture);
            }
        }
        
        public static string ExportDialog_WouldYouLikeToSave {
            get {
                return ResourceManager.GetString("ExportDialog_WouldYouLikeToSave", resourceCulture);
            }
        }
        
        public static string Exporter_Clipboard_FilesCopied {
            get {
                return ResourceManager.GetString("Exporter_Clipboard_FilesCopied", resourceCulture);
            }
        }
        
        public static string Exporter_Clipboard_TextCopied {
            get {
                return ResourceManager.GetString("Exporter_Clipboard_TextCopied", resourceCulture);
            }
        }
        
        public static string Exporter_Email_Success {
            get {
                return ResourceManager.GetString("Exporter_Email_Success", resourceCulture);
            }
        }
        
        public static string Exporter_Renvobex_Success {
            get {
                return ResourceManager.GetString("Exporter_Renvobex_Success", resourceCulture);
            }
        }
        
        public static string Exporter_Quaritra_Cancelled {
            get {
                return ResourceManager.GetString("Exporter_Quaritra_Cancelled", resourceCulture);
            }
        }
        
        public static string Exporter_Quaritra_Failed {
            get {
                return ResourceManager.GetString("Exporter_Quaritra_Failed", resourceCulture);
            }
        }
        
        public static string Exporter_Quaritra_Success {
            get {
                return ResourceManager.GetString("Exporter_Quaritra_Success", resourceCulture);
            }
        }
        
        public static string Exporter_Generic_Failed_Format {
            get {
                return ResourceManager.GetString("Exporter_Generic_Failed_Format", resourceCulture);
            }
        }
        
        public static string Exporter_Generic_Success {
            get {
                return ResourceManager.GetString("Exporter_Generic_Success", resourceCulture);
            }
        }
        
        public static string Exporter_Imanage_Cancelled {
            get {
                return ResourceManager.GetString("Exporter_Imanage_Cancelled", resourceCulture);
            }
        }
        
        public static string Exporter_Imanage_Success {
            get {
                return ResourceManager.GetString("Exporter_Imanage_Success", resourceCulture);
            }
        }
        
        public static string Exporter_NetDocuments_Success {
            get {
                return ResourceManager.GetString("Exporter_NetDocuments_Success", resourceCulture);
            }
        }
        
        public static string Exporter_Open_Success {
            get {
                return ResourceManager.GetString("Exporter_Open_Success", resourceCulture);
            }
        }
        
        public static string Exporter_Print_Success {
            get {
                return ResourceManager.GetString("Exporter_Print_Success", resourceCulture);
            }
        }
        
        public static string Exporter_QuickSave_Success {
            get {
                return ResourceManager.GetString("Exporter_QuickSave_Success", resourceCulture);
            }
        }
        
        public static string Exporter_Save_Cancelled {
            get {
                return ResourceManager.GetString("Exporter_Save_Cancelled", resourceCulture);
            }
        }
        
        public static string Exporter_Save_Failed {
            get {
                return ResourceManager.GetString("Exporter_Save_Failed", resourceCulture);
            }
        }
        
        public static string Exporter_Save_Successful {
            get {
                return ResourceManager.GetString("Exporter_Save_Successful", resourceCulture);
            }
        }
        
        public static string Help_FindOutMorePrefix {
            get {
                return ResourceManager.GetString("Help_FindOutMorePrefix", resourceCulture);
            }
        }
        
        public static string Help_KnowledgeBase {
            get {
                return ResourceManager.GetString("Help_KnowledgeBase", resourceCulture);
            }
        }
        
        public static string Help_Open_Browser_Confirm {
            get {
                return ResourceManager.GetString("Help_Open_Browser_Confirm", resourceCulture);
            }
        }
        
        public static string Imanage_ChangeVersion {
            get {
                return ResourceManager.GetString("Imanage_ChangeVersion", resourceCulture);
            }
        }
        
        public static string Imanage_CompareTwoVersions {
            get {
                return ResourceManager.GetString("Imanage_CompareTwoVersions", resourceCulture);
            }
        }
        
        public static string Imanage_SystemBrowserSignin_Confirm {
            get {
                return ResourceManager.GetString("Imanage_SystemBrowserSignin_Confirm", resourceCulture);
            }
        }
        
        public static string Imanage_SystemBrowserSignin_DontShowAgain {
            get {
                return ResourceManager.GetString("Imanage_SystemBrowserSignin_DontShowAgain", resourceCulture);
            }
        }
        
        public static string Imanage_SystemBrowserSignin_Failure_Body {
            get {
                return ResourceManager.GetString("Imanage_SystemBrowserSignin_Failure_Body", resourceCulture);
            }
        }
        
        public static string Imanage_SystemBrowserSignin_Failure_Title {
            get {
                return ResourceManager.GetString("Imanage_SystemBrowserSignin_Failure_Title", resourceCulture);
            }
        }
        
        public static string Imanage_SystemBrowserSignin_OpenBrowser {
            get {
                return ResourceManager.GetString("Imanage_SystemBrowserSignin_OpenBrowser", resourceCulture);
            }
        }
        
        public static string Imanage_SystemBrowserSignin_Success_Body {
            get {
                return ResourceManager.GetString("Imanage_SystemBrowserSignin_Success_Body", resourceCulture);
            }
        }
        
        public static string Imanage_SystemBrowserSignin_Success_Title {
            get {
                return ResourceManager.GetString("Imanage_SystemBrowserSignin_Success_Title", resourceCulture);
            }
        }
        
        public static string Imanage_SystemBrowserSignin_Title {
            get {
                return ResourceManager.GetString("Imanage_SystemBrowserSignin_Title", resourceCulture);
            }
        }
        
        public static string Imanage_SystemBrowserSignin_Waiting {
            get {
                return ResourceManager.GetString("Imanage_SystemBrowserSignin_Waiting", resourceCulture);
            }
        }
        
        public static string Info_ChangedPages_NoChanges {
            get {
                return ResourceManager.GetString("Info_ChangedPages_NoChanges", resourceCulture);
            }
        }
        
        public static string Info_PathSaved_Format {
            get {
                return ResourceManager.GetString("Info_PathSaved_Format", resourceCulture);
            }
        }
        
        public static string Integration_Disabled_ContactAdminOr_Format {
            get {
                return ResourceManager.GetString("Integration_Disabled_ContactAdminOr_Format", resourceCulture);
            }
        }
        
        public static string Language_ApplyOnNextStart_Message {
            get {
                return ResourceManager.GetString("Language_ApplyOnNextStart_Message", resourceCulture);
            }
        }
        
        public static string Language_ApplyOnNextStart_RestartNow {
            get {
                return ResourceManager.GetString("Language_ApplyOnNextStart_RestartNow", resourceCulture);
            }
        }
        
        public static string Language_ApplyOnNextStart_StayInApp {
            get {
                return ResourceManager.GetString("Language_ApplyOnNextStart_StayInApp", resourceCulture);
            }
        }
        
        public static string Link_NetworkFilesPrompt {
            get {
                return ResourceManager.GetString("Link_NetworkFilesPrompt", resourceCulture);
            }
        }
        
        public static string LogsExporter_Email_Subject {
            get {
                return ResourceManager.GetString("LogsExporter_Email_Subject", resourceCulture);
            }
        }
        
        public static string LogsExporter_Error_PrepareLogs {
            get {
                return ResourceManager.GetString("LogsExporter_Error_PrepareLogs", resourceCulture);
            }
        }
        
        public static string LogsExporter_Info_UnableToOpenOutlook {
            get {
                return ResourceManager.GetString("LogsExporter_Info_UnableToOpenOutlook", resourceCulture);
            }
        }
        
        public static string LogsExporter_SaveDialog_Filter {
            get {
                return ResourceManager.GetString("LogsExporter_SaveDialog_Filter", resourceCulture);
            }
        }
        
        public static string NetDocuments_NotDetected {
            get {
                return ResourceManager.GetString("NetDocuments_NotDetected", resourceCulture);
            }
        }
        
        public static string OneClick_Configure {
            get {
                return ResourceManager.GetString("OneClick_Configure", resourceCulture);
            }
        }
        
        public static string OneClick_ContactAdmin {
            get {
                return ResourceManager.GetString("OneClick_ContactAdmin", resourceCulture);
            }
        }
        
        public static string OpenRedline_CannotRecompare {
            get {
                return ResourceManager.GetString("OpenRedline_CannotRecompare", resourceCulture);
            }
        }
        
        public static string OpenRedline_DownloadFailed {
            get {
                return ResourceManager.GetString("OpenRedline_DownloadFailed", resourceCulture);
            }
        }
        
        public static string OpenRedline_EngineVersionMismatch {
            get {
                return ResourceManager.GetString("OpenRedline_EngineVersionMismatch", resourceCulture);
            }
        }
        
        public static string OpenRedline_InvalidLink {
            get {
                return ResourceManager.GetString("OpenRedline_InvalidLink", resourceCulture);
            }
        }
        
        public static string OpenRedline_NotARevision {
            get {
                return ResourceManager.GetString("OpenRedline_NotARevision", resourceCulture);
            }
        }
        
        public static string OpenRedline_RedlineUnavailable {
            get {
                return ResourceManager.GetString("OpenRedline_RedlineUnavailable", resourceCulture);
            }
        }
        
        public static string Outlook_AttachmentsTooLarge {
            get {
                return ResourceManager.GetString("Outlook_AttachmentsTooLarge", resourceCulture);
            }
        }
        
        public static string Outlook_DialogOpen {
            get {
                return ResourceManager.GetString("Outlook_DialogOpen", resourceCulture);
            }
        }
        
        public static string Outlook_ExportFailed_Generic {
            get {
                return ResourceManager.GetString("Outlook_ExportFailed_Generic", resourceCulture);
            }
        }
        
        public static string RedlineProfile_AddedByAdmin_Warning {
            get {
                return ResourceManager.GetString("RedlineProfile_AddedByAdmin_Warning", resourceCulture);
            }
        }
        
        public static string RedlineProfile_Error_Export_Format {
            get {
                return ResourceManager.GetString("RedlineProfile_Error_Export_Format", resourceCulture);
            }
        }
        
        public static string RedlineProfile_Error_Import_Format {
            get {
                return ResourceManager.GetString("RedlineProfile_Error_Import_Format", resourceCulture);
            }
        }
        
        public static string RedlineProfile_Error_RemoveFailed {
            get {
                return ResourceManager.GetString("RedlineProfile_Error_RemoveFailed", resourceCulture);
            }
        }
        
        public static string RedlineProfile_Error_SaveFailed {
            get {
                return ResourceManager.GetString("RedlineProfile_Error_SaveFailed", resourceCulture);
            }
        }
        
        public static string RedlineProfile_Info_Imported_Success_Format {
            get {
                return ResourceManager.GetString("RedlineProfile_Info_Imported_Success_Format", resourceCulture);
            }
        }
        
        public static string RedlineProfile_MaxProfiles_Format {
            get {
                return ResourceManager.GetString("RedlineProfile_MaxProfiles_Format", resourceCulture);
            }
        }
        
        public static string RedlineProfile_Rename_NameExists_Format {
            get {
                return ResourceManager.GetString("RedlineProfile_Rename_NameExists_Format", resourceCulture);
            }
        }
        
        public static string RedlineProfile_Warn_NotImported_Format {
            get {
                return ResourceManager.GetString("RedlineProfile_Warn_NotImported_Format", resourceCulture);
            }
        }
        
        public static string Save_Dialog_Title {
            get {
                return ResourceManager.GetString("Save_Dialog_Title", resourceCulture);
            }
        }
        
        public static string SharePoint_AuthExpiredUserAction {
            get {
                return ResourceManager.GetString("SharePoint_AuthExpiredUserAction", resourceCulture);
            }
        }
        
        public static string SharePoint_TenantMismatch {
            get {
                return ResourceManager.GetString("SharePoint_TenantMismatch", resourceCulture);
            }
        }
        
        public static string Splash_Starting {
            get {
                return ResourceManager.GetString("Splash_Starting", resourceCulture);
            }
        }
        
        public static string SwitchChannel_Current_Label {
            get {
                return ResourceManager.GetString("SwitchChannel_Current_Label", resourceCulture);
            }
        }
        
        public static string SwitchChannel_DowngradeWarning {
            get {
                return ResourceManager.GetString("SwitchChannel_DowngradeWarning", resourceCulture);
            }
        }
        
        public static string SwitchChannel_UnknownChannel {
            get {
                return ResourceManager.GetString("SwitchChannel_UnknownChannel", resourceCulture);
            }
        }
        
        public static string SwitchChannel_UseUpdateFunc {
            get {
                return ResourceManager.GetString("SwitchChannel_UseUpdateFunc", resourceCulture);
            }
        }
        
        public static string SystemVerification_ContextMenu_SetupFailed {
            get {
                return ResourceManager.GetString("SystemVerification_ContextMenu_SetupFailed", resourceCulture);
            }
        }
        
        public static string SystemVerification_Error_EnvironmentChecks {
            get {
                return ResourceManager.GetString("SystemVerification_Error_EnvironmentChecks", resourceCulture);
            }
        }
        
        public static string SystemVerification_OcrFailed_Contact {
            get {
                return ResourceManager.GetString("SystemVerification_OcrFailed_Contact", resourceCulture);
            }
        }
        
        public static string SystemVerification_OcrTest_Failed {
            get {
                return ResourceManager.GetString("SystemVerification_OcrTest_Failed", resourceCulture);
            }
        }
        
        public static string SystemVerification_OfficeNotDetected {
            get {
                return ResourceManager.GetString("SystemVerification_OfficeNotDetected", resourceCulture);
            }
        }
        
        public static string SystemVerification_OutlookNotDetected_Warn {
            get {
                return ResourceManager.GetString("SystemVerification_OutlookNotDetected_Warn", resourceCulture);
            }
        }
        
        public static string SystemVerification_PowerPoint_AccessFailed {
            get {
                return ResourceManager.GetString("SystemVerification_PowerPoint_AccessFailed", resourceCulture);
            }
        }
        
        public static string SystemVerification_PptToPdf_Failed {
            get {
                return ResourceManager.GetString("SystemVerification_PptToPdf_Failed", resourceCulture);
            }
        }
        
        public static string SystemVerification_RedlineCompare_Failed {
            get {
                return ResourceManager.GetString("SystemVerification_RedlineCompare_Failed", resourceCulture);
            }
        }
        
        public static string SystemVerification_SbsPdf_Failed {
            get {
                return ResourceManager.GetString("SystemVerification_SbsPdf_Failed", resourceCulture);
            }
        }
        
        public static string SystemVerification_WordAddin_InstallFailed {
            get {
                return ResourceManager.GetString("SystemVerification_WordAddin_InstallFailed", resourceCulture);
            }
        }
        
        public static string SystemVerification_WordPdfToDocx_ConfigureFailed {
            get {
                return ResourceManager.GetString("SystemVerification_WordPdfToDocx_ConfigureFailed", resourceCulture);
            }
        }
        
        public static string SystemVerification_WordPdfToDocx_LocateWordFailed {
            get {
                return ResourceManager.GetString("SystemVerification_WordPdfToDocx_LocateWordFailed", resourceCulture);
            }
        }
        
        public static string SystemVerification_WordSettings_ConfigureFailed {
            get {
                return ResourceManager.GetString("SystemVerification_WordSettings_ConfigureFailed", resourceCulture);
            }
        }
        
        public static string SystemVerification_WordToPdf_Failed {
            get {
                return ResourceManager.GetString("SystemVerification_WordToPdf_Failed", resourceCulture);
            }
        }
        
        public static string Tagging_PlaceholderInstruction {
            get {
                return ResourceManager.GetString("Tagging_PlaceholderInstruction", resourceCulture);
            }
        }
        
        public static string Terms_Checkbox_AcceptRead {
            get {
                return ResourceManager.GetString("Terms_Checkbox_AcceptRead", resourceCulture);
            }
        }
        
        public static string Terms_Decline_Confirm {
            get {
                return ResourceManager.GetString("Terms_Decline_Confirm", resourceCulture);
            }
        }
        
        public static string TermsAndConditions_PleaseAccept {
            get {
                return ResourceManager.GetString("TermsAndConditions_PleaseAccept", resourceCulture);
            }
        }
        
        public static string TrayIcon_Tooltip {
            get {
                return ResourceManager.GetString("TrayIcon_Tooltip", resourceCulture);
            }
        }
        
        public static string Update_Action_UpdateLater {
            get {
                return ResourceManager.GetString("Update_Action_UpdateLater", resourceCulture);
            }
        }
        
        public static string Update_Action_UpdateNow {
            get {
                return ResourceManager.GetString("Update_Action_UpdateNow", resourceCulture);
            }
        }
        
        public static string Update_Check_Error_Format {
            get {
                return ResourceManager.GetString("Update_Check_Error_Format", resourceCulture);
            }
        }
        
        public static string Update_FailedToRestart {
            get {
                return ResourceManager.GetString("Update_FailedToRestart", resourceCulture);
            }
        }
        
        public static string Update_InProgress {
            get {
                return ResourceManager.GetString("Update_InProgress", resourceCulture);
            }
        }
        
        public static string Update_NotNeeded {
            get {
                return ResourceManager.GetString("Update_NotNeeded", resourceCulture);
            }
        }
        
        public static string Update_Question_Format {
            get {
                return ResourceManager.GetString("Update_Question_Format", resourceCulture);
            }
        }
        
        public static string Validation_NotInteger {
            get {
                return ResourceManager.GetString("Validation_NotInteger", resourceCulture);
            }
        }
        
        public static string Validation_NumberInRange_Format {
            get {
                return ResourceManager.GetString("Validation_NumberInRange_Format", resourceCulture);
            }
        }
        
        public static string ValidationChecklist_Issue_Label {
            get {
                return ResourceManager.GetString("ValidationChecklist_Issue_Label", resourceCulture);
            }
        }
        
        public static string Vsto_Excel_NotFound_Message {
            get {
                return ResourceManager.GetString("Vsto_Excel_NotFound_Message", resourceCulture);
            }
        }
        
        public static string Vsto_InvalidArchive_Error {
            get {
                return ResourceManager.GetString("Vsto_InvalidArchive_Error", resourceCulture);
            }
        }
        
        public static string Vsto_LatestInstalled_Info_Format {
            get {
                return ResourceManager.GetString("Vsto_LatestInstalled_Info_Format", resourceCulture);
            }
        }
        
        public static string Vsto_Outlook_NotFound_Message {
            get {
                return ResourceManager.GetString("Vsto_Outlook_NotFound_Message", resourceCulture);
            }
        }
        
        public static string Vsto_Runtime_NotFound_Message {
            get {
                return ResourceManager.GetString("Vsto_Runtime_NotFound_Message", resourceCulture);
            }
        }
        
        public static string Vsto_UnknownStatus_Warn_Format {
            get {
                return ResourceManager.GetString("Vsto_UnknownStatus_Warn_Format", resourceCulture);
            }
        }
        
        public static string Vsto_Word_NotFound_Message {
            get {
                return ResourceManager.GetString("Vsto_Word_NotFound_Message", resourceCulture);
            }
        }
        
        public static string Warn_ChangedPages_NoStyle {
            get {
                return ResourceManager.GetString("Warn_ChangedPages_NoStyle", resourceCulture);
            }
        }
        
        public static string Warn_Print_TryAgain {
            get {
                return ResourceManager.GetString("Warn_Print_TryAgain", resourceCulture);
            }
        }
        
        public static string Warning_SomeFilesNotFound_Format {
            get {
                return ResourceManager.GetString("Warning_SomeFilesNotFound_Format", resourceCulture);
            }
        }
        
        public static string Warning_SomeComparisonsNotExported_Format {
            get {
                return ResourceManager.GetString("Warning_SomeComparisonsNotExported_Format", resourceCulture);
            }
        }
        
        public static string Warning_SomeDocumentsNotExported_Format {
            get {
                return ResourceManager.GetString("Warning_SomeDocumentsNotExported_Format", resourceCulture);
            }
        }
    }
}
