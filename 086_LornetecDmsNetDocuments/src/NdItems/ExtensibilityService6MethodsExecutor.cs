/*
 * Turns a COM extensibility service's event callbacks into blocking calls for downloading,
 * importing and checking in documents. Each download event is pushed into an Rx subject, and
 * DownloadDocument waits there for the first event whose file path lies under the requested
 * folder. Import holds a lock while it publishes a completion signal, a result dictionary and a
 * key set to fields that the import event handlers read. It then submits the batch, waits up to an
 * hour for the finished event, allows a short grace period for per-item results and reconciles
 * them. Those fields are cleared afterwards, so callbacks that arrive outside an import are
 * dropped.
 */
using NetDocuments.Client.COM;
using NetDocuments.Client.COM.Models;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;

namespace Lornetec.Dms.NetDocuments.NdItems
{
    public class ExtensibilityService6MethodsExecutor : ExtensibilityExecutorBase
    {
        static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(ExtensibilityService6MethodsExecutor));

        global::NetDocuments.Client.COM.Interfaces.IExtensibilityService6 comService6Object;

        /// <summary>
        /// Rebroadcasts every download event; the subject keeps no history, so an observer sees
        /// only events raised while it is subscribed.
        /// </summary>
        readonly ISubject<global::NetDocuments.Client.COM.Interfaces.IDownloadEventArg> downloadResultEventSubject;

        // Serializes import operations so the shared import-wait state below is never
        // used by two imports at once.
        readonly object importLock = new object();

        /// <summary>
        /// These three fields are non-null only while Import runs; the event handlers treat null as
        /// "no import in progress" and ignore the event.
        /// </summary>
        ManualResetEventSlim importFinishedEvent;
        ConcurrentDictionary<string, global::NetDocuments.Client.COM.ExtensibilityResult> importResults;
        /// <summary>
        /// Holds both the full staged paths and their bare file names, compared case-insensitively.
        /// </summary>
        HashSet<string> importKeys;

        public ExtensibilityService6MethodsExecutor(dynamic comObject)
        {
            this.comService6Object = (global::NetDocuments.Client.COM.Interfaces.IExtensibilityService6)comObject;
            // The handlers are attached through the dynamic object, while method calls go through
            // the typed interface cast above.
            comObject.DownloadResultEvent += new Action<object, global::NetDocuments.Client.COM.Interfaces.IDownloadEventArg>(DownloadResultEvent);
            comObject.DocumentImportedEvent += new Action<object, global::NetDocuments.Client.COM.Interfaces.IDocumentImportedEventArg>(DocumentImportedEvent);
            comObject.DocumentsImportFinishedEvent += new Action<object, global::NetDocuments.Client.COM.Interfaces.IDocumentsImportFinishedEventArg>(DocumentsImportFinishedEvent);
            this.downloadResultEventSubject = new Subject<global::NetDocuments.Client.COM.Interfaces.IDownloadEventArg>();
        }

        void DownloadResultEvent(object sender, global::NetDocuments.Client.COM.Interfaces.IDownloadEventArg arg)
        {
            logger.Debug($"DownloadResultEvent: {arg}");
            this.downloadResultEventSubject.OnNext(arg);
        }

        void DocumentImportedEvent(object sender, global::NetDocuments.Client.COM.Interfaces.IDocumentImportedEventArg arg)
        {
            // Key the outcome by the path NetDocuments reports for this document, preferring the structured
            // ImportRequest detail over the legacy flat field.
            var key = arg.ImportRequest?.LocalDocumentPath ?? arg.LocalFileName;
            logger.Info($"DocumentImportedEvent: {(ExtensibilityResult)arg.Result} for key '{key}'");
            // A null key, or an event with no import running, is logged but not recorded.
            if (key == null || importKeys == null)
                return;

            // The reported path is not always the staged path byte-for-byte, so match either exactly or by file name.
            var matches = importKeys.Contains(key) || (GetFileName(key) is string fileName && importKeys.Contains(fileName));
            if (matches)
                importResults?.TryAdd(key, (ExtensibilityResult)arg.Result);
        }

        static string GetFileName(string path)
        {
            // Path.GetFileName can throw ArgumentException on malformed paths; null then means the
            // file-name match is skipped.
            try { return Path.GetFileName(path); }
            catch (ArgumentException) { return null; }
        }

        void DocumentsImportFinishedEvent(object sender, global::NetDocuments.Client.COM.Interfaces.IDocumentsImportFinishedEventArg arg)
        {
            logger.Info($"DocumentsImportFinishedEvent: {(ExtensibilityResult)arg.Result}");
            // The finished event only releases a waiting Import; with none running the signal
            // field is null and nothing happens.
            this.importFinishedEvent?.Set();
        }

