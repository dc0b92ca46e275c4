using System;
using System.Globalization;
using System.IO;
using Lornetec.Culture;
using Lornetec.ExceptionHandling;
using Lornetec.CompareTool.CompareSelector;
using Lornetec.Utilities.NetFramework.Extensions;
using Lornetec.CompareTool.Notifications;
using Lornetec.Utilities.NetFramework.Windows;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Dms.Local;

namespace Lornetec.CompareTool.ComparisonDisplay;

/// <summary>
/// Runs an export: ensures the output has been generated, prompts for a destination file,
/// copies the generated file there, and either hands off to a caller-supplied callback or
/// shows a balloon message that opens the file in Explorer.
/// </summary>
public class ExportRunner
{
    /// <summary>
    /// Cached path of the last generated file; reused by later exports while the file still exists
    /// on disk, so generation runs at most once per runner unless the file is deleted.
    /// </summary>
    private string? _exportedFilePath;
    private readonly IDispatcherWrapper _dispatcherWrapper;
    private readonly ComparisonWindowContext _comparisonWindowContext;
    private readonly ISaveFileDialogService _saveFileDialogService;
    private readonly INotificationManager _notificationManager;
    private readonly IDialogService _dialogService;
    private readonly string _operationName;
    /// <summary>
    /// Generation step: returns whether it succeeded and, on success, the path of the generated
    /// file.
    /// </summary>
    private readonly Func<(bool Success, string? CoreResult)> _coreRun;
    private readonly IInitialNavigationPathResolver _initialNavigationPathResolver;

    public ExportRunner(
        IDispatcherWrapper dispatcherWrapper,
        ComparisonWindowContext comparisonWindowContext,
        ISaveFileDialogService saveFileDialogService,
        INotificationManager notificationManager,
        IDialogService dialogService,
        string label,
        Func<(bool Success, string? CoreResult)> coreRun,
        IInitialNavigationPathResolver initialNavigationPathResolver)
    {
        _dispatcherWrapper = dispatcherWrapper;
        _comparisonWindowContext = comparisonWindowContext;
        _saveFileDialogService = saveFileDialogService;
        _notificationManager = notificationManager;
        _dialogService = dialogService;
        _operationName = label;
        _coreRun = coreRun;
        _initialNavigationPathResolver = initialNavigationPathResolver;
    }

    /// <param name="onSuccess">
    /// Optional callback invoked with the path of the generated file after it has been copied
    /// to the user's chosen location. When provided, the default "balloon + open folder"
    /// follow-up is suppressed.
    /// </param>
    public void TriggerExport(Action<string>? onSuccess = null)
    {
        // The destination is asked for first, so cancelling the dialog skips generation entirely.
        string? generationFolderPath = ResolveGenerationFolderPath();
        if(generationFolderPath == null) //when the user cancels the dialog or otherwise doesn't choose the save location
            return;

        // A cached file that has since been deleted falls through to regeneration rather than
        // failing the copy.
        if (!string.IsNullOrWhiteSpace(_exportedFilePath) && File.Exists(_exportedFilePath))
        {
            HandleExportOutputFile(generationFolderPath, onSuccess);
        }
        else
        {
            // Generation runs off the calling thread; the copy and follow-up then happen on that
            // worker thread too.
            SafetyUtils.StartThreadWithExceptionCatching(_operationName, () =>
            {
                try
                {
                    (bool success, string? coreResult) = _coreRun();
                    if (success)
                    {
                        // The path is cached only on success, so a failed run leaves any earlier
                        // value untouched.
                        _exportedFilePath = coreResult;
                    }

                    if(success) //generation succeeded
                    {
                        HandleExportOutputFile(generationFolderPath, onSuccess);
                    }
                    else //generation failed, standard message
                    {
                        // The format argument is passed literally as the placeholder text.
                        string failMsg = string.Format(CultureInfo.CurrentCulture, Messages.Error_ExportToPdf, "{{CONTACT_PLACEHORDER}}");
                        _dialogService.Info(failMsg);
                    }
                }
                catch (Exception e)
                {
                    // Any exception from generation or from the copy is routed here instead of
                    // escaping the worker thread.
                    WorkerExceptionsHandling.Handle(e, _dialogService, GetType(), Shared.Export);
                }
            });

        }
    }

    private string? ResolveGenerationFolderPath()
    {
        // The save dialog is UI, so it is shown through the dispatcher even when called from
        // elsewhere.
        return _dispatcherWrapper.Run(() =>
        {
            var outputFileName = ExportFileNameExtensions.ResolveSbsOutputFileName(_comparisonWindowContext.Context);

            var initialPath = _initialNavigationPathResolver.ResolveInitialDirectory(_comparisonWindowContext.Context);
            return _saveFileDialogService.GetPathFromDialog(_operationName, outputFileName.ToString(),
                "pdf", initialPath);
        });
    }

    /// <summary>
    /// Silent variant of <see cref="TriggerExport"/>. Ensures the output exists (running the
    /// core generation if needed) but <em>skips</em> the save-file dialog.
    /// </summary>
    /// <returns>
    /// <c>(true, OutputFilePath)</c> on success, where the path is the generated file.
    /// <c>(false, ...)</c> on failure.
    /// </returns>
    public (bool Success, string? OutputFilePath) TriggerSilentExport()
    {
        // Skip generation when an exported file is already on disk.
        if (!string.IsNullOrWhiteSpace(_exportedFilePath) && File.Exists(_exportedFilePath))
            return (true, _exportedFilePath);

        // Unlike TriggerExport, this path never shows the save dialog.
        try
        {
            bool generationReady = false;
            var thread = new System.Threading.Tasks.Task(() =>
            {
                var (success, coreResult) = _coreRun();
                if(success)
                {
                    _exportedFilePath = coreResult;
                    generationReady = true;
                }
            });
            // Runs on the current thread and blocks until done, so the flag and path below are
            // already set when read.
            thread.RunSynchronously();
            // On failure this can still return a path cached by an earlier run, together with
            // false.
            return (generationReady, _exportedFilePath);
        }
        catch (Exception e)
        {
            WorkerExceptionsHandling.Handle(e, _dialogService, GetType(), Shared.Export);
        }

        // Reached only when generation threw.
        return (false, null);
    }

    private void HandleExportOutputFile(string? userFilePath, Action<string>? onSuccess)
    {
        // A blank destination ends the export quietly, with no copy and no notification.
        if (string.IsNullOrWhiteSpace(userFilePath))
            return;

        // Callers reach this only after a successful generation or a cache hit, so the path is
        // expected to be set.
        string sourcePath = _exportedFilePath.AssertNotNull();

        // Overwrites an existing file at the chosen path without asking again.
        File.Copy(sourcePath, userFilePath, overwrite: true);

        if (onSuccess != null)
        {
            // The caller owns the post-export UX. Hand back the path of the generated file
            // rather than the user's chosen output path.
            onSuccess(sourcePath);
        }
        else
        {
            ShowExportResultsBalloon(userFilePath);
        }
    }

    private void ShowExportResultsBalloon(string path)
    {
        // The balloon is raised through the dispatcher because this may run on the generation
        // worker thread.
        _dispatcherWrapper.Run(() =>
        {
            _notificationManager.ShowBalloonMessageWithCustomAction(
                Lornetec.Culture.Export.Export_ExportToPdf_SuccessBalloonMessage,
                Culture.Shared.Lornetec,
                NotificationType.Info,
                () => WindowsExplorerHelper.ShowFileInExplorer((Lornetec.Utilities.NetStandard.Files.FilePath)path));
        });
    }
}
