/*
 * Connects the Sweeper shell to iManage in both directions: it downloads documents picked in
 * iManage and returns them as base64 embedded files tagged with library, document number and
 * version, and it uploads exported files back in three ways. Each export first runs Preflight,
 * resolves target names through DmsExportHelpers, records every file's outcome on its own
 * DmsExportItem, and returns a DmsExportSummary. The connect, file picker, folder picker and save
 * dialog calls are marshalled to the Avalonia UI thread with Dispatcher.UIThread.Invoke.
 * Downloads, silent uploads and container lookups run on the calling thread. The injected service
 * is the only state held between calls.
 */
using Avalonia.Threading;
using Lornetec.Dms.Imanage;
using Lornetec.Dms.Imanage.Adapters;
using Lornetec.Dms.Imanage.Models;
using Lornetec.Dms.InputFile;
using Lornetec.Metadata.WebHost;
using Lornetec.Sweeper.Types.Dms;
using Lornetec.Sweeper.Types.Transport;
using Lornetec.Sweeper.UI.Shell.Settings;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using System.Globalization;
using ImanageFailure = Lornetec.Dms.Imanage.ImanageFailure;

namespace Lornetec.Sweeper.UI.Shell.Dms;

/// <summary>
///     Picks files from iManage and saves exported files back to it, through the shared
///     <see cref="IImanageService" />. iManage's dialogs and connection are driven on the UI thread.
/// </summary>
internal sealed class ImanageDmsIntegration : IImanageDmsIntegration
{
    /// <summary>
    /// Connection state lives in this service and is read from it on each call, not tracked here.
    /// </summary>
    private readonly IImanageService _imanage;

    /// <summary>Wraps <see cref="IImanageService" />.</summary>
    public ImanageDmsIntegration(IImanageService imanage)
    {
        _imanage = imanage;
    }

    /// <summary>Opens iManage's native picker on the UI thread, then downloads what it picks and returns it as embedded files.</summary>
    public FileDataDto[] SelectFiles()
    {
        // The setting is read on every call, so turning it off takes effect without recreating
        // this object.
        if (!SweeperImanageSettings.Enabled.Value)
        {
            throw new InvalidOperationException("iManage integration is not enabled.");
        }

        // Not connected yet: connect on the UI thread.
        if (!_imanage.Connected && !Dispatcher.UIThread.Invoke(() => _imanage.Connect(null)).Succeeded)
        {
            // Unlike the export paths, which return a failure summary from Preflight, the import
            // path throws when it cannot connect.
            throw new InvalidOperationException();
        }

        var response = Dispatcher.UIThread.Invoke(() => _imanage.SelectFiles());
        // A failure becomes an InputFileException carrying iManage's message; any other response,
        // such as a cancel, yields no descriptors and therefore an empty array.
        IEnumerable<ImanageFileDescriptor> descriptors = response switch
        {
            ImanageFailure fail => throw new InputFileException(fail.ErrorMessage),
            ImanageSuccess<IEnumerable<ImanageFileDescriptor>> success => success.Result,
            _ => [],
        };

        // ToArray forces the lazy Select, so every download finishes before returning and each
        // temp file is released inside its own lambda. A download failure throws out of ToArray,
        // and files already fetched are discarded.
        return descriptors.Select(descriptor =>
        {
            // The display name only names the temp file and is capped at 255 characters; the
            // returned path is built from OriginalFileName instead.
            var name = descriptor.DisplayFileName.TrimToLength(255);
            // The stream opened below is declared later, so it is disposed first, closing the file
            // before the temp file is released.
            using var temp = TempFileFactory.Default.FromFileName(name).AsDisposable();
            var download = _imanage.DownloadFile(descriptor, (string)temp.FilePath);
            if (download is ImanageFailure downloadFailure)
            {
                throw new InputFileException(downloadFailure.ErrorMessage);
            }

            using var stream = File.OpenRead((string)temp.FilePath);
            // The whole file is read into memory and encoded, which grows it by about a third,
            // e.g. a 3 MB file becomes a 4 MB string.
            var content = Convert.ToBase64String(stream.ReadFully());
            return new FileDataDto
            {
                Path = DmsExportName.ToSafePath(descriptor.OriginalFileName),
                Content = content,
                Origin = new DmsFileOriginDto
                {
                    Dms = EFilesSource.Imanage,
                    Library = descriptor.Library,
                    DocumentNumber = descriptor.DocumentId,
                    VersionNumber = descriptor.Version,
                },
            };
        }).ToArray();
    }

