/*
 * Installs the Compare Tool's VSTO add-in for Word, Outlook or Excel for the current user, then
 * reports the outcome. Each public install method first checks its enable flag from the desktop
 * settings and returns early when it is off. Otherwise it calls OfficeVsto.InstallForUser and
 * passes the result, the app and that app's not-found message to InstallAddInResult.
 * InstallAddInResult logs the result and shows a dialog through the injected IDialogService unless
 * the caller asked for a silent run.
 */
using System.Globalization;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.Setup;
using static Lornetec.CompareTool.Setup.OfficeVsto;
using Lornetec.Utilities.NetFramework.Windows;
using log4net;

namespace Lornetec.CompareTool
{
    public class VstoAddInService
    {
        /// <summary>
        /// These texts come from the Messages resource class and are read once, when the type is
        /// first initialised, not on each install.
        /// </summary>
        private static readonly string OutlookAppNotFoundCustomMessage = Lornetec.Culture.Messages.Vsto_Outlook_NotFound_Message;

        internal static readonly string VstoNotFoundMessage = Lornetec.Culture.Messages.Vsto_Runtime_NotFound_Message;

        private static readonly string WordAppNotFoundCustomMessage = Lornetec.Culture.Messages.Vsto_Word_NotFound_Message;
        private static readonly string ExcelAppNotFoundCustomMessage = Lornetec.Culture.Messages.Vsto_Excel_NotFound_Message;

        /// <summary>
        /// Compare Tool's Word add-in identifier.
        /// </summary>
        public const string LornetecCompareToolWordAddIn = "Lornetec.CompareTool.WordAddIn";

        /// <summary>
        /// Compare Tool's Outlook add-in identifier.
        /// </summary>
        public const string LornetecCompareToolOutlookAddIn = "Lornetec.CompareTool.OutlookAddIn";
        public const string LornetecCompareToolExcelAddIn = "Lornetec.CompareTool.ExcelAddIn";
        
        private static readonly ILog log = LogManager.GetLogger(typeof(VstoAddInService));
        /// <summary>
        /// Both dependencies are stored as given, with no null check, and are used on every install
        /// call.
        /// </summary>
        private readonly IDesktopSettingsProvider mDesktopSettingsProvider;
        private readonly IDialogService mDialogService;

        public VstoAddInService(IDesktopSettingsProvider desktopSettingsProvider, IDialogService dialogService)
        {
            mDesktopSettingsProvider = desktopSettingsProvider;
            mDialogService = dialogService;
        }

        /// <summary>
        /// isSilent only suppresses dialogs; the log entries in InstallAddInResult are still
        /// written.
        /// </summary>
        public void InstallWordAddIn(bool isSilent = false)
        {
            // When the setting is off, OfficeVsto is never called and no dialog appears, even if
            // isSilent is false.
            if (!mDesktopSettingsProvider.WordVstoAddInEnabledSetting)
            {
                log.Info("Word add-in installation disabled in settings.");
                return;
            }

            var officeApp = VstoOfficeApp.Word;
            VstoAddinInstallResult vstoAddinInstallResult = OfficeVsto.InstallForUser(VstoOfficeApp.Word);
            InstallAddInResult(vstoAddinInstallResult, isSilent, officeApp, WordAppNotFoundCustomMessage);
        }

        public void InstallOutlookAddIn(bool isSilent = false)
        {
            if (!mDesktopSettingsProvider.OutlookVstoAddInEnabledSetting)
            {
                log.Info("Outlook add-in installation disabled in settings.");
                return;
            }

            var officeApp = VstoOfficeApp.Outlook;
            VstoAddinInstallResult vstoAddinInstallResult = OfficeVsto.InstallForUser(VstoOfficeApp.Outlook);
            InstallAddInResult(vstoAddinInstallResult, isSilent, officeApp, OutlookAppNotFoundCustomMessage);
        }
        public void InstallExcelAddIn(bool isSilent = false)
        {
            if (!mDesktopSettingsProvider.ExcelVstoAddInEnabledSetting)
            {
                log.Info("Excel add-in installation disabled in settings.");
                return;
            }

            var officeApp = VstoOfficeApp.Excel;
            VstoAddinInstallResult vstoAddinInstallResult = OfficeVsto.InstallForUser(VstoOfficeApp.Excel);
            InstallAddInResult(vstoAddinInstallResult, isSilent, officeApp, ExcelAppNotFoundCustomMessage);
        }

        /// <summary>
        /// Maps each install result to a log level and an optional dialog; officeApp and the
        /// not-found message are passed in so one method serves all three apps.
        /// </summary>
        private void InstallAddInResult(VstoAddinInstallResult installResult, bool isSilent, VstoOfficeApp officeApp,
            string officeAppNotFoundCustomMessage)
        {
            switch (installResult)
            {
                // A missing VSTO runtime raises an error dialog but writes no log entry here, so a
                // silent run leaves no trace from this method.
                case VstoAddinInstallResult.VstoRuntimeNotFound:
                    if (!isSilent)
                    {
                        mDialogService.Error(VstoNotFoundMessage);
                    }
                    break;

                case VstoAddinInstallResult.OfficeAppNotFound:
                    // When no custom contact info is configured, a built-in contact string is
                    // filled into the app-specific message instead.
                    var customContactInfo = mDesktopSettingsProvider.CustomErrorContactInfoSetting ?? "support@vendor.example";
                    string info = DialogPlaceholder.BuildContentWithPlaceholders(officeAppNotFoundCustomMessage, customContactInfo);
                    // The warning is logged before the silence check, so it is recorded on silent
                    // runs as well.
                    log.Warn(info);
                    if (!isSilent)
                    {
                        mDialogService.Info(info);
                    }
                    
                    break;

                case VstoAddinInstallResult.InvalidAddinArchive:
                    string invalidArchive = Lornetec.Culture.Messages.Vsto_InvalidArchive_Error;
                    log.Error(invalidArchive);
                    if (!isSilent)
                    {
                        mDialogService.Error(invalidArchive);
                    }

                    break;

                // officeApp is formatted by its enum name, so the message names the app, for
                // example Word.
                case VstoAddinInstallResult.LatestOrNewerInstalled:
                    string latestOrNewerInstalled = string.Format(CultureInfo.CurrentCulture,
                                                        Lornetec.Culture.Messages.Vsto_LatestInstalled_Info_Format, officeApp);
                    log.Info(latestOrNewerInstalled);
                    if (!isSilent)
                    {
                        mDialogService.Info(latestOrNewerInstalled);
                    }

                    break;

                // A successful install is neither logged nor shown.
                case VstoAddinInstallResult.Success:
                    break;

                // Any result not handled above is logged as a warning only and is never shown to
                // the user, whatever isSilent is.
                default:
                    log.Warn(string.Format(CultureInfo.CurrentCulture,
                                                        Lornetec.Culture.Messages.Vsto_UnknownStatus_Warn_Format, officeApp));
                    break;
            }
        }
    }
}
