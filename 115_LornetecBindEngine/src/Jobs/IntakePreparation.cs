/*
 * Tracks and drives the preparation of matter documents for text generation. Fetch downloads
 * source files through IntakeReads into the artefact store and hands each downloaded version to
 * ReadAsync as a Pending. InUse, UnlockChanged, Queue and PrepareAsync also reach ReadAsync when
 * the artefact exists and the generate result lacks its content. Every state change goes through
 * Report, which publishes it and records it in engine.Prepared, where later calls check it.
 * Background jobs take a per-session cancellation token from Supporting, and Closed cancels it for
 * sessions that are no longer current.
 */
namespace Lornetec.Bind.Engine.Jobs;

using Lornetec.Bind.Engine;
using Lornetec.Bind.Engine.Matter;
using Lornetec.Bind.Engine.Operations;
using Lornetec.Bind.Engine.Redaction;
using Lornetec.Bind.Types;
using Lornetec.Bind.Worker.Contracts;
using log4net;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Text.Json.Nodes;

sealed partial class IntakePreparation : ITextPreparation
{
    static readonly ILog log = LogManager.GetLogger(typeof(IntakePreparation));
    /// <summary>
    /// Per-session cancellation sources linked to engine shutdown, guarded by lock(library).
    /// </summary>
    readonly Dictionary<IMatterSession, CancellationTokenSource> library = [];
    /// <summary>
    /// Sessions that Closed has cancelled, held weakly, so that Supporting hands them an
    /// already-cancelled token instead of a new source.
    /// </summary>
    readonly ConditionalWeakTable<IMatterSession, object> library_ = new();
    /// <summary>
    /// Waiters for documents that Fetch is downloading. Release completes each with the stored
    /// hash, or with null when the download failed or was cancelled.
    /// </summary>
    readonly ConcurrentDictionary<(IMatterSession session, string document), TaskCompletionSource<string?>> sought = new();
    /// <summary>
    /// In-flight preparation task per content hash; see ReadAsync.
    /// </summary>
    readonly ConcurrentDictionary<string, Task> downloading = new(StringComparer.Ordinal);

    public sealed record Pending(IMatterSession Session, string DocumentId, int SourceVersion, string Hash, string Format, int? Pages,
        bool Encrypted)
    {
        public string Content { get; init; } = Hash;

        /// <summary>
        /// When the content hash differs from sha256, the version counts as unlocked: its Content
        /// becomes that hash, its format becomes pdf and it is not treated as encrypted. Otherwise
        /// Content is the sha256 and Encrypted follows the version's flag.
        /// </summary>
        public static Pending Of(IMatterSession session, string documentId, JsonObject doc, JsonObject version)
        {
            string hash = MatterJson.Str(version, "sha256");
            int adoptedVersion = MatterJson.Int(version, "version") ?? 1;
            var contentHash = MatterJson.ContentHash(version);
            var unlocked = contentHash == hash ? null : contentHash;
            return new(session, documentId, adoptedVersion, hash,
                unlocked != null ? "pdf" : MatterJson.Str(version, "format") ?? "pdf",
                PagesOf(doc, version) is int pages && pages > 0 ? pages : null,
                MatterJson.Bool(version, "encrypted") && unlocked == null)
            { Content = unlocked ?? hash };
        }

        /// <summary>
        /// A version's own pageCount wins; the document's pageCount is used only when the document
        /// has a single version. Of keeps only positive counts, so 0 becomes null.
        /// </summary>
        static int? PagesOf(JsonObject doc, JsonObject version) =>
            MatterJson.Int(version, "pageCount")
                ?? (MatterJson.Objects(doc, "versions").Count() == 1 ? MatterJson.Int(doc, "pageCount") : null);
    }

    readonly BindEngine engine;
    readonly Func<IMatterSession, OperationEngine> ops;
    readonly IntakeReads reads;

    public IntakePreparation(BindEngine engine, Func<IMatterSession, OperationEngine> ops, IntakeReads reads)
        { this.engine = engine; this.ops = ops; this.reads = reads; }

    public void InUse(
        IMatterSession session,
        string documentId,
        int version,
        JsonObject doc
    ) {
        // A version is prepared only with a configured generate task, a valid hex sha256 and an
        // artefact file present in the store.
        if (engine.Options.Generate != null
            && MatterJson.Objects(doc, "versions").FirstOrDefault(x => MatterJson.Int(x, "version") == version)
                is { } v
            && MatterJson.Str(v, "sha256") is { } hash
            && Sha256Hex.IsValid(hash)
            && File.Exists(new ArtefactStore(engine.Options.StoreRoot).PathOf(hash)))
        {
            var pending = Pending.Of(session, documentId, doc, v);
            // If the finished generate result already holds the content, only its page count is
            // recorded, and that session call is not awaited.
            if (engine.Options.Generate is { IsCompletedSuccessfully: true } generate
                && generate.Result.Preparation?.Find(pending.Content) is { } file)
            {
                _ = session.RunAsync(_ => ops(session).Learned(documentId, version, file.PageCount), CancellationToken.None);
                return;
            }
            Queue([pending]);
        }
    }