    /// <summary>
    /// Saves as a brand-new version — no dialog; the destination is the original. A failed upload is recorded and the rest go on; a lost connection abandons the rest.
    /// </summary>
    public DmsExportSummary ExportAsNewVersions(IReadOnlyList<DmsExportItem> files)
    {
        // Null means enabled and connected; a non-null summary is returned as-is without any item
        // being reported.
        var preflight = Preflight();
        if (preflight is not null)
        {
            return preflight;
        }

        var allSucceeded = true;
        // Called without deduplicate: true, unlike the other two exports, since each file becomes
        // a version of its own source document.
        var items = DmsExportHelpers.ResolveNames(files);

        for (var i = 0; i < items.Count; i++)
        {
            var item = items[i];
            var name = item.Target.ExportName.ToString();
            // A null descriptor means the origin does not describe an iManage document, so there
            // is no document to add a version to.
            var descriptor = DmsOriginParser.TryGetImanageOrigin(item.Origin, name);
            if (descriptor is null)
            {
                item.ReportSkipped("File did not come from iManage, so it cannot be saved as a new version.");
                continue;
            }

            if (descriptor.Version is null)
            {
                item.ReportSkipped("File came from iManage without a version number, so it cannot be saved as a new version.");
                continue;
            }

            item.ReportSubmitted();
            // Silent upload on the calling thread to the source document's ResourcePath; no dialog
            // is shown.
            var response = _imanage.UploadFileVersionSilent(
                descriptor.ResourcePath, item.Target.Source, item.Target.ExportName);
            if (response is ImanageSuccess<ImanageSimplifiedDocument> success)
            {
                item.ReportSaved(
                    name, success.Result.Id, DmsOriginParser.TryGetImanageVersion(success.Result.Id));
                continue;
            }

            if (response is ImanageFailure<ImanageSimplifiedDocument> failure)
            {
                item.ReportFailed(failure.ErrorMessage);
                allSucceeded = false;
                // Only a connection failure ends the run; e.g. with five items and a failure at i
                // = 1, items 2 to 4 are marked not attempted and the summary is false.
                if (failure.IsConnectionFailure)
                {
                    DmsExportHelpers.MarkRemainingNotAttempted(items, i + 1, "Not attempted — iManage connection failed.");
                    return new DmsExportSummary(false);
                }

                continue;
            }

            // Reached for any response that is neither the typed success nor the typed failure,
            // such as a cancel or an untyped failure.
            item.ReportUnknown("Upload did not complete.");
            allSucceeded = false;
        }

        return new DmsExportSummary(allSucceeded);
    }

