/*
 * Produces a highlighted PDF for one side of a comparison and lets the user save it. SaveSide
 * first asks the runners service for the highlighted PDF, built from the context's changelist file
 * and the chosen side's file. Then, through the dispatcher, it shows a save dialog, tracks whether
 * both a path and a response exist, and moves the result file to the chosen path. A failed
 * highlight run becomes a null response. A failed move shows a warning dialog rather than
 * propagating.
 */
using System;
using System.IO;
using Lornetec.CompareRunner.Messages;
using Lornetec.CompareRunner.PDFCompare;
using Lornetec.CompareTool.CompareSelector;
using Lornetec.CompareTool.Notifications;
using Lornetec.Culture;
using Lornetec.Dms.Local;
using Lornetec.ExceptionHandling;
using Lornetec.Utilities.NetFramework.Windows;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Extensions;
using log4net;

namespace Lornetec.CompareTool.ComparisonDisplay;

public class SaveSideToPdfOperation
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(SaveSideToPdfOperation));
    private readonly IRunnersService _runnersService;
    private readonly IDispatcherWrapper _dispatcherWrapper;
    private readonly ISaveFileDialogService _saveFileDialogService;
    private readonly IDialogService _dialogService;
    private readonly INotificationManager _notificationManager;
    private readonly ComparisonWindowContext _comparisonWindowContext;
    private readonly IInitialNavigationPathResolver _initialNavigationPathResolver;

    public SaveSideToPdfOperation(
        IRunnersService runnersService,
        IDispatcherWrapper dispatcherWrapper,
        ISaveFileDialogService saveFileDialogService,
        IDialogService dialogService,
        INotificationManager notificationManager,
        ComparisonWindowContext comparisonWindowContext,
        IInitialNavigationPathResolver initialNavigationPathResolver)
    {
        _runnersService = runnersService;
        _dispatcherWrapper = dispatcherWrapper;
        _saveFileDialogService = saveFileDialogService;
        _dialogService = dialogService;
        _notificationManager = notificationManager;
        _comparisonWindowContext = comparisonWindowContext;
        _initialNavigationPathResolver = initialNavigationPathResolver;
    }

    /// <summary>
    /// Returns true once the move step has been reached, null when the dialog gives no path or
    /// there is no highlight response, and false when an exception escapes the inner handlers.
    /// </summary>
    public bool? SaveSide(string side, string fileName)
    {
        bool? result = null;
        try
        {
            var response = RunHighlightForSide(side);
            string? savePath = null;
            // The lambda assigns the captured result, which this method returns after Run.
            _dispatcherWrapper.Run(() =>
            {
                savePath = _saveFileDialogService.GetPathFromDialog(
                    $"Save {side.ToTitleCase()} Document",
                    $"{fileName.GetWithoutExtension()} - highlighted.pdf",
                    "pdf",
                    _initialNavigationPathResolver.ResolveInitialDirectory(_comparisonWindowContext.Context),
                    false);

                // A blank path, such as after a cancelled dialog, or a null response makes this
                // false. The tracking call below still records that attempt before returning.
                bool isCompleted = !string.IsNullOrWhiteSpace(savePath) && response != null;

                var loggingDto = LoggingDtoBuilder.BuildForSaveSide(side, isCompleted,
                    _comparisonWindowContext.Context.Id, _comparisonWindowContext.Context.CompareSelectorSessionId);
                TrackInsightsPubSub.Instance.TrackCustomRequest(loggingDto);

                if (!isCompleted)
                {
                    return;
                }

                SaveResultPdfToPath(response!, savePath!);
                result = true;
            });
        }
        catch (Exception e)
        {
            Log.Error(e);
            ExceptionsPubSub.Instance.RequestHandling(e);
            return false;
        }

        return result;
    }

    /// <summary>
    /// Logs the failure and hands it to the shared exception handler, then returns null instead of
    /// throwing. SaveSide treats that null as not completed.
    /// </summary>
    public HighlightPdfResponse? RunHighlightForSide(string side)
    {
        var request = BuildHighlightRequest(side);
        try
        {
            return _runnersService.Run<HighlightPdfResponse>(request);
        }
        catch (Exception e)
        {
            Log.Error(e);
            ExceptionsPubSub.Instance.RequestHandling(e);
            return null;
        }
    }

    private void SaveResultPdfToPath(HighlightPdfResponse response, string savePath)
    {
        try
        {
            // An existing file at the target is deleted first, because File.Move throws when the
            // destination already exists.
            if (File.Exists(savePath))
            {
                File.Delete(savePath);
            }

            File.Move(response.ResultFilePath, savePath);
            // The success balloon is raised through the dispatcher. Its custom action passes
            // savePath to IoTools.OpenFolder.
            _dispatcherWrapper.Run(DisplaySuccessfulSavedNotification);
        }
        catch (Exception e)
        {
            Log.Warn("Save side not possible.", e);
            // Notify only if the error was located on the OS side - it means the application path was valid
            if (e is ArgumentNullException or ArgumentException or UnauthorizedAccessException
                    or PathTooLongException or DirectoryNotFoundException or IOException
                    or NotSupportedException)
            {
                _dialogService.Warn(Messages.Error_CantSaveToLocation);
            }
        }

        return;


        void DisplaySuccessfulSavedNotification()
        {
            _notificationManager.ShowBalloonMessageWithCustomAction(Export.Export_SaveAsPdf_SuccessBalloonMessage,
                Shared.Lornetec, NotificationType.Info, CommandMethod);
        }

        void CommandMethod()
        {
            IoTools.OpenFolder(savePath);
        }
    }

    private HighlightPdfRequest BuildHighlightRequest(string side)
    {
        // ChangesFile comes from the changelist of the context's temp file set.
        var changes = _comparisonWindowContext.TempFilesSet.AssertNotNull()
            .Changelist;
        var viewModelContext = _comparisonWindowContext.Context;
        // Any side other than exactly "Left" selects the right file, so "left" in lowercase maps
        // to Right.
        var file = side == "Left" ? viewModelContext.Left : viewModelContext.Right;

        return new HighlightPdfRequest(viewModelContext.Id)
        {
            ChangesFile = changes.FilePath,
            OriginalPdf = file.FilePath,
            Side = side
        };
    }
}