    public void UnlockChanged(IMatterSession session, string documentId, JsonObject doc, JsonObject version)
        => UnlockChanged(Pending.Of(session, documentId, doc, version));

    void UnlockChanged(Pending d) {
        // Unencrypted content that is already prepared is reported Ready at once; encrypted
        // content goes to ReadAsync, which reports it Locked.
        if (!d.Encrypted && engine.Options.Generate is { IsCompletedSuccessfully: true } generate
            && generate.Result.Preparation?.Has(d.Content) == true)
        {
            Report(d, PreparationState.Ready, null);
            return;
        }
        _ = ReadAsync(d);
    }

    async Task<string?> ITextPreparation.PrepareAsync(LibraryDocument document, CancellationToken ct)
    {
        // While Fetch is downloading this document in the current session, the caller waits for
        // that download and gets its hash, or null on failure.
        if (engine.Sessions.Current is { } session
            && sought.TryGetValue((session, document.Id), out var waiting))
        {
            return await waiting.Task.WaitAsync(ct).ConfigureAwait(false);
        }
        var open = engine.Sessions.Current;
        var version = open != null && engine.Options.Generate != null
            ? document.Versions.FirstOrDefault(v => v.Version == document.AdoptedVersion)
            : null;
        // Nothing is prepared without a current session or generate task, without the adopted
        // version, with an invalid hash, when encrypted without an unlock, or when the artefact is
        // missing.
        var ungenerated = version is not { Sha256: var hash }
            || !Sha256Hex.IsValid(hash)
            || version.Encrypted == true && version.Unlocked == null
            || !File.Exists(new ArtefactStore(engine.Options.StoreRoot).PathOf(hash));
        // Also skipped once the version is Ended, Locked or Ready, or when the generate result
        // already has its content; version is non-null past ungenerated.
        if (ungenerated
            || engine.Prepared.Of(document.Id, version!.Version)
                is { State: PreparationState.Ended or PreparationState.Locked or PreparationState.Ready }
            || engine.Options.Generate is { IsCompletedSuccessfully: true } generate
                && generate.Result.Preparation?.Has(SourcePreparation.ContentOf(version)) == true)
        {
            return null;
        }
        // Same fallback as Pending.PagesOf: the document's count is used only for a single
        // version, and 0 means unknown.
        var pageCount = version.PageCount ?? (document.Versions.Count == 1 ? document.PageCount : 0);
        // Encrypted is false because locked versions were excluded above; the call waits for the
        // preparation and then returns null.
        await ReadAsync(
            new Pending(
                open!,
                document.Id,
                version.Version,
                version.Sha256,
                version.Unlocked != null ? "pdf" : version.Format ?? "pdf",
                pageCount > 0 ? pageCount : null,
                false
            ) { Content = version.Unlocked?.Sha256 ?? version.Sha256 }
        ).WaitAsync(ct).ConfigureAwait(false);
        return null;
    }

    public void Queue(IReadOnlyList<Pending> documents)
    {
        // Each ReadAsync starts without being awaited, so Queue returns before any preparation
        // finishes.
        foreach (var s in documents) _ = ReadAsync(s);
    }

    public void Fetch(IMatterSession session, IReadOnlyList<(string Document, IntakeFile File)> files)
    {
        if (files.Count == 0) return;
        foreach (var (documentId, _) in files) {
            // A fresh waiter per document lets PrepareAsync wait on this download, and each
            // document is reported Queued at version 1.
            sought[(session, documentId)] = new(TaskCreationOptions.RunContinuationsAsynchronously);
            Report(session, documentId, 1, PreparationState.Queued, DocumentPreparationStage.Downloading);
        }
        // Cancelled with the session, so a job can't report to one the user has left: see `Closed()`.
        var token = Supporting(session);
        engine.Work.Run(async () => {
            try {
                // At most four files are read at once, and cancelling the session token stops new
                // ones from starting.
                await Parallel.ForEachAsync(files, new ParallelOptions { MaxDegreeOfParallelism = 4, CancellationToken = token },
                    (f, ct) => new ValueTask(WaitingOnAsync(session, f.Document, f.File, ct))).ConfigureAwait(false);
            } catch (OperationCanceledException) {
                // Cancellation releases every remaining waiter with null, so PrepareAsync callers
                // are not left waiting.
                foreach (var (documentId, _) in files) Release(session, documentId, null);
            }
        });
    }

