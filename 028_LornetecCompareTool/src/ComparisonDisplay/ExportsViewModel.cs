/*
 * Backs the export to tracked changes command of a comparison window. It checks whether the two
 * inputs can be compared in Office, prepares both documents, and asks a runner to launch the
 * Office comparison. The work runs on a separate thread, so every dialog shown from that work goes
 * through the dispatcher wrapper. When either input is a PDF, Word must first be found and its PDF
 * conversion warning turned off. The outcome is sent as a telemetry record tagged with the
 * comparison and session ids.
 */
using System;
using Lornetec.CompareRunner;
using Lornetec.CompareRunner.Messages;
using Lornetec.CompareRunner.PDFCompare;
using Lornetec.CompareTool.CompareSelector;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.CustomControls;
using Lornetec.CompareTool.CustomControls.Dialog;
using Lornetec.CompareTool.DocumentPreparation;
using Lornetec.Culture;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.Dms;
using Lornetec.Dms.InputFile;
using Lornetec.ExceptionHandling;
using Lornetec.Office.InstallationInfo;
using Lornetec.Utilities.NetFramework.Windows;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.WPF;
using log4net;

namespace Lornetec.CompareTool.ComparisonDisplay;

public class ExportsViewModel : LornetecViewModelBase
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(ExportsViewModel));
    private readonly IDispatcherWrapper dispatcherWrapper;
    private readonly ComparisonWindowContext windowContext;
    private readonly IDialogService dialogService;
    private readonly IDialog dialog;
    private readonly DocumentPreparationService documentPreparationService;
    private readonly IRunnersService runnersService;
    private readonly IOfficeInstallationFinder officeFinder;
    private readonly InputPasswordProvider inputPasswordProvider;
    private readonly SafeCommand exportToTrackedChangesCommand;

    public ExportsViewModel(
        IDispatcherWrapper dispatcherWrapper,
        ComparisonWindowContext comparisonWindowContext,
        IDialogService dialogService,
        IRunnersService runnersService,
        IWindowConfigurationProvider windowConfigurationProvider,
        IOfficeInstallationFinder officeFinder,
        IDialog dialog,
        DocumentPreparationService documentPreparationService,
        InputPasswordProvider inputPasswordProvider) : base(
        windowConfigurationProvider)
    {
        this.dispatcherWrapper = dispatcherWrapper;
        this.windowContext = comparisonWindowContext;
        this.dialogService = dialogService;
        this.runnersService = runnersService;
        this.officeFinder = officeFinder;
        this.dialog = dialog;
        this.documentPreparationService = documentPreparationService;
        this.inputPasswordProvider = inputPasswordProvider;
        // The command is always executable; the check on the file types happens only when it runs.
        this.exportToTrackedChangesCommand = new SafeCommand(_ => OnExportToTrackedChanges(), _ => true); 
    }

    /// <summary>
    /// This is read on each use, so changes made to the window context by its Update methods are
    /// seen here.
    /// </summary>
    private PreprocessedComparisonContext Context => this.windowContext.Context;
    
    public SafeCommand ExportToTrackedChangesCommand => this.exportToTrackedChangesCommand;

    private void OnExportToTrackedChanges()
    {
        if (CanCompareWithOffice())
        {
            // The comparison runs off the calling thread, so the command returns before Office
            // starts.
            SafetyUtils.StartThreadWithExceptionCatching(
                "Compare in Office",
                RunOfficeComparison);
        }
        else
        {
            Log.Debug($"Export to tracked changes does not work for files: {Context.LeftInput.OriginalFileName}, {Context.RightInput.OriginalFileName}");
            ShowCompareInOfficeError();
        }
    }

    private void RunOfficeComparison()
    {
        bool succeeded = false;

        try
        {
            bool leftPdfShouldBeConverted = Context.LeftInput.OriginalFileName.Extension.IsPdf();
            bool rightPdfShouldBeConverted = Context.RightInput.OriginalFileName.Extension.IsPdf();
            
            if (leftPdfShouldBeConverted || rightPdfShouldBeConverted)
            {
                string errorMessage = null;
                // Word is consulted only when at least one side is a PDF, for example a PDF
                // compared against a DOCX.
                IOfficeInstallationInfo installationInfo = this.officeFinder.GetInstallationInfo();
                if (!installationInfo.Available)
                {
                    errorMessage = "Unable to locate Word for converting PDF file before comparison.";
                }
                else if (!installationInfo.TryDisableWordConvertPdfWarning())
                {
                    errorMessage = "Unable to configure Word for converting PDF file before comparison.";
                }

                if (errorMessage != null)
                {
                    // The failure is reported as an UnauthorizedAccessException, and the early
                    // return below also leaves the method before the telemetry record at its end.
                    ExceptionsPubSub.Instance.RequestHandling(new UnauthorizedAccessException(errorMessage), LogLevel.Error);

                    this.dispatcherWrapper.Run(() => this.dialog.Error(errorMessage));
                    return;
                }
            }
            
            using DocumentPreparationResultAsync leftDocument = PrepareDocument(Context.LeftInput);
            using DocumentPreparationResultAsync rightDocument = PrepareDocument(Context.RightInput);

            // Both documents are prepared before either result file is read. The using
            // declarations dispose them when the method ends, after the request has been run.
            FilePath leftFilePath = leftDocument.GetResultFile().FilePath;
            FilePath rightFilePath = rightDocument.GetResultFile().FilePath;

            // The left input becomes the original document and the right input the revised one.
            LaunchOfficeCompareRequest launchOfficeCompareRequest =
                new LaunchOfficeCompareRequest(this.windowContext.Context.Id)
                {
                    OriginalFilePath = leftFilePath,
                    RevisedFilePath = rightFilePath
                };

            this.runnersService.Run<LaunchOfficeCompareResponse>(launchOfficeCompareRequest);

            // This is reached only when the runner call returns. A WorkerCommunicationException
            // leaves this false, and the telemetry below still records the failure. Other
            // exceptions leave the method before the telemetry call.
            succeeded = true;
        }
        catch (WorkerCommunicationException e)
        {
            this.dispatcherWrapper.Run(() =>
            {
                this.dialog.Error("An unknown error occured while starting MS Office.");

                Log.Warn(e);
                ExceptionsPubSub.Instance.RequestHandling(e, LogLevel.Error);
            });
        }
        
        LoggingDto convertPdfDto = LoggingDtoBuilder.BuildForExportToTrackChanges(
            succeeded, 
            this.windowContext.Context.Id,
            Context.CompareSelectorSessionId);
        TrackInsightsPubSub.Instance.TrackCustomRequest(convertPdfDto);
    }

    private DocumentPreparationResultAsync PrepareDocument(Dms.InputFile.IInputFile inputFile)
    {
        var args = new DocumentPreparationArgs(
            inputFile, 
            ComparisonOutput.TrackChangesWord,
            this.windowContext.Context.Id,
            this.windowContext.Context.CompareSelectorSessionId,
            this.inputPasswordProvider.Get(inputFile));
        return this.documentPreparationService.Run(args);
    }

    private void ShowCompareInOfficeError()
    {
        this.dialogService.Info(Export.CompareSelector_ExportToTrackChanges_ErrorMessage);
    }
    
    private bool CanCompareWithOffice()
    {
        // The rule is decided from the two original file names alone.
        return LauncherRules.CanCompareWithOffice(
            Context.LeftInput.OriginalFileName.ToString(),
            Context.RightInput.OriginalFileName.ToString());
    }
}
