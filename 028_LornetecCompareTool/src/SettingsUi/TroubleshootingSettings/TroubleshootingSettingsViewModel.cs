/*
 * Backs the troubleshooting settings page with commands and toggles. The commands save or email
 * logs, open the system verification dialog, check the VSTO manifest certificates against Trusted
 * Publishers, set an add-in cache flag in the registry, and send two chosen Word documents through
 * the runner service. Most commands run their work on a thread-pool task via Task.Run, so file and
 * folder pickers are marshalled back through the dispatcher wrapper. The toggle properties write
 * straight through to configuration and feature configuration values and raise change
 * notifications afterwards. Answers from yes/no dialogs only go ahead on an explicit true.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using Lornetec.CompareRunner.Messages;
using Lornetec.CompareRunner.PDFCompare;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.CustomControls;
using Lornetec.CompareTool.Exporters;
using Lornetec.CompareTool.Setup;
using static Lornetec.CompareTool.Setup.SetupShared;
using Lornetec.CompareTool.SystemVerificationControl;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.Dms.Local;
using Lornetec.ExceptionHandling;
using Lornetec.Utilities.NetFramework.Extensions;
using Lornetec.Utilities.NetFramework.Windows;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.WPF;
using Microsoft.Win32;
using static Lornetec.CompareTool.Setup.OfficeVsto;

namespace Lornetec.CompareTool.SettingsUi.TroubleshootingSettings;

public class TroubleshootingSettingsViewModel : ObservableRecipient
{
    private readonly IDesktopSettingsProvider _settingsProvider;
    private readonly IDialogService _dialogService;
    private readonly SystemVerificationControlDialog _verificationControlDialog;
    private readonly FilesZipper _filesZipper;
    private readonly IDispatcherWrapper _dispatcherWrapper;
    /// <summary>
    /// Supplies local log saving, the plain log email, a temporary logs file and the support email
    /// with attachments.
    /// </summary>
    private readonly LogsExporter _logsExporter;
    private readonly IRunnersService _runnersService;

    /// <summary>
    /// These three command instances are created once in the constructor and reused by their
    /// getters.
    /// </summary>
    private readonly ICommand _saveLogsCommand;
    private readonly ICommand _systemCheckCommand;
    private readonly ICommand _sendLogsCommand;

    public TroubleshootingSettingsViewModel(
        LogsExporter logsExporter,
        IRunnersService runnersService,
        IDesktopSettingsProvider desktopSettingsProvider,
        IDialogService dialogService,
        SystemVerificationControlDialog systemVerificationControlDialog,
        FilesZipper filesZipper,
        IDispatcherWrapper dispatcherWrapper)
    {
        _logsExporter = logsExporter;
        _runnersService = runnersService;
        _settingsProvider = desktopSettingsProvider;
        _dialogService = dialogService;
        _verificationControlDialog = systemVerificationControlDialog;
        _filesZipper = filesZipper;
        _dispatcherWrapper = dispatcherWrapper;

        // Task.Run moves the work off the calling UI thread; the can-execute delegate returns true
        // for every parameter.
        _saveLogsCommand = new SafeCommand(_ => Task.Run(SaveLogs), _ => true);
        _systemCheckCommand = new SafeCommand(_ => Task.Run(RunSystemVerification), _ => true);
        _sendLogsCommand = new SafeCommand(_ => Task.Run(CreateSupportEmail), _ => true);
    }

    public ICommand SaveLogsCommand => _saveLogsCommand;
    public ICommand SystemCheckCommand => _systemCheckCommand;
    public ICommand SendLogsCommand => _sendLogsCommand;
    /// <summary>
    /// Unlike the three cached commands, these getters build a new SafeCommand on each read.
    /// </summary>
    public ICommand FileObfuscationCmd => new SafeCommand(_ => Task.Run(FileObfuscation), _ => true);
    /// <summary>
    /// VerifyCert and ClearAddinCache run on the calling thread, without Task.Run.
    /// </summary>
    public ICommand VerifyCertCmd => new SafeCommand(_ => VerifyCert(), _ => true);
    public ICommand ClearAddinCacheCmd => new SafeCommand(_ => ClearAddinCache(), _ => true);

    /// <summary>
    /// Inverse of the stored HardwareAcceleratedRenderingEnabled flag: checked means acceleration
    /// is turned off.
    /// </summary>
    public bool HardwareGraphicsAccelerationDisabledChecked
    {
        get => !Configuration.Settings.HardwareAcceleratedRenderingEnabled.Value;
        set
        {
            // The setting is stored before the render mode switch, so it is kept even if that
            // switch throws.
            Configuration.Settings.HardwareAcceleratedRenderingEnabled.Value = !value;
            try
            {
                //Removes hardware rendering which may have problems with newer .net versions
                RenderOptions.ProcessRenderMode = value ? RenderMode.SoftwareOnly : RenderMode.Default;
            }
            catch (Exception ex)
            {
                ExceptionsPubSub.Instance.RequestHandling(ex);
            }

            // Raised after the try/catch, so the UI refreshes whether or not the render mode
            // change succeeded.
            OnPropertyChanged(nameof(HardwareGraphicsAccelerationDisabledChecked));
        }
    }

    public bool CefSharpLoggingEnabled
    {
        get => Configuration.Settings.CefSharpLoggingEnabled.Value;
        set
        {
            // The value is stored before any prompt, so declining the restart still keeps it
            // saved.
            Configuration.Settings.CefSharpLoggingEnabled.Value = value;
            if (value)
            {
                var result = _dialogService.AskYesNoQuestion(
                    Culture.Settings.Troubleshooting_CefSharpRestart_Message,
                    okButtonText: Culture.Settings.Troubleshooting_CefSharpRestart_RestartNow,
                    noButtonText: Culture.Settings.Troubleshooting_CefSharpRestart_RestartLater);

                // Only an explicit yes restarts; false or a null (dismissed) result leaves the
                // value saved without restarting.
                if (result.HasValue && result.Value)
                    ApplicationRestarter.Restart();
            }

            OnPropertyChanged(nameof(CefSharpLoggingEnabled));
        }
    }

    /// <summary>
    /// Writes the feature configuration value directly, with no prompt or restart, unlike the
    /// CefSharp toggle.
    /// </summary>
    public bool DebugToolsEnabled
    {
        get => FeatureConfigurationRegistry.DebugToolsEnabled.Value;
        set
        {
            FeatureConfigurationRegistry.DebugToolsEnabled.Value = value;
            OnPropertyChanged(nameof(DebugToolsEnabled));
        }
    }

    public string DebugToolsEnabledLabel => Culture.Settings.DebugToolsEnabledLabel_Settings;
    public string DebugToolsEnabledToolTip => Culture.Settings.DebugToolsEnabledToolTip_Settings;
    public string HardwareGraphicsAccelerationLabel => Culture.Settings.HardwareGraphicsAccelerationLabel_Settings;
    public string CefSharpLoggingLabel => Culture.Settings.CefSharpLogging_Setting;
    public string SaveLogsBtnContent => Culture.Settings.SaveLogsBtnContent_Settings;
    /// <summary>
    /// Fills the tooltip placeholders with the configured custom contact info, or with a built-in
    /// default when that setting is null.
    /// </summary>
    public string SaveLogsTooltip => DialogPlaceholder.BuildContentWithPlaceholders(
        Culture.Settings.SaveLogsTooltip_Settings,
        _settingsProvider.CustomErrorContactInfoSetting ?? "support@company.example");

    /// <summary>
    /// Saves first and tracks LogsSaved, tagged with the string "Settings", afterwards, so nothing
    /// is tracked if saving throws.
    /// </summary>
    public void SaveLogs()
    {
        _logsExporter.SaveLogsLocally();
        var dto = LoggingDtoBuilder.BuildForFeature(FeatureClickedType.LogsSaved, nameof(Settings));
        TrackInsightsPubSub.Instance.TrackCustomRequest(dto);
    }

    /// <summary>
    /// For Word, Outlook and Excel in turn, checks the latest signed manifest's certificate in
    /// machine Trusted Publishers, then in user Trusted Publishers, and offers to add it to the
    /// user store if neither has it. Failed additions only set one flag, so the send-logs offer
    /// appears once after the loop rather than once per app.
    /// </summary>
    private void VerifyCert()
    {
        var errorFound = false;
        var officeApps = new[] { VstoOfficeApp.Word, VstoOfficeApp.Outlook, VstoOfficeApp.Excel };
        foreach (var officeApp in officeApps)
        {
            var manifestPath = OfficeVsto.GetLatestSignedVstoManifest(officeApp);
            // When no certificate comes back, that app is skipped with no message; using disposes
            // each certificate at the end of its iteration.
            using var cert = CertificateExtractor.GetCertificateFromFile(manifestPath);
            if (cert == null)
                continue;

            var trusted = WindowsCrypt.CheckCertInTrustedPublishers(InstallScope.Machine, cert);
            // Machine scope is checked first, so a certificate present in both stores is reported
            // as machine-trusted only.
            if (trusted == true)
            {
                _dialogService.Info(string.Format(
                    CultureInfo.CurrentCulture,
                    Culture.Settings.Troubleshooting_VerifyCert_FoundInMachine_Format,
                    officeApp));
                continue;
            }

            trusted = WindowsCrypt.CheckCertInTrustedPublishers(InstallScope.User, cert);
            if (trusted == true)
            {
                _dialogService.Info(string.Format(
                    CultureInfo.CurrentCulture,
                    Culture.Settings.Troubleshooting_VerifyCert_FoundInUser_Format,
                    officeApp));
                continue;
            }

            var addCert = _dialogService.AskYesNoQuestion(
                string.Format(
                    CultureInfo.CurrentCulture,
                    Culture.Settings.Troubleshooting_VerifyCert_NotFound_Prompt_Format,
                    officeApp));

            // Declining or dismissing leaves that app untrusted and does not count as an error.
            if (addCert == true)
            {
                // Adds at user scope only, whichever scopes were searched.
                var success =
                    WindowsCrypt.AddCertToTrustedPublishers(InstallScope.User, cert);

                if (success)
                    _dialogService.Info(Culture.Settings.Troubleshooting_VerifyCert_Added);
                else
                    errorFound = true;
            }
        }

        if (errorFound)
        {
            var sendLogs = _dialogService.AskYesNoQuestion(
                Culture.Settings.Troubleshooting_VerifyCert_AddError_SendLogsPrompt);

            if (sendLogs == true)
                _logsExporter.EmailLogs();
        }
    }

    /// <summary>
    /// Runs from SystemCheckCommand's thread-pool task; tracking happens after Show returns, with
    /// no origin tag.
    /// </summary>
    private void RunSystemVerification()
    {
        _verificationControlDialog.Show(ownerWindow: null);
        var dto = LoggingDtoBuilder.BuildForFeature(FeatureClickedType.SystemCheckStarted);
        TrackInsightsPubSub.Instance.TrackCustomRequest(dto);
    }

    private void CreateSupportEmail()
    {
        if (!_settingsProvider.NeverShareObfuscatedDocuments)
        {
            var obfuscate = _dialogService.AskYesNoQuestion(Culture.Settings.Troubleshooting_SendLogs_IncludeObfuscated_Prompt);

            // when obfuscating, dangerous to suppress user cancellation, since headers + footers might not be obfuscated
            if (obfuscate == true)
            {
                // Both pickers always run in sequence; the second still opens when the first was
                // cancelled.
                var leftDoc = GetDocOutUsingOpenFileDialog();
                var rightDoc = GetDocOutUsingOpenFileDialog();

                if (leftDoc != null && rightDoc != null)
                {
                    try
                    {
                        var obfuscated = ObfuscateFiles(leftDoc.FilePath, rightDoc.FilePath);

                        // Use DisposableTempFile to clean up temp logs file after creating the support email
                        using var tempFileWrapper = _logsExporter.GetLogs().AsDisposable();
                        // The attachments are the processed left document, the processed right
                        // document and the temporary logs file, in that order.
                        var obfuscatedFilePaths = new FilePath[]
                        {
                            obfuscated.OriginalFilePath,
                            obfuscated.ModifiedFilePath,
                            tempFileWrapper.FilePath,
                        };

                        _logsExporter.CreateSupportEmail(obfuscatedFilePaths);
                    }
                    catch (OperationCanceledException)
                    {
                        // User cancelled - do nothing and exit silently
                    }
                    catch (Exception e)
                    {
                        // Any other failure, from processing, log export or email creation, is
                        // shown with its message in a localized error dialog.
                        _dialogService.Error(string.Format(CultureInfo.CurrentCulture, Culture.Settings.Troubleshooting_Generic_SorrySomethingWrong_Format, e.Message));
                    }

                    // Returns even after an error, so this path never falls back to the plain log
                    // email or tracks the click.
                    return;
                }
            }
        }

        _logsExporter.EmailLogs();
        var dto = LoggingDtoBuilder.BuildForFeature(FeatureClickedType.EmailLogsClicked, nameof(Settings));
        TrackInsightsPubSub.Instance.TrackCustomRequest(dto);
    }

    private void FileObfuscation()
    {
        var answer = _dialogService.AskYesNoQuestion(Culture.Settings.Troubleshooting_FileObfuscation_Prompt);
        if (answer == true)
        {
            var leftDoc = GetDocOutUsingOpenFileDialog();
            var rightDoc = GetDocOutUsingOpenFileDialog();

            if (leftDoc != null && rightDoc != null)
            {
                try
                {
                    var obfuscated = ObfuscateFiles(leftDoc.FilePath, rightDoc.FilePath);

                    // Written by the dispatcher lambda; it stays null if the folder dialog is
                    // cancelled, which skips the export without any message.
                    string? directoryPath = null;
                    var folderPicker = new FolderPicker();
                    // directoryPath is read right after this call, so the lambda must have
                    // finished by the time Run returns.
                    _dispatcherWrapper.Run(() =>
                    {
                        var result = folderPicker.ShowDialog(WindowDialogHelper.TryGetShellOwnerHwnd());
                        if (result == true)
                        {
                            directoryPath = folderPicker.ResultPath;
                        }
                    });

                    if (!string.IsNullOrWhiteSpace(directoryPath))
                    {
                        // Inside the archive the files are always named left.docx and right.docx,
                        // whatever the picked file names were.
                        var sourcesToZip = new[]
                        {
                            new ExportTarget(obfuscated.OriginalFilePath, FileName.Parse("left.docx")),
                            new ExportTarget(obfuscated.ModifiedFilePath, FileName.Parse("right.docx")),
                        };

                        // The identifier from GuidExtensions.Identifier(6) makes the zip name
                        // differ between runs.
                        var zipFileName = $"ObfuscatedDocuments-{GuidExtensions.Identifier(6)}.zip";
                        // The zip is built in a temp file first and then copied into the chosen
                        // folder.
                        var zippedFiles = TempFileFactory.Default.FromFileName(zipFileName);

                        _filesZipper.ZipFiles(sourcesToZip, zippedFiles.FilePath);

                        var filePath = (FilePath)Path.Combine(directoryPath.AssertNotNull(), zipFileName);
                        // File.Copy without the overwrite flag throws if that name already exists,
                        // and the generic error dialog below then shows it.
                        File.Copy(zippedFiles.FilePath, filePath);

                        WindowsExplorerHelper.ShowFileInExplorer(filePath);
                    }
                }
                catch (OperationCanceledException)
                {
                    // User cancelled - do nothing and exit silently
                }
                catch (Exception e)
                {
                    _dialogService.Error(string.Format(CultureInfo.CurrentCulture, Culture.Settings.Troubleshooting_Generic_SorrySomethingWrong_Format, e.Message));
                }

                return;
            }
        }

        var dto = LoggingDtoBuilder.BuildForFeature(FeatureClickedType.ObfuscateSetupDialogCancelled, nameof(Settings));
        TrackInsightsPubSub.Instance.TrackCustomRequest(dto);
    }

    /// <summary>
    /// Shows a .docx open dialog through the dispatcher and returns a temp copy of the chosen file.
    /// It returns null when the user cancels or the dialog throws, and the local function fills
    /// result, which is read after Run returns.
    /// </summary>
    private TempFile? GetDocOutUsingOpenFileDialog()
    {
        TempFile? result = null;
        try
        {
            _dispatcherWrapper.Run(GetWordDoc);
        }
        catch (Exception e)
        {
            // problem when a file dialog already opened, just log it.
            ExceptionsPubSub.Instance.RequestHandling(e);
        }
        return result;

        void GetWordDoc()
        {
            // The dialog opens in the last location held by LastFileLocationProvider.
            var directoryPath = Dms.Local.LastFileLocationProvider.LastFileLocation;
            using var ofdDoc = new System.Windows.Forms.OpenFileDialog();
            {
                ofdDoc.InitialDirectory = directoryPath;
                ofdDoc.Filter = "Word Documents|*.docx";

                if (ofdDoc.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    result = TempFileFactory.Default.AsCopyOfExistingFile(ofdDoc.FileName);
            }
        }
    }

    /// <summary>
    /// After an explicit yes, sets a DWORD of 1 under the current user's Office WEF TrustedCatalogs
    /// key and shows success or error according to TrySetSubKeyDwordValue's boolean result.
    /// </summary>
    private void ClearAddinCache()
    {
        var answer = _dialogService.AskYesNoQuestion(Culture.Settings.Troubleshooting_ClearAddinCache_Confirm);
        if (answer != true)
            return;

        if (Registry.CurrentUser.TrySetSubKeyDwordValue("Software\\Microsoft\\Office\\16.0\\WEF\\TrustedCatalogs", "ClearInstalledExtensions", 1))
            _dialogService.Info(Culture.Settings.Troubleshooting_ClearAddinCache_Success);
        else
            _dialogService.Error(Culture.Settings.Troubleshooting_ClearAddinCache_Error);
    }

    /// <summary>
    /// Sends the request with the null comparison id as its context and returns the runner's typed
    /// response. The left document maps to OriginalFilePath and the right to ModifiedFilePath, and
    /// callers read the outputs back under the same names.
    /// </summary>
    private ObfuscateDocxResponse ObfuscateFiles(FilePath leftDoc, FilePath rightDoc)
    {
        var request = new ObfuscateDocxRequest((ContextId)ComparisonId.Null)
        {
            OriginalFilePath = leftDoc,
            ModifiedFilePath = rightDoc,
        };

        return _runnersService.Run<ObfuscateDocxResponse>(request);
    }
}
