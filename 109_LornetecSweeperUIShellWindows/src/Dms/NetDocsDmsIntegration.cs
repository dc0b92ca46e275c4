/*
 * Connects the browser markup flow to a NetDocuments desktop service in three ways: it picks
 * documents and returns them as base64 file data, it saves export items one at a time through a
 * Save-As dialog, and it bulk-saves into one chosen container with a silent import that falls back
 * to the dialog for each file. Calls into the service that show UI run on the Avalonia UI thread
 * through Dispatcher.UIThread.Invoke, while the calling thread blocks on the loader and resolver
 * tasks. SelectFiles, Export and ExportBulk each check enablement and initialise the session
 * first. A save whose outcome is unknown is never retried, because the document may already exist.
 */
using Avalonia.Threading;
using Lornetec.Dms.NetDocuments;
using Lornetec.Dms.NetDocuments.Adapters;
using Lornetec.Dms.NetDocuments.NdItems;
using Lornetec.Sweeper.Types.Dms;
using Lornetec.Sweeper.Types.Transport;
using Lornetec.Sweeper.UI.Shell.Dms;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using log4net;
using NetDocuments.Client.COM.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace Lornetec.Sweeper.UI.Shell.Windows.Dms
{
    /// <summary>
    /// Integrates Sweeper's browser markup flow with the NetDocuments desktop driver.
    /// </summary>
    internal sealed class NetDocsDmsIntegration : INetDocsDmsIntegration
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(NetDocsDmsIntegration));

        /// <summary>Resolves a document's NetDocuments location, used to seed the save dialog.</summary>
        private string? ResolveFileLocation(string documentId)
        {
            try
            {
                // Blocks on the async lookup. ConfigureAwait(false) keeps the continuation off any
                // captured synchronization context while this thread waits on it.
                return _pathResolver.GetFileLocationAsync(documentId).ConfigureAwait(false).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                // Every lookup failure is swallowed. A null result only means the Save-As dialog
                // opens without a starting folder; the export goes on.
                logger.Warn($"Could not resolve NetDocuments location for document '{documentId}'; save dialog will open unseeded.", ex);
                return null;
            }
        }
        private readonly INetDocsSession _session;
        private readonly NetDocsService _service;
        private readonly NetDocsInputFileLoader _loader;
        private readonly NetDocsPathResolver _pathResolver;
        private readonly INetDocsBulkContinuePrompter _bulkContinuePrompter;

        public NetDocsDmsIntegration(
            INetDocsSession session,
            NetDocsService service,
            NetDocsInputFileLoader loader,
            NetDocsPathResolver pathResolver,
            INetDocsBulkContinuePrompter bulkContinuePrompter)
        {
            _session = session;
            _service = service;
            _loader = loader;
            _pathResolver = pathResolver;
            _bulkContinuePrompter = bulkContinuePrompter;
        }

        /// <summary>
        /// Whether the NetDocuments integration is effectively enabled.
        /// </summary>
        public bool IsEnabled => SweeperNetDocsEnablement.IsEffectivelyEnabled;

        /// <summary>
        /// Unlike Export and ExportBulk, which return a failure summary, this throws when the
        /// integration is disabled.
        /// </summary>
        public FileDataDto[] SelectFiles()
        {
            if (!IsEnabled)
            {
                throw new InvalidOperationException("NetDocuments integration is not enabled.");
            }

            _session.Initialize();

            // ToArray runs inside the UI-thread invocation, so the picker's result is fully
            // enumerated on the UI thread before the loading below starts.
            var descriptors = Dispatcher.UIThread.Invoke(() =>
                _service.OpenDocument(null).ToArray());

            return descriptors
                .Select(descriptor =>
                {
                    // Descriptors are loaded one after another. Each load blocks the caller and
                    // cannot be cancelled.
                    var converted = _loader.LoadAsync(descriptor, CancellationToken.None).GetAwaiter().GetResult();

                    // The converted file is read whole into memory and then base64-encoded, which
                    // grows it by about a third: a 3 MB file becomes a string of about 4 MB.
                    using var stream = File.OpenRead((string)converted.FilePath);
                    var bytes = stream.ReadFully();

                    // The origin carries the document id, and Export reads a NetDocuments document
                    // id back from an item's Origin to seed its save folder.
                    return new FileDataDto
                    {
                        Path = DmsExportName.ToSafePath(descriptor.OriginalFileName),
                        Content = Convert.ToBase64String(bytes),
                        Origin = DmsFileOriginDto.ForNetDocuments(descriptor.DocumentId, descriptor.DisplayVersion),
                    };
                })
                .ToArray();
        }

        public DmsExportSummary Export(IReadOnlyList<DmsExportItem> files)
        {
            var setupFailure = TrySetup();
            if (setupFailure is not null)
            {
                return setupFailure;
            }

            var allSaved = true;
            var cancelled = false;
            // Names are deduplicated before saving, so two items with the same export name do not
            // target the same name.
            var named = DmsExportHelpers.ResolveNames(files, deduplicate: true);
            for (var i = 0; i < named.Count; i++)
            {
                var item = named[i];
                // Only items whose origin yields a NetDocuments document id get a starting folder.
                // For the rest, the dialog opens without one.
                var vendorFolder = DmsOriginParser.TryGetNetDocsDocumentId(item.Origin) is { } documentId
                    ? ResolveFileLocation(documentId)
                    : null;

                var outcome = SaveOne(item, vendorFolder);
                if (outcome == SaveOutcome.Cancelled)
                {
                    // Everything after the cancelled item is marked as skipped. For example, with
                    // 5 items and a cancel at i = 1, items 2, 3 and 4 are marked not attempted.
                    DmsExportHelpers.MarkRemainingNotAttempted(named, i + 1, "Not attempted — save stopped.");
                    cancelled = true;
                    break;
                }

                // SaveOne also returns Unknown for a failed save, so this one check clears
                // allSaved for both cases. A run stopped only by a cancel still reports allSaved =
                // true.
                if (outcome == SaveOutcome.Unknown)
                {
                    allSaved = false;
                }
            }

            return new DmsExportSummary(allSaved, cancelled);
        }

        /// <summary>Performs the shared gate and initialise preamble.</summary>
        /// <returns>A failure summary when the integration is not enabled; otherwise <see langword="null"/>.</returns>
        private DmsExportSummary? TrySetup()
        {
            // Shared by Export and ExportBulk. The session is initialised again on every call, not
            // once per instance.
            if (!IsEnabled)
            {
                return DmsExportSummary.Failure("NetDocuments integration is not enabled.");
            }

            _session.Initialize();
            return null;
        }

        /// <summary>Saves a single resolved item via the Save-As dialog, reporting progress and handling unknown, failure and cancellation.</summary>
        /// <returns>The single-item save outcome.</returns>
        private SaveOutcome SaveOne(DmsExportItem item, string? vendorFolder, string? cabinetId = null, NetDocuments.Client.COM.Interfaces.IProfileAttributesCollection? profileAttributes = null)
        {
            var exportName = item.Target.ExportName;

            // The save delegate receives the callback that InvokeNetDocsSave builds. The service
            // calls it once the user confirms the dialog, which marks the item as submitted and
            // turns later exceptions into Unknown rather than Cancelled.
            NetDocsSaveCallResult call = InvokeNetDocsSave(
                onSubmitted => Dispatcher.UIThread.Invoke(() =>
                    _service.SaveAs((string)item.Target.Source, exportName.WithoutExt, vendorFolder, cabinetId, profileAttributes, onSubmitted)),
                () => item.ReportSubmitted());

            if (call.Outcome == NetDocsSaveCallOutcome.Unknown)
            {
                logger.Error($"NetDocuments Save-As did not confirm completion for '{exportName}'.", call.Error);
                item.ReportUnknown("NetDocuments did not confirm the save in time; not retried to avoid a possible duplicate — please verify in NetDocuments.");
                return SaveOutcome.Unknown;
            }

            // A rejected save is reported on the item as failed, but it is returned as Unknown so
            // that callers count it as not saved and move on without retrying.
            if (call.Outcome == NetDocsSaveCallOutcome.Failed)
            {
                var message = call.Error?.Message ?? "NetDocuments Save-As failed.";
                logger.Error($"NetDocuments Save-As failed for '{exportName}'.", call.Error);
                item.ReportFailed(message);
                return SaveOutcome.Unknown;
            }

            if (call.Outcome == NetDocsSaveCallOutcome.Cancelled)
            {
                item.ReportCancelled("Skipped — not saved in the NetDocuments dialog.");
                return SaveOutcome.Cancelled;
            }

            // The null-forgiving operator is sound here: InvokeNetDocsSave builds a Saved result
            // only from a non-empty echo path.
            var echoPath = new FilePath(call.EchoPath!);
            // The identity lookup runs on the UI thread. If it throws, ResolveSavedIdentity falls
            // back to a description built from the echo path without a version.
            var saved = ResolveSavedIdentity(
                () => Dispatcher.UIThread.Invoke(() => _service.GetDocumentFromLocalPath(echoPath)),
                echoPath,
                _service);

            ReportNetDocsSaved(item, saved, _service);
            return SaveOutcome.Saved;
        }

        public DmsExportSummary ExportBulk(IReadOnlyList<DmsExportItem> files, Action<int, int>? onProgress)
        {
            var setupFailure = TrySetup();
            if (setupFailure is not null)
            {
                return setupFailure;
            }

            var named = DmsExportHelpers.ResolveNames(files, deduplicate: true);

            // The container is picked once for the whole batch. Cancelling the picker marks every
            // item cancelled and returns Success = true with Cancelled = true.
            var target = Dispatcher.UIThread.Invoke(() => _service.PickBulkContainer());
            if (target.Cancelled)
            {
                DmsExportHelpers.MarkAllCancelled(named);
                return new DmsExportSummary(Success: true, Cancelled: true);
            }

            logger.Info($"NetDocuments bulk target: path '{target.ContainerPath}', cabinet '{target.CabinetId}', container '{target.ContainerId}'.");

            // An empty container path becomes null, so a fallback dialog opens without a starting
            // folder.
            var containerDisplayPath = target.ContainerPath.NullIfEmpty();

            var allSaved = true;
            var savedCount = 0;
            var cancelled = false;
            // Becomes true once the user asks for their choice to apply to the rest. After that,
            // later cancelled dialogs skip the file without asking.
            var autoSkipCancelled = false;

            int total = named.Count;
            if (onProgress is not null)
            {
                // Reports 0 of total before any work, so the host can show the batch size at once.
                onProgress(0, total);
            }

            for (var i = 0; i < named.Count; i++)
            {
                var item = named[i];
                string targetDisplay = item.Target.ExportName.ToString();

                // The silent import comes first. The Save-As dialog is used only when this returns
                // Failed.
                var attempt = TryImportToContainer(item, target.CabinetId, target.ContainerId, target.ProfileAttributes);
                if (attempt.outcome == SilentImportOutcome.Saved)
                {
                    // A silent import gives back no document id or display version, so only the
                    // export name is recorded.
                    item.ReportSaved(targetDisplay, null, null);
                    savedCount++;
                    if (onProgress is not null)
                    {
                        onProgress(i + 1, total);
                    }
                    continue;
                }

                if (attempt.outcome == SilentImportOutcome.Indeterminate)
                {
                    // The import reached NetDocuments but no result has arrived yet. Retrying could
                    // create a duplicate document, so report it for verification instead.
                    logger.Warn($"NetDocuments silent import for '{targetDisplay}' did not confirm in time ({attempt.reason}); not retried to avoid a possible duplicate.");
                    item.ReportUnknown("NetDocuments did not confirm this file in time; not retried to avoid a possible duplicate — please verify in NetDocuments.");
                    allSaved = false;
                    if (onProgress is not null)
                    {
                        onProgress(i + 1, total);
                    }
                    continue;
                }

                // Failed covers both an exception raised before submission and an import the
                // service rejected. In either case no document was created, so the dialog fallback
                // is safe.
                logger.Info($"NetDocuments silent import failed for '{targetDisplay}' ({attempt.reason}); falling back to Save-As dialog.");

                // The fallback passes the picked cabinet and profile attributes, and the container
                // path as the starting folder.
                SaveOutcome outcome = SaveOne(item, containerDisplayPath, target.CabinetId, target.ProfileAttributes);
                if (outcome == SaveOutcome.Saved)
                {
                    savedCount++;
                }
                else if (outcome == SaveOutcome.Cancelled)
                {
                    // Counts the items after this one. For example, with 4 items and a cancel at i
                    // = 1, 2 items remain; if none remain, no prompt is shown.
                    var remaining = named.Count - i - 1;
                    if (ShouldPromptToContinue(autoSkipCancelled, remaining))
                    {
                        var decision = _bulkContinuePrompter.Prompt(targetDisplay, savedCount, remaining);
                        if (!decision.ContinueWithRemaining)
                        {
                            cancelled = true;
                            DmsExportHelpers.MarkRemainingNotAttempted(named, i + 1, "Not attempted — save stopped.");
                            if (onProgress is not null)
                            {
                                // Report completion so the host reaches the finish state.
                                onProgress(total, total);
                            }
                            break;
                        }

                        // If the user continues, this also records whether the answer covers every
                        // later cancel.
                        autoSkipCancelled = decision.ApplyToRemaining;
                    }
                }
                else
                {
                    // Unknown or failed (already reported): do not retry.
                    allSaved = false;
                }

                if (onProgress is not null)
                {
                    onProgress(i + 1, total);
                }
            }

            logger.Info($"NetDocuments bulk save: requested {total}, saved {savedCount}, cancelled={cancelled}.");

            return new DmsExportSummary(allSaved, cancelled);
        }

        internal enum SilentImportOutcome
        {
            Saved,
            Failed,
            Indeterminate,
        }

        /// <summary>
        /// Runs the silent container import. Once the submit call has reached NetDocuments,
        /// a failure leaves the outcome unknown, and the caller must not treat that as a
        /// retry-safe failure.
        /// </summary>
        private (SilentImportOutcome outcome, string? reason) TryImportToContainer(DmsExportItem item, string? cabinetId, string containerId, IProfileAttributesCollection? profileAttributes)
        {
            // Set by the submission callback. From then on, an exception can no longer prove that
            // no document was created.
            var submitted = false;
            try
            {
                var items = new[]
                {
                    new NetDocsImportItem(item.Target.Source.ToString()!, item.Target.ExportName.WithoutExt),
                };

                // Only one item is passed, so the result list is expected to hold at most one
                // outcome, and only the first is read.
                var outcomes = _service.ImportToContainer(items, cabinetId, containerId, profileAttributes, () =>
                {
                    submitted = true;
                    item.ReportSubmitted();
                });
                return ClassifySilentImport(outcomes);
            }
            catch (Exception error)
            {
                return ClassifySilentImportException(submitted, error);
            }
        }

        /// <summary>
        /// For example, a timeout after submission gives Indeterminate, while the same timeout
        /// before submission gives Failed and leads to the dialog fallback.
        /// </summary>
        internal static (SilentImportOutcome outcome, string? reason) ClassifySilentImportException(bool submitted, Exception error)
        {
            return submitted
                ? (SilentImportOutcome.Indeterminate, error.Message)
                : (SilentImportOutcome.Failed, error.Message);
        }

        internal static (SilentImportOutcome outcome, string? reason) ClassifySilentImport(IReadOnlyList<NetDocsImportOutcome> outcomes)
        {
            // An empty result list is treated like a missing result: the import may have gone
            // through, so it is not safe to retry.
            if (outcomes.Count == 0)
            {
                return (SilentImportOutcome.Indeterminate, "NetDocuments did not report a result for this file.");
            }

            var outcome = outcomes[0];
            if (outcome.Success)
            {
                return (SilentImportOutcome.Saved, null);
            }

            // An ordinal match on the exact "no result" message marks the outcome as
            // Indeterminate. Any other error is Failed, and a null error gets the default
            // rejection text.
            return string.Equals(outcome.Error, "NetDocuments did not report a result for this file.", StringComparison.Ordinal)
                ? (SilentImportOutcome.Indeterminate, outcome.Error)
                : (SilentImportOutcome.Failed, outcome.Error ?? "NetDocuments rejected the import.");
        }

        /// <summary>The single-item save outcome.</summary>
        private enum SaveOutcome
        {
            Saved,
            Cancelled,
            Unknown,
        }

        /// <summary>
        /// Runs the blocking NetDocuments Save-As. A null/empty result means the user cancelled.
        /// A rejected save is a failure; any other exception after the dialog was confirmed
        /// is an unknown outcome, since the document may already have been saved.
        /// </summary>
        internal static NetDocsSaveCallResult InvokeNetDocsSave(Func<Action, string?> save, Action onSubmitted)
        {
            // Only the confirmation callback sets this flag. It is what separates a cancelled
            // dialog from an exception thrown after the user confirmed.
            bool dialogWasConfirmed = false;
            try
            {
                var echoPath = save(() =>
                {
                    dialogWasConfirmed = true;
                    onSubmitted();
                });
                // A null or empty echo path is how the service signals that the user dismissed the
                // dialog.
                return string.IsNullOrEmpty(echoPath)
                    ? new NetDocsSaveCallResult(NetDocsSaveCallOutcome.Cancelled, null, null)
                    : new NetDocsSaveCallResult(NetDocsSaveCallOutcome.Saved, echoPath, null);
            }
            catch (Exception error)
            {
                if (error is NetDocsSaveRejectedException)
                {
                    // The inner exception is passed on when present, so its message becomes the
                    // text SaveOne reports on the item.
                    return new NetDocsSaveCallResult(NetDocsSaveCallOutcome.Failed, null, error.InnerException ?? error);
                }

                // An exception before confirmation counts as a cancel, because nothing was
                // submitted. After confirmation it counts as Unknown, because the document may
                // already exist.
                return new NetDocsSaveCallResult(dialogWasConfirmed ? NetDocsSaveCallOutcome.Unknown : NetDocsSaveCallOutcome.Cancelled, null, error);
            }
        }

        /// <summary>
        /// Records the just-saved document's name, id and display version on an export item.
        /// </summary>
        internal static void ReportNetDocsSaved(DmsExportItem item, NetDocsFileDescriptor? saved, NetDocsService netDocsService)
        {
            // If no identity could be resolved, the item is reported as saved with a null name, id
            // and version, and no version lookup is made.
            item.ReportSaved(
                saved?.OriginalFileName.ToString(),
                saved?.DocumentId,
                saved is null ? null : netDocsService.GetDisplayVersion(saved));
        }

        /// <summary>The saved document's identity; if the lookup fails, the echo path is described without a version.</summary>
        internal static NetDocsFileDescriptor? ResolveSavedIdentity(Func<NetDocsFileDescriptor?> lookup, FilePath echoPath, NetDocsService service)
        {
            try
            {
                return lookup();
            }
            catch (Exception error)
            {
                // The file is known to be saved at this point. The fallback only weakens what is
                // reported; it does not turn the save into a failure.
                logger.Warn("NetDocuments saved the file but did not return its identity.", error);
                return service.DescribeEchoPathWithoutVersion(echoPath);
            }
        }

        /// <summary>
        /// Whether to ask the user about continuing after a cancelled save.
        /// </summary>
        internal static bool ShouldPromptToContinue(bool autoSkipCancelled, int remaining)
        => !autoSkipCancelled && remaining > 0;
    }
}
