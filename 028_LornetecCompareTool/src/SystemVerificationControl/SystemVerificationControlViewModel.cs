/*
 * Runs a fixed list of environment checks and shows each result in a checklist the view binds to.
 * The constructor builds the checklist's steps in display order, adding the extra steps only for a
 * Pro license. OnLoaded then walks those steps on a background task and, for each one, calls a
 * check method looked up by the step's name. Each check returns a success flag and a status
 * message, and a throwing check is marked failed with a contact message. After the last step, the
 * run is saved to settings and one telemetry event per step is sent, while the export and send log
 * commands stay disabled as long as the run is in progress.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using Lornetec.CompareRunner;
using Lornetec.CompareRunner.PDFCompare;
using Lornetec.CompareTool.Activation;
using Lornetec.CompareTool.ComparisonProgress;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.CustomControls;
using Lornetec.CompareTool.HelpSection;
using Lornetec.CompareTool.Ioc;
using Lornetec.CompareTool.Setup;
using Lornetec.CompareTool.SettingsUi;
using Lornetec.CompareTool.SettingsUi.TroubleshootingSettings;
using Lornetec.CompareRunner.Messages;
using Lornetec.Culture;
using Lornetec.Docx.Common;
using Lornetec.Dms;
using Lornetec.Dms.Local;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.ExceptionHandling;
using Lornetec.Ioc;
using Lornetec.Json;
using Lornetec.Licensing.Validation;
using Lornetec.Office;
using Lornetec.Office.InstallationInfo;
using Lornetec.Office.Outlook;
using Lornetec.Office.PowerPoint;
using Lornetec.ThirdParty.License;
using Lornetec.Utilities.NetFramework.Windows;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using Lornetec.Utilities.NetStandard.Files;
using log4net;

namespace Lornetec.CompareTool.SystemVerificationControl;

public class SystemVerificationControlViewModel : LornetecViewModelBase
{
    /// <summary>
    /// Localized step names are both the labels shown in the checklist and the keys that
    /// RunValidations uses to find each step's check method, so the values must be distinct from
    /// one another.
    /// </summary>
    private static readonly string WindowsContextMenuStep = Lornetec.Culture.Settings.SystemVerification_Steps_WindowsContextMenu;
    private static readonly string CustomUrlSchemeStep = Lornetec.Culture.Settings.SystemVerification_Steps_WindowsCustomUrlScheme;
    private static readonly string OfficeInstalledStep = Lornetec.Culture.Settings.SystemVerification_Steps_OfficeInstalled;
    private static readonly string OutlookInstalledStep = Lornetec.Culture.Settings.SystemVerification_Steps_OutlookInstalled;
    private static readonly string WordAddinStep = Lornetec.Culture.Settings.SystemVerification_Steps_WordAddin;
    private static readonly string WordSettingsStep = Lornetec.Culture.Settings.SystemVerification_Steps_WordSettings;
    private static readonly string WordPdfToDocxStep = Lornetec.Culture.Settings.SystemVerification_Steps_WordPdfToDocx;
    private static readonly string SideBySidePdfStep = Lornetec.Culture.Settings.SystemVerification_Steps_CompareSideBySidePdf;
    private static readonly string DocxToPdfStep = Lornetec.Culture.Settings.SystemVerification_Steps_ConvertDocxToPdf;
    private static readonly string PptToPdfStep = Lornetec.Culture.Settings.SystemVerification_Steps_ConvertPptToPdf;
    private static readonly string RedlineStep = Lornetec.Culture.Settings.SystemVerification_Steps_CompareRedline;
    private static readonly string RedlinePptStep = Lornetec.Culture.Settings.SystemVerification_Steps_CompareRedlinePpt;
    private static readonly string RedlinePdfStep = Lornetec.Culture.Settings.SystemVerification_Steps_CompareRedlinePdf;
    private static readonly string OcrStep = Lornetec.Culture.Settings.SystemVerification_Steps_Ocr;

    private static readonly ILog Logger = LogManager.GetLogger(typeof(SystemVerificationControlViewModel));
    private readonly IDesktopSettingsProvider _desktopSettingsProvider; 
    private readonly Func<LicensedFeatures> _licensedFeatures; 
    private readonly IThirdPartyLicenseAccessControl _licenseAccessControl;
    private readonly IocContainer _container;
    private readonly LogsExporter _logsExporter;
    private readonly IOfficeInstallationFinder _officeInstallationFinder;
    private readonly IRunnersService _runners;
    private readonly IOfflineLicenseValidator _licenseValidator;
    /// <summary>
    /// One id, created once per view model, is stamped on every runner request and comparison
    /// launched by the checks, so all test work from one run shares it.
    /// </summary>
    private readonly ComparisonId _comparisonId;
    private bool _isTestInProgress;
    private string _sectionTitle;
    private ValidationChecklistViewModel _validationChecklistViewModel;

    public delegate SystemVerificationControlViewModel Factory();

    public SystemVerificationControlViewModel(IWindowConfigurationProvider windowConfigurationProvider,
        IOfflineLicenseValidator licenseValidator, IRunnersService runnersService, LogsExporter logsExporter,
        IOfficeInstallationFinder officeFinder, IDesktopSettingsProvider desktopSettingsProvider,
        Func<LicensedFeatures> licensedFeatures, IThirdPartyLicenseAccessControl licenseAccessControl, IocContainer container) : base(windowConfigurationProvider)
    {
        _sectionTitle = Lornetec.Culture.Settings.SystemVerification_SectionTitle;
        _licenseValidator = licenseValidator;
        _runners = runnersService;
        _logsExporter = logsExporter;
        _officeInstallationFinder = officeFinder;
        _desktopSettingsProvider = desktopSettingsProvider;
        _licensedFeatures = licensedFeatures;
        _licenseAccessControl = licenseAccessControl;
        _container =  container;
        // Building the checklist here calls IsProLicense, which validates the license, so the set
        // of steps is fixed when the view model is created.
        ValidationChecklistViewModel = CreateValidationChecklistViewModel();
        // The id text ends in Unix seconds, so for example a view model created at 1700000000 uses
        // "system-verification-1700000000".
        _comparisonId = new ComparisonId($"system-verification-{DateTimeOffset.UtcNow.ToUnixTimeSeconds()}");
        
    }


    private static bool IsOutlookInstalled => OutlookApplication.IsOutlookInstalled();

    /// <summary>
    /// Each get creates a new command whose CanExecute reads IsTestInProgress; the setter below
    /// raises change notices for these properties so that bindings fetch a new command with the
    /// current state.
    /// </summary>
    public RelayCommand ExportCmd => new(OnClickExport, () => !IsTestInProgress);

    public RelayCommand SendCmd => new(OnClickSend, () => !IsTestInProgress);

    /// <summary>
    /// Runs a fresh license validation on every read instead of caching the tier, so each caller
    /// sees the tier at the moment of the call.
    /// </summary>
    public bool IsProLicense => _licenseValidator.Validate().Tier == LicenseTier.Pro;

    public bool IsTestInProgress
    {
        get => _isTestInProgress;
        set
        {
            // Skips the change notices when the value is unchanged, so setting the same state
            // twice does not refresh the commands again.
            if (value == _isTestInProgress) return;
            _isTestInProgress = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(ExportCmd));
            OnPropertyChanged(nameof(SendCmd));
        }
    }

    public string SectionTitle
    {
        get => _sectionTitle;
        set
        {
            if (value == _sectionTitle) return;
            _sectionTitle = value;
            OnPropertyChanged();
        }
    }

    public ValidationChecklistViewModel ValidationChecklistViewModel
    {
        get => _validationChecklistViewModel;
        set
        {
            if (Equals(value, _validationChecklistViewModel)) return;
            _validationChecklistViewModel = value;
            OnPropertyChanged();
        }
    }

    public void OnLoaded()
    {
        // The checks can block for a long time on Office apps and external runners, so they run on
        // a thread-pool task and OnLoaded returns at once.
        Task.Run(() => RunValidations());
    }
    
    /// <summary>
    /// The order in which steps are added here is the order RunValidations uses to run them and to
    /// advance CurrentStepIndex.
    /// </summary>
    private ValidationChecklistViewModel CreateValidationChecklistViewModel()
    {
        var vm = new ValidationChecklistViewModel();
        vm.Steps.Add(new ValidationChecklistStep
        {
            Name = WindowsContextMenuStep,
            IsInProgress = true,
            LearnMoreUrl = HelpArticleProvider.Current[HelpArticleKey.ContextMenuInstallationIssue],
        });
        vm.Steps.Add(new ValidationChecklistStep { Name = CustomUrlSchemeStep, });
        vm.Steps.Add(new ValidationChecklistStep
        {
            Name = OfficeInstalledStep,
            LearnMoreUrl = HelpArticleProvider.Current[HelpArticleKey.Office16NotFoundIssue],
        });
        vm.Steps.Add(new ValidationChecklistStep
        {
            Name = OutlookInstalledStep,
            LearnMoreUrl = HelpArticleProvider.Current[HelpArticleKey.ClassicOutlookNotDetected],
        });
        vm.Steps.Add(new ValidationChecklistStep
        {
            Name = WordAddinStep,
            LearnMoreUrl = HelpArticleProvider.Current[HelpArticleKey.WordComAddInInstallationIssue],
        });
        // Word settings and PDF-to-Word conversion steps are added only for Pro, and they sit
        // between the add-in step and the side-by-side step.
        if (IsProLicense)
        {
            vm.Steps.Add(new ValidationChecklistStep
            {
                Name = WordSettingsStep,
                LearnMoreUrl = HelpArticleProvider.Current[HelpArticleKey.WordSettingOverride],
            });
            vm.Steps.Add(new ValidationChecklistStep
            {
                Name = WordPdfToDocxStep,
                LearnMoreUrl = HelpArticleProvider.Current[HelpArticleKey.RedlinePermissionsForPdfToWordConversion],
            });
        }
        vm.Steps.Add(new ValidationChecklistStep
        {
            Name = SideBySidePdfStep,
            LearnMoreUrl = HelpArticleProvider.Current[HelpArticleKey.SbsCompareIssue]
        });
        vm.Steps.Add(new ValidationChecklistStep { Name = DocxToPdfStep, });
        vm.Steps.Add(new ValidationChecklistStep { Name = PptToPdfStep, });
        // The four Pro comparison and OCR steps come last, so a non-Pro checklist ends at the
        // PowerPoint-to-PDF step.
        if (IsProLicense)
        {
            vm.Steps.Add(new ValidationChecklistStep { Name = RedlineStep });
            vm.Steps.Add(new ValidationChecklistStep { Name = RedlinePdfStep });
            vm.Steps.Add(new ValidationChecklistStep { Name = RedlinePptStep });
            vm.Steps.Add(new ValidationChecklistStep { Name = OcrStep });
        }

        

        return vm;
    }

    private void OnClickExport()
    {
        _logsExporter.SaveLogsLocally();
    }

    private void OnClickSend()
    {
        _logsExporter.EmailLogs();
    }

    private void RunValidations()
    {
        Logger.Info("Running environment checks ...");
        // Disables the export and send commands until the last step has finished.
        IsTestInProgress = true;
        // A collection initializer calls Add for each entry, so two step names with the same text
        // would throw here before any check runs.
        var validationFunctionMap = new Dictionary<string, Func<(bool, string)>>
        {
            { WindowsContextMenuStep, CheckWindowsContextMenu },
            { CustomUrlSchemeStep, CheckCustomUrlScheme },
            { OfficeInstalledStep, CheckOfficeInstalled },
            { OutlookInstalledStep, CheckOutlookInstalled },
            { WordAddinStep, CheckWordAddinInstalled },
            { SideBySidePdfStep, CheckSbsCompareFunctional },
            { DocxToPdfStep, CheckWordToPdf },
            { PptToPdfStep, CheckPptToPdf },
        };
        // The same license test as in the checklist builder, so Pro check methods are only mapped
        // when the Pro steps can exist.
        if (IsProLicense)
        {
            validationFunctionMap.Add(WordSettingsStep, CheckWordSettings);
            validationFunctionMap.Add(WordPdfToDocxStep, CheckWordConvertPdfEnabled);
            validationFunctionMap.Add(RedlineStep, CheckRedlineComparison);
            validationFunctionMap.Add(RedlinePptStep, CheckRedlinePptComparison);
            validationFunctionMap.Add(OcrStep, CheckOcr);
        }

        var stepNumber = 1;
        foreach (var item in ValidationChecklistViewModel.Steps)
        {
            // A step with no entry in the map is not checked and keeps its initial state, but
            // still moves CurrentStepIndex forward below.
            if (validationFunctionMap.TryGetValue(item.Name, out var matchingFunc))
            {
                try
                {
                    var checkResult = matchingFunc();
                    var staySuccessful = checkResult.Item1;
                    var resultMessage = checkResult.Item2;
                    // A null message becomes an empty status so the UI and the log line never get
                    // null.
                    item.Status = resultMessage ?? string.Empty;
                    item.IsFailed = !staySuccessful;
                    Logger.Info($"Step: {item.Name}, Status: {item.Status}, Error: {item.IsFailed}");
                }
                catch (Exception ex)
                {
                    // The placeholder token goes into the localized message as text; it is then
                    // filled with the configured contact info, or with a fixed fallback when that
                    // setting is null.
                    var errorMessage = string.Format(CultureInfo.CurrentCulture, Lornetec.Culture.Messages.SystemVerification_Error_EnvironmentChecks, "{{CONTACT_PLACEHORDER}}");
                    item.Status = DialogPlaceholder.BuildContentWithPlaceholders(errorMessage, _desktopSettingsProvider.CustomErrorContactInfoSetting ?? "support@vendor.example");
                    item.IsFailed = true;
                    Logger.Error($"Step: {item.Name}, Status: {item.Status}, Error: {item.IsFailed}", ex);
                }
            }

            // The index counts from 1 after each step, so it shows how many steps are done; with 9
            // steps it ends at 9.
            ValidationChecklistViewModel.CurrentStepIndex = stepNumber++;
        }

        IsTestInProgress = false;
        Logger.Info("Completed environment checks.");
        
        // Saved only after every step has run, as JSON holding the normalized app version and the
        // local finish time.
        Lornetec.CompareTool.Configuration.Settings.LastSystemVerificationRun.Value = new SystemVerificationRun(VersionProvider.CurrentVersion.ToNormalizedString(), DateTime.Now).ToJson();
        // Telemetry is sent after the statuses are final, so each event carries the step's final
        // result.
        LogSystemVerificationEventInAppInsights();
    }

    /// <summary>
    /// The check passes when the URL scheme is valid for the current user, or for the whole machine
    /// when the per-user check fails.
    /// </summary>
    public (bool, string) CheckCustomUrlScheme()
    {
        var (isValid, message) = WindowsShell.VerifyLornetecUrlScheme(SetupShared.InstallScope.User);
        if (!isValid)
        {
            var (allUsersUrlSchemeIsValid, allUsersMessage) = WindowsShell.VerifyLornetecUrlScheme(SetupShared.InstallScope.Machine);
            if (allUsersUrlSchemeIsValid)
            {
                // Returns the machine-scope result only when it is valid; otherwise the per-user
                // message is kept, so a failure always reports why the per-user scope failed.
                return (allUsersUrlSchemeIsValid, allUsersMessage);
            }
        }
        return (isValid, message);
    }

    /// <summary>
    /// Sends one telemetry request per checklist step, including steps that were never checked.
    /// </summary>
    private void LogSystemVerificationEventInAppInsights()
    {
        // A short 6-character id shared by all events of this run lets them be grouped later.
        var runId = GuidExtensions.Identifier(6);
        foreach (var step in ValidationChecklistViewModel.Steps)
        {
            // The status text is sent only for failed steps, and an empty string is sent for the
            // rest.
            var loggingDto = LoggingDtoBuilder.BuildForSystemVerificationStep(step.Name, step.IsSuccess, runId, step.IsFailed ? step.Status : string.Empty);
            TrackInsightsPubSub.Instance.TrackCustomRequest(loggingDto);
        }
    }

    /// <summary>
    /// Runs the full OCR path on a bundled PDF: OCR all pages, convert the OCR output to DOCX, then
    /// read the DOCX text and search it for a known sentence.
    /// </summary>
    private (bool, string) CheckOcr()
    {
        using DisposableTempFile tempFile = TempFileFactory.Default.FromBytes("ocrTestFile.pdf", Resources.ocrTestPdf).AsDisposable();
        try
        {
            // Without the required license the check fails at once with the OCR failure message,
            // and no runner is called; the temp file is still disposed by the using declaration.
            if (!_licenseAccessControl.CanUseTungstenLicense())
            {
                return (false, Lornetec.Culture.Messages.SystemVerification_OcrTest_Failed);
            }

            var request = new OcrRequest(_comparisonId)
            {
                OriginalFilePath = tempFile.FilePath,
                Scope = OcrScope.AllPages
            };
            var ocrResponse = _runners.Run<OcrResponse>(request);
            // The conversion reads the PDF written by OCR, and the conversion engine comes from
            // the licensed features applied to the engine chosen in the desktop settings.
            var conversionRequest = new ConversionRequest(_comparisonId)
            {
                OriginalFilePath = ocrResponse.PdfOutput,
                TargetExtension = FileExtension.Docx,
                PdfToDocxConversionEngine = _licensedFeatures().EffectivePdfToDocxConversionEngine(
                    _desktopSettingsProvider.PdfToDocxConversionEngineDto)
            };
            var conversionResponse = _runners.Run<ConversionResponse>(conversionRequest);
            var docxContentCheckRequest = new DocxContentCheckRequest(_comparisonId)
                { DocxFilePath = conversionResponse.OutputFilePath };
            var convCheckResponse = _runners.Run<DocxContentCheckResponse>(docxContentCheckRequest);
            // Null when the content check returns no text; that case then counts as failed because
            // of the "is true" test below.
            var checkResult = convCheckResponse.DocumentContent?.Contains(
                "PLEASE READ THESE TERMS OF SERVICE CAREFULLY AS THEY CONTAIN IMPORTANT INFORMATION REGARDING YOUR LEGAL RIGHTS, REMEDIES AND OBLIGATIONS. THESE INCLUDE VARIOUS LIMITATIONS AND EXCLUSIONS, A CLAUSE THAT GOVERNS THE JURISDICTION AND VENUE OF DISPUTES, AND OBLIGATIONS TO COMPLY WITH APPLICABLE LAWS AND REGULATIONS");
            
            var format = string.Format(CultureInfo.CurrentCulture, Lornetec.Culture.Messages.SystemVerification_OcrFailed_Contact, "{{CONTACT_PLACEHORDER}}");
            var msg = DialogPlaceholder.BuildContentWithPlaceholders(format, _desktopSettingsProvider.CustomErrorContactInfoSetting ?? "support@vendor.example");
            // Success uses an empty status, so a passing OCR step shows no message, while a
            // missing sentence gives the contact message built above.
            return checkResult is true ? (true, "") : (false, msg);  
        }
        catch (Exception e)
        {
            Logger.Error(e);
            return (false, Lornetec.Culture.Messages.SystemVerification_OcrTest_Failed);
        }
    }

    
    /// <summary>
    /// Builds the comparison input from two local files using default launch settings, with the
    /// requested output, no exporter and the shared run id.
    /// </summary>
    private ComparisonContext CreateComparisonContext(FilePath originalFile, FilePath modifiedFile, ComparisonOutput output)
    {
        var original = new LocalInputFile(originalFile);
        var modified = new LocalInputFile(modifiedFile);
        var settings = ComparisonLaunchSettings.Default() with
        {
            Descriptor = new SettingsUi.QuickCompareSettings.CompareDescriptor(output, ExporterId.None),
            Id = _comparisonId
        };

        return new ComparisonContext(original, modified, settings, null, null);
    }


    /// <summary>
    /// Runs a real redline comparison of two bundled DOCX files through the same execution manager
    /// used for normal comparisons, resolved from a child container scope.
    /// </summary>
    private (bool, string) CheckRedlineComparison()
    {
        using DisposableTempFile originalDoc = TempFileFactory.Default.FromBytes("old.docx", Resources.oldDocx).AsDisposable();
        using DisposableTempFile modifiedDoc = TempFileFactory.Default.FromBytes("new.docx", Resources.newDocx).AsDisposable();
        try
        {
            var ctx = CreateComparisonContext(originalDoc.FilePath, modifiedDoc.FilePath, ComparisonOutput.Redline);
            var module = new ComparisonExecutionContextModule(ctx, null);
            // The child scope is started with a module built from this context, so services
            // resolved from it get the test comparison context.
            var executionScope = _container.StartChildScope(module);
            var comparisonExecutionModule = executionScope.Resolve<ComparisonExecutionManager>();
            // Blocks the background validation thread until the comparison ends; any exception it
            // throws is caught below and counted as a failed step.
            comparisonExecutionModule.RunComparison(CancellationToken.None).GetAwaiter().GetResult();
            return (true, Lornetec.Culture.Shared.Ok);
        }
        catch (Exception e)
        {
            Logger.Error(e);
            // The failure status is fixed English text and not a localized message; the exception
            // details go only to the log.
            return (false, "Failed to complete redline comparison.");
        }
    }
    
    /// <summary>
    /// Only tests whether the PowerPoint API can be created; no presentation is compared.
    /// </summary>
    private (bool, string) CheckRedlinePptComparison()
    {
        var pwrPointApi = new PowerPointApi();
        var checkResult = pwrPointApi.VerifyCanCreate();
        if (!checkResult)
        {
            return (false, Lornetec.Culture.Messages.SystemVerification_PowerPoint_AccessFailed);
        }

        return (true, Lornetec.Culture.Shared.Ok);
    }

    /// <summary>
    /// Sends the two bundled PDFs to the side-by-side comparison runner, and the response is
    /// discarded, so success means only that the call returned without throwing.
    /// </summary>
    private (bool, string) CheckSbsCompareFunctional()
    {
        using DisposableTempFile originalPdf = TempFileFactory.Default.FromBytes("old.pdf", Resources.oldPdf).AsDisposable();
        using DisposableTempFile modifiedPdf = TempFileFactory.Default.FromBytes("new.pdf", Resources.newPdf).AsDisposable();
        try
        {
            var request = new PdfCompareRequest(_comparisonId) { LeftPdfPath = originalPdf.FilePath, RightPdfPath = modifiedPdf.FilePath };
            _runners.Run<PdfCompareResponse>(request);
            return (true, Lornetec.Culture.Shared.Ok);
        }
        catch (WorkerCommunicationException wce)
        {
            return (false, wce.Message);
        }
        catch (Exception e)
        {
            Logger.Error(e);
            return (false, Lornetec.Culture.Messages.SystemVerification_SbsPdf_Failed);
        }
    }

    /// <summary>
    /// Converts a bundled DOCX to PDF through the runner; the output is not inspected, so success
    /// means only that the conversion did not throw.
    /// </summary>
    private (bool, string) CheckWordToPdf()
    {
        using DisposableTempFile tempFile = TempFileFactory.Default.FromBytes("old.docx", Resources.oldDocx).AsDisposable();
        try
        {
            var request = new ConversionRequest(_comparisonId)
            {
                OriginalFilePath = tempFile.FilePath,
                TargetExtension = FileExtension.Pdf
            };
            _runners.Run<ConversionResponse>(request);
            return (true, Lornetec.Culture.Shared.Ok);
        }
        catch (WorkerCommunicationException wce)
        {
            return (false, wce.Message);
        }
        catch (Exception e)
        {
            Logger.Error(e);
            return (false, Lornetec.Culture.Messages.SystemVerification_WordToPdf_Failed);
        }
    }

    /// <summary>
    /// Same as the Word check, but converts a bundled PPTX, with the same split between runner
    /// errors and other exceptions.
    /// </summary>
    private (bool, string) CheckPptToPdf()
    {
        using DisposableTempFile tempFile = TempFileFactory.Default.FromBytes("old.pptx", Resources.oldPpt).AsDisposable();
        try
        {
            var request = new ConversionRequest(_comparisonId)
            {
                OriginalFilePath = tempFile.FilePath,
                TargetExtension = FileExtension.Pdf
            };
            _runners.Run<ConversionResponse>(request);
            return (true, Lornetec.Culture.Shared.Ok);
        }
        catch (WorkerCommunicationException wce)
        {
            return (false, wce.Message);
        }
        catch (Exception e)
        {
            Logger.Error(e);
            return (false, Lornetec.Culture.Messages.SystemVerification_PptToPdf_Failed);
        }
    }

    /// <summary>
    /// Pro needs a major version of 16 or more, while other tiers accept 15 or more; for example,
    /// version 15 passes without Pro but fails for Pro with the recommendation message.
    /// </summary>
    private (bool, string) CheckOfficeInstalled()
    {
        IOfficeInstallationInfo installInfo = _officeInstallationFinder.GetInstallationInfo();
        if (!installInfo.Available)
        {
            return (false, Lornetec.Culture.Messages.SystemVerification_OfficeNotDetected);
        }

        if (IsProLicense)
        {
            if (installInfo.Version.Major >= 16)
            {
                return (true, $"Ok, {installInfo.ProductName}");
            }

            // Together with the previous test this covers every Pro version, so the final
            // unsupported message is reached only by non-Pro installs below 15.
            if (installInfo.Version.Major < 16)
            {
                return (false, $"For redline comparisons and OCR we recommend Office 2016 or later.");
            }
        }
        else
        {
            if (installInfo.Version.Major >= 15)
            {
                return (true, $"Ok, {installInfo.ProductName}");
            }
        }

        return (false, $"{installInfo.ProductName} {installInfo.InstallArch} is not supported.");
    }

    private static (bool, string) CheckOutlookInstalled()
    {
        if (!IsOutlookInstalled)
        {
            return (false, Lornetec.Culture.Messages.SystemVerification_OutlookNotDetected_Warn);
        }
         
        return (true, Lornetec.Culture.Shared.Ok);
    }

    /// <summary>
    /// Passes if the context menu file entry exists for the user or the machine scope; if neither
    /// does, it passes when the Windows 11 row state reports an install for the user.
    /// </summary>
    private static (bool, string) CheckWindowsContextMenu()
    {
        if (WindowsShell.VerifyContextMenuFileEntry(SetupShared.InstallScope.User) ||
            WindowsShell.VerifyContextMenuFileEntry(SetupShared.InstallScope.Machine))
        {
            return (true, Lornetec.Culture.Shared.Ok);
        }

        if (ContextMenuState.ResolveWin11RowState() == ContextMenuState.ContextMenuRowState.InstalledForUser)
        {
            return (true, Lornetec.Culture.Shared.Ok);
        }

        return (false, Lornetec.Culture.Messages.SystemVerification_ContextMenu_SetupFailed);
    }

    /// <summary>
    /// The VSTO runtime is checked first, so a missing runtime reports its own message before
    /// either add-in scope is checked.
    /// </summary>
    private static (bool, string) CheckWordAddinInstalled()
    {
        if (!OfficeVsto.IsVstoRuntimeInstalled())
        {
            return (false, VstoAddInService.VstoNotFoundMessage);
        }

        // Any() stops at the first scope that validates, so when the user scope succeeds the
        // machine scope is not checked.
        var isWordVstoAvailable = new[] { SetupShared.InstallScope.User, SetupShared.InstallScope.Machine }.Any(scope => OfficeVsto.Validate(scope, OfficeVsto.VstoOfficeApp.Word) == OfficeVsto.VstoAddinInstallResult.Success);
        if (!isWordVstoAvailable)
        {
            return (false, Lornetec.Culture.Messages.SystemVerification_WordAddin_InstallFailed);
        }

        return (true, Lornetec.Culture.Shared.Ok);
    }

    /// <summary>
    /// This check changes configuration as well as checking it: it tries to turn off Word's PDF
    /// conversion warning and fails if Office cannot be found or the change does not succeed.
    /// </summary>
    private (bool, string) CheckWordConvertPdfEnabled()
    {
        string? error = null;
        IOfficeInstallationInfo wordInfo = _officeInstallationFinder.GetInstallationInfo();
        if (!wordInfo.Available)
        {
            error = Lornetec.Culture.Messages.SystemVerification_WordPdfToDocx_LocateWordFailed;
        }
        else if (!wordInfo.TryDisableWordConvertPdfWarning())
        {
            error = Lornetec.Culture.Messages.SystemVerification_WordPdfToDocx_ConfigureFailed;
        }

        if (error is not null)
        {
            return (false, error);
        }

        return (true, Lornetec.Culture.Shared.Ok);
    }

    /// <summary>
    /// The response is ignored; the step fails only when the runner call throws, and the bare catch
    /// turns any exception into the localized failure message without logging it.
    /// </summary>
    private (bool, string) CheckWordSettings()
    {
        try
        {
            _runners.Run<WordSettingsOverrideCheckResponse>(new WordSettingsOverrideCheckRequest(_comparisonId));
            return (true, Lornetec.Culture.Shared.Ok);
        }
        catch
        {
            return (false, Lornetec.Culture.Messages.SystemVerification_WordSettings_ConfigureFailed);
        }
    }
}