    /// <summary>
    /// Saves each file through iManage's own save dialog, opened at the folder the file came from. A cancel stops the rest; a lost connection abandons the rest.
    /// </summary>
    public DmsExportSummary ExportDifferentFolders(IReadOnlyList<DmsExportItem> files)
    {
        var preflight = Preflight();
        if (preflight is not null)
        {
            return preflight;
        }

        var allSucceeded = true;
        var cancelled = false;
        // Caches the container lookup per library and document, including null results, so a
        // failed lookup is not repeated for later rows of the same document.
        var containerIds = new Dictionary<(string Library, string DocumentNumber), string?>();
        var items = DmsExportHelpers.ResolveNames(files, deduplicate: true);
        for (var i = 0; i < items.Count; i++)
        {
            var item = items[i];
            var containerId = ContainerIdFor(item);
            item.ReportSubmitted();
            // The save dialog opens on the UI thread with the cached container, or with null when
            // none was found.
            var response = Dispatcher.UIThread.Invoke(() => _imanage.UploadFile(item.Target.Source, item.Target.ExportName, containerId));
            // The summary keeps Success equal to allSucceeded, so a cancel after only successes
            // still reports success, with Cancelled set.
            if (response is ImanageCancel)
            {
                // Dialog gone, connection alive — stop, don't ask again.
                item.ReportCancelled();
                DmsExportHelpers.MarkRemainingNotAttempted(items, i + 1, "Not attempted — save stopped.");
                cancelled = true;
                break;
            }

            if (response is ImanageFailure failure)
            {
                item.ReportFailed(failure.ErrorMessage);
                allSucceeded = false;

                // Dialog gone, connection GONE — going on is pointless.
                if (failure.IsConnectionFailure)
                {
                    DmsExportHelpers.MarkRemainingNotAttempted(items, i + 1, "Not attempted — iManage connection failed.");
                    // Breaks rather than returns, so the summary still carries allSucceeded
                    // (already false) and Cancelled stays false.
                    break;
                }

                continue;
            }

            if (response is ImanageSuccess<ImanageSimplifiedDocument> success)
            {
                item.ReportSaved(null, success.Result.Id, DmsOriginParser.TryGetImanageVersion(success.Result.Id));
            }
            else
            {
                // Any other non-cancel, non-failure response is counted as saved without a
                // document Id.
                item.ReportSaved(null);
            }
        }

        return new DmsExportSummary(allSucceeded, Cancelled: cancelled);

        string? ContainerIdFor(DmsExportItem item)
        {
            var descriptor = DmsOriginParser.TryGetImanageOrigin(item.Origin, item.Target.ExportName.ToString());
            // NumberStyles.None accepts digits only: "00123" passes, while "-5", " 12" or "1,000"
            // give null, as does a non-iManage origin.
            if (descriptor is null || !long.TryParse(descriptor.DocumentId, NumberStyles.None, CultureInfo.InvariantCulture, out _))
            {
                return null;
            }

            // One lookup per distinct library+document, not per row.
            var key = (descriptor.Library, descriptor.DocumentId);
            if (!containerIds.TryGetValue(key, out var containerId))
            {
                var result = _imanage.GetContainerId(descriptor.Library, long.Parse(descriptor.DocumentId));
                // The container id joins library and found number with "!", e.g. library LIB and
                // result 42 give "LIB!42"; a failed lookup caches null.
                containerId = result is ImanageSuccess<int> found ? $"{descriptor.Library}!{found.Result}" : null;
                containerIds[key] = containerId;
            }

            return containerId;
        }
    }