    async Task WaitingOnAsync(IMatterSession session, string documentId, IntakeFile file,
        CancellationToken ct)
    {
        try {
            // Reading goes ahead only while the operations still mark the document as downloading;
            // otherwise it falls through to the failure report below.
            if (await session.RunAsync(_ => ops(session).StillDownloading(documentId), ct).ConfigureAwait(false)) {
                Report(session, documentId, 1, PreparationState.Running, DocumentPreparationStage.Downloading);
                // Take stores the file in the artefact store and returns its hash, which is passed
                // to Downloaded; a false result falls through to the failure report.
                var hash = reads.Take(new ArtefactStore(engine.Options.StoreRoot), file);
                var (downloaded, doc) = await session.RunAsync(_ => {
                    var matter = ops(session);
                    if (!matter.Downloaded(documentId, hash)) return (false, (JsonObject?)null);
                    return (true, MatterJson.Doc(matter.Snapshot, documentId));
                }, ct).ConfigureAwait(false);
                if (downloaded) {
                    var version = doc != null ? MatterJson.Objects(doc, "versions").FirstOrDefault() : null;
                    // The waiter gets the hash only after ReadAsync of the first version
                    // completes, or right away when the document has no version.
                    _ = (version != null ? ReadAsync(Pending.Of(session, documentId, doc!, version)) : Task.CompletedTask)
                        .ContinueWith(_ => Release(session, documentId, hash), TaskScheduler.Default);
                    return;
                }
            }
        } catch (Exception e) when (e is ObjectDisposedException || e is OperationCanceledException) {
            // Disposal or cancellation releases the waiter without a report; other failures are
            // logged and fall through.
            Release(session, documentId, null);
            return;
        } catch (Exception e) {
            log.Warn($"reading {documentId}'s file failed\n{FailureCause.Of(e)}");
        }
        Release(session, documentId, null);
        // Each path that did not return ends here as a retryable download failure at version 1.
        Report(session, documentId, 1, PreparationState.Ended, DocumentPreparationStage.Downloading, PrepareFailureReason.Download,
            retryable: true);
    }

    void Release(IMatterSession session, string documentId, string? hash) {
        sought.TryRemove((session, documentId), out var w);
        // TryRemove and TrySetResult make a second release for the same document harmless.
        w?.TrySetResult(hash);
    }

    public void Closed()
    {
        lock (library) {
            // Only sessions other than the current one are cancelled; ToList lets the loop remove
            // the entries it iterates over.
            foreach (var (session, cts) in library.Where(e => !ReferenceEquals(e.Key, engine.Sessions.Current)).ToList()) {
                cts.Cancel();
                cts.Dispose();
                library.Remove(session);
                // Recording the session keeps Supporting from creating a new source for it later.
                library_.AddOrUpdate(session, session);
            }
        }
    }

    /// <summary>
    /// Returns the session's existing token, an already-cancelled token if the session was closed,
    /// or a new source linked to engine shutdown.
    /// </summary>
    CancellationToken Supporting(IMatterSession session)
    {
        lock (library) {
            if (library.TryGetValue(session, out var existing)) return existing.Token;
            if (library_.TryGetValue(session, out _)) return new CancellationToken(true);
            var created = CancellationTokenSource.CreateLinkedTokenSource(engine.Work.Stopping);
            library[session] = created;
            return created.Token;
        }
    }

    void Report(Pending d, PreparationState state, DocumentPreparationStage? stage, PrepareFailureReason? reason = null,
        bool? retryable = null, DocumentPreparationProgressDto? progress = null)
        => Report(d.Session, d.DocumentId, d.SourceVersion, state, stage, reason, retryable, progress);

    void Report(IMatterSession session, string documentId, int sourceVersion, PreparationState state,
        DocumentPreparationStage? stage, PrepareFailureReason? reason = null, bool? retryable = null,
        DocumentPreparationProgressDto? progress = null)
    {
        // Reports for a session that is no longer current are dropped.
        if (!ReferenceEquals(engine.Sessions.Current, session)) return;
        // Retryable goes out only as true, so false and null both become null. The event is
        // published and stored in engine.Prepared, which Retry, FollowAsync and PrepareAsync read
        // back.
        var changed = new PrepareChangedEvent {
            DocumentId = documentId,
            SourceVersion = sourceVersion,
            State = state,
            Stage = stage,
            Reason = reason,
            Retryable = retryable == true ? true : null,
            Progress = progress,
        };
        engine.Changes.Prepared(changed);
        engine.Prepared.Set(session, changed);
    }
}