        /// <summary>
        /// Blocks the caller until the whole batch finishes or an hour passes. Concurrent callers
        /// run one after another.
        /// </summary>
        public IReadOnlyList<NetDocsImportOutcome> Import(
            IReadOnlyList<NetDocsImportItem> items,
            string cabinetId,
            string containerId,
            bool makeOfficial = true,
            global::NetDocuments.Client.COM.Interfaces.IProfileAttributesCollection profileAttributes = null,
            Action onSubmitted = null)
        {
            lock (importLock)
            {
                // makeOfficial controls whether the imported documents are stored Official. profileAttributes stamps the
                // imported documents with profile attribute values; null imports without any attributes.
                // createNewVersion stays false: each output is a distinct file, never a new version of an existing document.

                using (var done = new ManualResetEventSlim(false))
                {
                    // Ordinal keys: each reported path string is kept exactly as NetDocuments sent
                    // it.
                    var outcomes = new ConcurrentDictionary<string, ExtensibilityResult>(StringComparer.Ordinal);

                    // Every path NetDocuments might report back under, in whatever form it chooses.
                    var keys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    foreach (var item in items)
                    {
                        keys.Add(item.LocalDocumentPath);
                        keys.Add(Path.GetFileName(item.LocalDocumentPath));
                    }

                    // Published before submission so that events raised during or right after the
                    // Import call are captured.
                    this.importFinishedEvent = done;
                    this.importResults = outcomes;
                    this.importKeys = keys;
                    try
                    {
                        var request = new ImportDocumentsRequestCollection();
                        foreach (var item in items)
                        {
                            var impRequest = new ImportDocumentRequest
                            {
                                LocalDocumentPath = item.LocalDocumentPath,
                                DocumentName = item.DocumentName,
                                CabinetId = cabinetId,
                                ContainerId = containerId,
                                MakeOfficial = makeOfficial,
                                CreateNewVersion = false,
                                ProfileAttributes = profileAttributes
                            };

                            request.Add(impRequest);
                        }

                        logger.Info("NetDocuments Import: sending " + request.Count + " request(s) to cabinet '" + cabinetId +
                                    "', container '" + containerId + "' (makeOfficial=" + makeOfficial +
                                    ", createNewVersion=false, profileAttributes=" + (profileAttributes == null ? 0 : profileAttributes.Count) + ").");

                        // Order is host hook first, then the COM Import call wrapped by
                        // ExecuteMethod.
                        ExecuteImportRequest(() => ExecuteMethod(() => this.comService6Object.Import(request)), onSubmitted);

                        // 3600000 ms is one hour; on timeout nothing is reconciled and the caller
                        // gets a TimeoutException.
                        if (!done.Wait(TimeSpan.FromMilliseconds(3600000)))
                            throw new TimeoutException("Timed out waiting for NetDocuments import to finish.");

                        // The completion event can outrace its own per-item callbacks; give them a moment to land.
                        NetDocsImportOutcomes.WaitForAllResults(outcomes, items.Count,
                            TimeSpan.FromMilliseconds(TimeConstants.IMPORT_RESULTS_GRACE_TIME));

                        return NetDocsImportOutcomes.Reconcile(items, outcomes);
                    }
                    finally
                    {
                        // Cleared on success, timeout or exception alike, so late per-item or
                        // finished events from this batch are ignored.
                        this.importFinishedEvent = null;
                        this.importResults = null;
                        this.importKeys = null;
                    }
                }
            }
        }

        // The host hook runs before the import is submitted.
        internal static void ExecuteImportRequest(Action import, Action onSubmitted = null)
        {
            // A null hook is skipped and the import still runs.
            onSubmitted?.Invoke();
            import();
        }

        public void SendSetAuthorizationContext(global::NetDocuments.Client.COM.Interfaces.IAuthorizationContext context)
        {
            ExecuteMethod(() => this.comService6Object.SetAuthorizationContext(context));
        }

        public global::NetDocuments.Client.COM.Interfaces.IDownloadEventArg DownloadDocument(string localFolderPath, string docId, int? version = null)
        {
            // Do runs before Where, so the status check applies to every download event received,
            // including ones for other folders. Only an event whose FilePath starts with
            // localFolderPath (ordinal, case-sensitive) completes the wait. A null FilePath never
            // matches.
            var result =
                this.downloadResultEventSubject
                    .Do(r => CheckDownloadEventArgs(r, localFolderPath, docId, version))
                    .Where(r => r.FilePath?.StartsWith(localFolderPath, StringComparison.Ordinal) ?? false)
                    .FirstAsync();

            ExecuteMethod(() => comService6Object.Download(localFolderPath, docId, version, true));

            // Blocks with no timeout until a matching event arrives or the pipeline errors.
            return result.Wait();
        }

        public global::NetDocuments.Client.COM.Interfaces.ICheckInResult CheckCheckIn2Result()
        {
            return ExecuteExtensibilityMethod(() => this.comService6Object.CheckCheckIn2Result());
        }

        public void SendCheckIn(string fileName, bool uploadChanges = true, bool raiseEvent = true, bool addToRecent = true)
        {
            ExecuteMethod(() => this.comService6Object.Checkin2(fileName, uploadChanges, raiseEvent, addToRecent, true));
        }

        private static void CheckDownloadEventArgs(global::NetDocuments.Client.COM.Interfaces.IDownloadEventArg a, string folderPath, string docId, int? version)
        {
            // The raw COM result is converted so it can be compared with exOK and logged by name.
            var extRes = (ExtensibilityResult)a.Result;
            if (extRes != ExtensibilityResult.exOK)
            {
                logger.Error($"$Error downloading file: {docId}:{version} to {folderPath}, status {extRes}");
            }
            // A null version appears as 1 in the message.
            var msg = $"DocumentId: {docId}, Version: {version.GetValueOrDefault(1)}, TargetPath: {folderPath}";
            NetDocumentsHelper.EnsureSuccessStatusCode(extRes, msg);
        }
    }
}
