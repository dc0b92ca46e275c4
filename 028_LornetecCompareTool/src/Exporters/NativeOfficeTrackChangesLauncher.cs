using System.Threading;
using Lornetec.CompareRunner;
using Lornetec.CompareRunner.Messages;
using Lornetec.CompareRunner.PDFCompare;
using Lornetec.CompareTool.CompareSelector;
using Lornetec.CompareTool.DocumentPreparation;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.Dms.InputFile;
using Lornetec.ExceptionHandling;
using Lornetec.Office.InstallationInfo;
using Lornetec.Utilities.NetFramework.Windows;
using Lornetec.Utilities.NetStandard.Files;
using log4net;
using LogLevel = Lornetec.ExceptionHandling.LogLevel;
using Lornetec.Utilities.NetStandard.ExceptionHandling;

namespace Lornetec.CompareTool.Exporters
{
    /// <summary>
    /// Launches native Office track changes comparison for two input files.
    /// </summary>
    public class NativeOfficeTrackChangesLauncher
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(NativeOfficeTrackChangesLauncher));
        private readonly IRunnersService _runnersService;
        private readonly DocumentPreparationService _documentPreparationService;
        private readonly InputPasswordProvider _inputPasswordProvider;
        private readonly IOfficeInstallationFinder _officeFinder;
        private readonly IDialogService _dialogService;
        private readonly IDispatcherWrapper _dispatcherWrapper;

        public NativeOfficeTrackChangesLauncher(
            IRunnersService runnersService,
            DocumentPreparationService documentPreparationService,
            InputPasswordProvider inputPasswordProvider,
            IOfficeInstallationFinder officeFinder,
            IDialogService dialogService,
            IDispatcherWrapper dispatcherWrapper)
        {
            _runnersService = runnersService;
            _documentPreparationService = documentPreparationService;
            _inputPasswordProvider = inputPasswordProvider;
            _officeFinder = officeFinder;
            _dialogService = dialogService;
            _dispatcherWrapper = dispatcherWrapper;
        }

        /// <summary>
        /// Launches native Office track changes comparison for the provided input files.
        /// </summary>
        public bool LaunchNativeOfficeComparison(
            PreprocessedComparisonContext context,
            IInputFile leftInput,
            IInputFile rightInput)
        {
            // Stays false on every caught failure, so true means only that the runner call
            // returned without throwing.
            var success = false;

            try
            {
                // If either input is PDF, we need to convert to Word first before comparison
                // Check prerequisites before starting conversion
                if (leftInput.OriginalFileName.Extension.IsPdf() |
                    rightInput.OriginalFileName.Extension.IsPdf())
                {
                    // A null message means the PDF prerequisites are met. Any other value stops
                    // the method before either file is prepared.
                    string validationError = null;
                    var officeInfo = _officeFinder.GetInstallationInfo();

                    // The warning setting is only attempted when Office is found, so a missing
                    // install reports the locate message and not the configure one.
                    if (!officeInfo.Available)
                    {
                        // Office is not installed
                        validationError = "Unable to locate Word for converting PDF file before comparison.";
                    }
                    else if (!officeInfo.TryDisableWordConvertPdfWarning())
                    {
                        // Unable to disable the PDF conversion warning
                        validationError = "Unable to configure Word for converting PDF file before comparison.";
                    }

                    if (validationError != null)
                    {
                        // Report error via dialog (use ExceptionsPubSub for telemetry with appropriate log level)
                        ExceptionsPubSub.Instance.RequestHandling(
                            new System.UnauthorizedAccessException(validationError),
                            LogLevel.Warning);

                        // Dialogs here and in both catch blocks go through the dispatcher wrapper,
                        // not straight from the calling thread.
                        _dispatcherWrapper.Run(() =>
                        {
                            _dialogService.Error(validationError);
                        });

                        // This exits without throwing, so neither catch block runs. The user sees
                        // only the message above, and telemetry gets only the warning sent before
                        // it.
                        return false;
                    }
                }

                // Prepare both files using the document preparation service
                using var convertedLeft = PrepareDocumentForNativeOfficeComparison(context, leftInput);
                // Both results are disposed when the try block ends, after the runner call has
                // returned. If preparing the right file throws, the left result is still disposed.
                using var convertedRight = PrepareDocumentForNativeOfficeComparison(context, rightInput);

                // Get file paths from wrapper objects
                var originalFilePath = convertedLeft.GetResultFile().FilePath;
                var revisedFilePath = convertedRight.GetResultFile().FilePath;

                // Create and run the launch request
                var request = new LaunchOfficeCompareRequest(context.Id)
                {
                    OriginalFilePath = originalFilePath,
                    RevisedFilePath = revisedFilePath
                };

                // The response is discarded. A default token means this call cannot be cancelled
                // from here.
                _runnersService.Run<LaunchOfficeCompareResponse>(request, default(CancellationToken));
                success = true;

                Log.Info($"Successfully launched native Office track changes comparison for context {context.Id}");
            }
            catch (WorkerCommunicationException ex)
            {
                // Worker communication failures (timeouts, channel closed, etc.)
                // Show error dialog and log at warning level, but do not report as application exception
                _dispatcherWrapper.Run(() =>
                {
                    // This uses a fixed message instead of ex.Message and warning level, unlike
                    // the general catch below. That catch must stay after this one.
                    _dialogService.Error("An unknown error occured while starting MS Office.");
                    Log.Warn(ex);
                    ExceptionsPubSub.Instance.RequestHandling(ex, LogLevel.Warning);
                });
            }
            catch (System.Exception ex)
            {
                // Other failures (document conversion, communication errors, etc.)
                // Report as application exception (will appear in error dialog and telemetry)
                _dispatcherWrapper.Run(() =>
                {
                    // ex.Message is shown to the user as it stands. The default-level
                    // RequestHandling call reports it as an application exception.
                    _dialogService.Error("Failed to launch native Office track changes: " + ex.Message);
                    Log.Error("Failed to launch native Office track changes", ex);
                    ExceptionsPubSub.Instance.RequestHandling(ex);
                });
            }

            return success;
        }

        /// <summary>
        /// Prepares a document for native Office track changes comparison.
        /// </summary>
        private DocumentPreparationResultAsync PrepareDocumentForNativeOfficeComparison(
            PreprocessedComparisonContext context,
            IInputFile inputFile)
        {
            // The trailing nulls and flags are positional, so they depend on the constructor's
            // parameter order. The password is looked up per input, so each file can carry its
            // own.
            var docOptions = new DocumentPreparationArgs(
                inputFile,
                ComparisonOutput.NativeOffice,
                context.Id,
                context.CompareSelectorSessionId,
                _inputPasswordProvider.Get(inputFile),
                default(OcrUiOption),
                null,
                null,
                null,
                true,
                false,
                false,
                false,
                false);

            // Ownership of the returned result passes to the caller, which disposes it.
            return _documentPreparationService.Run(docOptions);
        }
    }
}
