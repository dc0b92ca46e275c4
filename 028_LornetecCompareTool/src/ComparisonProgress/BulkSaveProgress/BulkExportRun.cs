using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Lornetec.CompareTool.ComparisonDisplay.SavingDialog;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.CustomControls;
using Lornetec.CompareTool.Notifications;
using Lornetec.CompareTool.SettingsUi;
using Lornetec.Dms;
using Lornetec.Utilities.NetFramework.Windows;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using Lornetec.Utilities.NetStandard.Files;
using log4net;

namespace Lornetec.CompareTool.ComparisonProgress.BulkSaveProgress;

/// <summary>
/// Decides the outcome of the final export phase of a bulk operation.
/// </summary>
internal static class BulkExportFinalizer
{
    internal enum Outcome
    {
        Cancelled,
        NoFiles,
        Faulted,
        Succeeded,
        ExporterFailed,
    }

    /// <remarks>
    /// An exporter result without a success value means the user cancelled the export and maps to
    /// <see cref="Outcome.Cancelled"/>.
    /// </remarks>
    internal static Outcome RunFinalExport(
        Task<List<ExportTarget>> collateTask,
        IOutputExporter exporter,
        ExporterOptions options,
        CancellationToken cancellationToken
    )
    {
        // The user's token wins over every task state, so a cancel pressed while collating reports
        // Cancelled even if the task later faulted or completed.
        if (cancellationToken.IsCancellationRequested)
        {
            return Outcome.Cancelled;
        }

        if (collateTask.Status == TaskStatus.Canceled)
        {
            return Outcome.Cancelled;
        }

        // Faulted and any unfinished status land here; Result is only read after RanToCompletion,
        // so it cannot throw or block.
        if (collateTask.Status != TaskStatus.RanToCompletion)
        {
            return Outcome.Faulted;
        }

        List<ExportTarget> outputs = collateTask.Result;

        // An empty list never reaches the exporter, so no save dialog opens for nothing.
        if (outputs.Count == 0)
        {
            return Outcome.NoFiles;
        }

        ExporterResult exportResult = exporter.Export(outputs.ToArray(), options);

        // A null Success means the user dismissed the exporter's own dialog, which counts as a
        // cancel rather than a failure.
        if (!exportResult.Success.HasValue)
        {
            return Outcome.Cancelled;
        }

        return exportResult.Success.Value ? Outcome.Succeeded : Outcome.ExporterFailed;
    }
}