    /// <summary>
    /// One native folder pick, then every file is saved silently into that one folder. A file the silent save
    /// refuses is offered iManage's save dialog; three connection failures in a row abandon the rest.
    /// </summary>
    public DmsExportSummary ExportBulk(IReadOnlyList<DmsExportItem> files, Action<int, int>? onProgress)
    {
        var preflight = Preflight();
        if (preflight is not null)
        {
            return preflight;
        }

        var items = DmsExportHelpers.ResolveNames(files, deduplicate: true);

        // Once per selection — every file lands in this one folder.
        var folder = Dispatcher.UIThread.Invoke(() => _imanage.PickFolder());
        // Cancelling the folder picker marks every item cancelled and counts as success, with
        // nothing uploaded.
        if (folder is ImanageCancel)
        {
            DmsExportHelpers.MarkAllCancelled(items);
            return new DmsExportSummary(Success: true, Cancelled: true);
        }

        // Any response other than success or cancel returns a failure summary without reporting on
        // individual items.
        if (folder is not ImanageSuccess<(string Library, string ContainerId)> chosen)
        {
            return DmsExportSummary.Failure(folder is ImanageFailure failure
                ? failure.ErrorMessage
                : "Could not select an iManage folder.");
        }

        var (library, containerId) = chosen.Result;
        const int maxConnectionFailures = 3;
        var allSucceeded = true;
        var total = items.Count;
        // Progress starts at 0 of total and rises by one after each item; the early returns below
        // stop reporting without a final call.
        onProgress?.Invoke(0, total);

        // Connection failures in a row; any other outcome resets the count.
        var connectionFailures = 0;
        for (var i = 0; i < items.Count; i++)
        {
            var item = items[i];
            var name = item.Target.ExportName.ToString();
            item.ReportSubmitted();

            // Silent save — never raises iManage's native save dialog.
            var response = _imanage.UploadFileToFolderSilent(library, containerId, item.Target.Source, item.Target.ExportName);
            switch (response)
            {
                case ImanageSuccess<ImanageSimplifiedDocument> success:
                    item.ReportSaved(name, success.Result.Id, DmsOriginParser.TryGetImanageVersion(success.Result.Id));
                    connectionFailures = 0;
                    break;
                // Only connection failures in a row count; e.g. failures on items 4, 5 and 6 with
                // no other outcome between them mark items from 7 on as not attempted.
                case ImanageFailure<ImanageSimplifiedDocument> { IsConnectionFailure: true } transient:
                    item.ReportFailed(transient.ErrorMessage);
                    allSucceeded = false;
                    if (++connectionFailures >= maxConnectionFailures)
                    {
                        DmsExportHelpers.MarkRemainingNotAttempted(items, i + 1, "Not attempted — iManage connection failed.");
                        return new DmsExportSummary(Success: false);
                    }

                    break;
                case ImanageFailure<ImanageSimplifiedDocument>:
                    // The silent save was refused — offer iManage's save dialog for this file instead.
                    connectionFailures = 0;
                    // Reported as submitted a second time for the dialog attempt on the same item.
                    item.ReportSubmitted();
                    // The dialog fallback receives only the container id, not the library passed
                    // to the silent save.
                    var dialogResponse = Dispatcher.UIThread.Invoke(() => _imanage.UploadFile(item.Target.Source, item.Target.ExportName, containerId));
                    if (dialogResponse is ImanageCancel)
                    {
                        item.ReportCancelled("Skipped — not saved in the iManage dialog.");
                        connectionFailures = 0;
                    }
                    else if (dialogResponse is ImanageFailure { IsConnectionFailure: true } dialogTransient)
                    {
                        item.ReportFailed(dialogTransient.ErrorMessage);
                        allSucceeded = false;
                        if (++connectionFailures >= maxConnectionFailures)
                        {
                            DmsExportHelpers.MarkRemainingNotAttempted(items, i + 1, "Not attempted — iManage connection failed.");
                            return new DmsExportSummary(Success: false);
                        }
                    }
                    else if (dialogResponse is ImanageFailure dialogFailure)
                    {
                        // A non-connection dialog failure is recorded and resets the counter, so
                        // the run goes on.
                        item.ReportFailed(dialogFailure.ErrorMessage);
                        allSucceeded = false;
                        connectionFailures = 0;
                    }
                    else
                    {
                        if (dialogResponse is ImanageSuccess<ImanageSimplifiedDocument> dialogSuccess)
                        {
                            item.ReportSaved(null, dialogSuccess.Result.Id, DmsOriginParser.TryGetImanageVersion(dialogSuccess.Result.Id));
                        }
                        else
                        {
                            item.ReportSaved(null);
                        }

                        connectionFailures = 0;
                    }

                    break;
                default:
                    // Neither success nor failure: recorded as unknown, and the connection-failure
                    // count is left unchanged.
                    item.ReportUnknown("Upload did not complete.");
                    allSucceeded = false;
                    break;
            }

            // Called after every item, whatever its outcome, including refusals handled through
            // the dialog.
            onProgress?.Invoke(i + 1, total);
        }

        return new DmsExportSummary(allSucceeded);
    }

    /// <summary>
    /// Returns null when the integration is enabled and connected; connecting is attempted at most
    /// once per call, with a null argument, on the UI thread.
    /// </summary>
    private DmsExportSummary? Preflight()
    {
        if (!SweeperImanageSettings.Enabled.Value)
        {
            return DmsExportSummary.Failure("iManage integration is not enabled.");
        }

        // Not connected: try once, on the UI thread.
        if (!_imanage.Connected && !Dispatcher.UIThread.Invoke(() => _imanage.Connect(null)).Succeeded)
        {
            return DmsExportSummary.Failure("Unable to connect to iManage.");
        }

        return null;
    }
}