/// <summary>
/// Bundles the shared plumbing for the bulk operations: the progress window while outputs are collated,
/// the final export through an <see cref="IOutputExporter"/> and the reporting of the outcome.
/// </summary>
internal sealed class BulkExportRun(
    IWindowConfigurationProvider windowConfigurationProvider,
    IDispatcherWrapper dispatcher,
    IEnumerable<IOutputExporter> exporters,
    IDesktopSettingsProvider desktopSettingsProvider,
    INotificationManager notificationManager,
    IDialogService dialogService
)
{
    private static readonly ILog _logger = LogManager.GetLogger(typeof(BulkExportRun));

    /// <summary>Returns the labels of items whose write task faulted, or that completed without producing any files.</summary>
    internal static IReadOnlyList<string> FailedLabels(
        IReadOnlyList<Task<List<ExportTarget>>> tasks,
        IReadOnlyList<string> labels,
        bool expectsFiles = true
    )
    {
        List<string> failed = new();

        for (int i = 0; i < tasks.Count; i++)
        {
            // Labels may be shorter than tasks; missing entries become empty strings so the index
            // never goes out of range.
            string label = i < labels.Count ? labels[i] : string.Empty;

            switch (tasks[i].Status)
            {
                // Only a completed task's Result is read, and an empty list counts as a failure
                // only when files are expected. Cancelled tasks fall to default and are not
                // listed.
                case TaskStatus.RanToCompletion when expectsFiles && tasks[i].Result.Count == 0:
                    failed.Add(label);
                    _logger.Warn($"Export produced no files for {label}.");
                    break;
                case TaskStatus.Faulted:
                    failed.Add(label);
                    _logger.Error($"Export failed for {label}.", tasks[i].Exception);
                    break;
                default:
                    break;
            }
        }

        return failed;
    }

    /// <summary>
    /// Adds a progress group for the supplied steps, shows the cancellable progress window and waits
    /// for <paramref name="collate"/>, logging its failures.
    /// The window is closed and the steps are disposed once the collate task has finished.
    /// </summary>
    internal async Task ShowProgressAndCollateAsync(
        string label,
        TaskStepBuilder steps,
        TaskProgressService progressSource,
        Task<List<ExportTarget>> collate
    )
    {
        TaskProgressGroup bulkGroup = progressSource.AddStepsGroup(steps.Steps);
        BulkSaveProgressViewModel viewModel = new(windowConfigurationProvider, dispatcher, bulkGroup, steps.CancellationTokenSource);

        dispatcher.Run(() =>
        {
            BulkSaveProgressWindow progressDialog = new() { DataContext = viewModel };
            WindowDialogHelper.SetWindowStartupLocation(progressDialog, typeof(Lornetec.CompareTool.CompareSelector.CompareSelectorWindow));
            progressDialog.Show();
        });

        try
        {
            // Awaiting rethrows the task's exception; both catches swallow it so the window is
            // always closed and the steps disposed below.
            await collate.ConfigureAwait(false);
        }
        catch (OperationCanceledException) when (steps.CancellationTokenSource.IsCancellationRequested)
        {
            // Toast posted in FinalizeExport.
        }
        catch (Exception ex)
        {
            _logger.Error($"{label}: collate step failed.", ex);
        }

        // Closing goes through the view model, which sets the window's closing flag so the close
        // is not taken as a user cancel.
        viewModel.CloseWindow();
        steps.Dispose();
    }

    /// <summary>Balloon texts shown after a successful and after an unsuccessful export.</summary>
    internal sealed record OutcomeText(string Saved, string NotSaved);

    /// <remarks>
    /// Runs the final export, logs and toasts its outcome and, unless the run was cancelled,
    /// warns about any <paramref name="failedItems"/>.
    /// </remarks>
    internal void FinalizeExport(
        string label,
        OutcomeText outcomeText,
        Task<List<ExportTarget>> collate,
        ExporterId exporterId,
        CancellationToken userCancellation,
        IReadOnlyList<string>? failedItems = null
    )
    {
        // Throws if no registered exporter has this id.
        IOutputExporter exporter = exporters.First(e => e.Id == exporterId);
        ExporterOptions options = new(desktopSettingsProvider.ExportInitialDirectoryPolicy);

        BulkExportFinalizer.Outcome outcome = BulkExportFinalizer.RunFinalExport(collate, exporter, options, userCancellation);

        switch (outcome)
        {
            // Succeeded has no case, so a successful run is only toasted, not logged.
            case BulkExportFinalizer.Outcome.Cancelled:
                _logger.Info($"{label} cancelled by user.");
                break;
            case BulkExportFinalizer.Outcome.NoFiles:
                _logger.Warn($"{label} produced no files.");
                break;
            case BulkExportFinalizer.Outcome.Faulted:
                _logger.Error($"{label} collate step faulted.", collate.Exception);
                break;
            case BulkExportFinalizer.Outcome.ExporterFailed:
                _logger.Error($"{label} exporter reported failure.");
                break;
        }

        string toastMessage = outcome switch
        {
            BulkExportFinalizer.Outcome.Succeeded => outcomeText.Saved,
            BulkExportFinalizer.Outcome.Cancelled => Lornetec.Culture.ComparisonProgress.BulkSavedNotification_Cancelled,
            _ => outcomeText.NotSaved,
        };

        notificationManager.ShowBalloonMessage(toastMessage, Lornetec.Culture.Shared.Saved, NotificationType.Info);

        // After a cancel the failure list is skipped, since the toast already reports the cancel
        // and partial failures would mislead.
        if (failedItems is { Count: > 0 } && outcome != BulkExportFinalizer.Outcome.Cancelled)
        {
            string details = string.Join(Environment.NewLine, failedItems);
            string warningText = string.Format(
                System.Globalization.CultureInfo.CurrentCulture,
                Lornetec.Culture.Messages.Warning_SomeComparisonsNotExported_Format,
                details
            );

            // Marshalled through the dispatcher because this method may run off the UI thread
            // after the awaited collate.
            dispatcher.Run(() => dialogService.Warn(warningText, (System.Type?)null));
        }
    }

    /// <summary>
    /// Resolves the list of files to feed the exporter, optionally appending a zip archive written to a
    /// temporary file. If the zip step fails with <see cref="LornetecIoException"/>, the user is warned
    /// and the archive is left out.
    /// </summary>
    internal static List<ExportTarget> ApplyCompression(
        IReadOnlyList<ExportTarget> outputs,
        CompressionOptions compression,
        FileName archiveName,
        Lornetec.Utilities.NetStandard.Files.ITempFileFactory tempFileFactory,
        FilesZipper filesZipper,
        IDialogService dialogService
    )
    {
        List<ExportTarget> exportOutputs = [];

        // Files and Zip are independent flags: both set exports the loose files plus the archive;
        // neither yields an empty list.
        if (compression.HasFlag(CompressionOptions.Files))
        {
            exportOutputs.AddRange(outputs);
        }

        if (compression.HasFlag(CompressionOptions.Zip))
        {
            try
            {
                // The archive goes to a temp file but is exported under archiveName, so the user
                // sees that name, not the temp path.
                Lornetec.Utilities.NetStandard.Files.TempFile zipTempFile = tempFileFactory.FromFileName(archiveName);
                filesZipper.ZipFiles(outputs, zipTempFile.FilePath);
                exportOutputs.Add(new ExportTarget(zipTempFile.FilePath, archiveName));
            }
            catch (LornetecIoException ex)
            {
                dialogService.Warn(ex.Message);
            }
        }

        return exportOutputs;
    }
}
