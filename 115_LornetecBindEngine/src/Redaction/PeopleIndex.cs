/*
 * Keeps, per open session, the PII scans of each document version and of the document titles, and
 * resolves from them which names are the same person. Refresh arms a debounced timer; when it
 * fires, RunAsync reads the library on the session, scans versions that are neither scanned nor
 * claimed, rescans titles if they changed, then feeds all scans to PeopleIdentity and regroups the
 * resolved persons. All mutable state sits behind one lock. A generation counter, bumped by Reset
 * on session open or close, makes work begun earlier drop its results. BeginWork and EndWork count
 * in-flight work, so IdleAsync completes only when the count returns to zero.
 */
using log4net;
using Lornetec.Bind.Engine.Bridge;
using Lornetec.Bind.Engine.Jobs;
using Lornetec.Bind.Engine.Matter;
using Lornetec.Bind.Engine.Views;
using Lornetec.Bind.Text;
using Lornetec.Bind.Types;
using Lornetec.Bind.Worker.Contracts;

namespace Lornetec.Bind.Engine.Redaction;

/// <summary>
/// Which names in the room's library are the same Person, resolved from the scans of each document
/// version and of the documents' titles.
/// </summary>
internal sealed class PeopleIndex : IDisposable
{
    /// <summary>
    /// A burst of Refresh calls within one coalescer frame collapses into a single pass.
    /// </summary>
    public static readonly TimeSpan Debounce = EventCoalescer.Frame;

    /// <summary>
    /// Appended to a document id to name its title scan; DocumentOf strips it again.
    /// </summary>
    public const string TitleSuffix = "#title";

    private static readonly ILog Logger = LogManager.GetLogger(typeof(PeopleIndex));

    private readonly BindEngine engine;
    private readonly Lock guard = new();
    /// <summary>
    /// Finished scans keyed by exact version, so a new version of a document is a new key; entries
    /// stay until Reset.
    /// </summary>
    private readonly Dictionary<DocumentVersionRef, ScannedDocument> scanned = [];
    /// <summary>
    /// Versions claimed by a running scan; a claim is released when the text is unavailable or the
    /// PII scan fails, so a later pass can retry.
    /// </summary>
    private readonly HashSet<DocumentVersionRef> scanning = [];
    private readonly PeopleIdentity identity = new();

    /// <summary>
    /// The title map that was last scanned, with one result per title; null until a title scan
    /// finishes.
    /// </summary>
    private (IReadOnlyDictionary<string, string> Titles, IReadOnlyList<ScannedDocument> Scanned)? titleScan;
    /// <summary>
    /// True while a background title scan runs, so StartScans does not start a second one.
    /// </summary>
    private bool titlesPending;
    private IDisposable? timer;
    /// <summary>
    /// Token of the pending timer, 0 when none; a callback whose token no longer matches has been
    /// superseded.
    /// </summary>
    private long armed;
    /// <summary>
    /// Never reset, so each Refresh gets a token distinct from every earlier one.
    /// </summary>
    private long nextGeneration;
    private bool running;
    private bool rerun;
    /// <summary>
    /// Bumped by Reset; work holding an older value discards what it finds.
    /// </summary>
    private int generation;
    /// <summary>
    /// Replaced on each Reset so that scans of the old session are cancelled.
    /// </summary>
    private CancellationTokenSource cancel = new();
    private int busy;
    /// <summary>
    /// Starts completed, because at construction nothing is in flight.
    /// </summary>
    private TaskCompletionSource idle = CompletedSource();

    public PeopleIndex(BindEngine engine)
    {
        this.engine = engine;
        // Opening a session clears everything and arms a pass; closing only clears.
        engine.Sessions.Opened += OnSession;
        engine.Sessions.Closed += Reset;
    }

    public void Dispose()
    {
        using var lockScope = guard.EnterScope();
        timer?.Dispose();
        timer = null;
        armed = 0;
        cancel.Cancel();
        cancel.Dispose();
    }

    /// <summary>
    /// Counts every BeginWork: timer callbacks, passes and tracked scans alike.
    /// </summary>
    public long Started { get; private set; }

    internal int Revision
    {
        get { using var mutex = guard.EnterScope(); return identity.Revision; }
    }

    /// <summary>A pass is armed and its trigger is still counting down.</summary>
    public bool Armed
    {
        get { using var mutex = guard.EnterScope(); return armed != 0; }
    }

    /// <summary>Invoked when an armed trigger runs its full <see cref="Debounce"/> and starts a pass.</summary>
    internal Action? Fired { get; set; }

    /// <summary>Completes once no pass or scan is in flight.</summary>
    public Task IdleAsync()
    {
        using var mutex = guard.EnterScope();
        return idle.Task;
    }

    /// <summary>
    /// Routes the "people.list" request to List on the matter session.
    /// </summary>
    public static void Register(BindEngine engine) =>
        engine.Router.HandleInMatter<object, PeopleListDto>("people.list",
            (s, _, _, _) => engine.People.List((MatterSession)s));

    /// <summary>Arms the debounce; when it runs out, a pass over the current session's library starts.</summary>
    public void Refresh()
    {
        long fire;
        using (guard.EnterScope())
        {
            // Nothing to look for, nothing to read out.
            if (engine.Options.Pii is null || engine.Options.Text is null) return;
            // Dropping the old timer and overwriting armed lets only the newest Refresh run: after
            // two calls with tokens 1 and 2, the callback for 1 sees armed == 2 and returns.
            timer?.Dispose();
            fire = ++nextGeneration;
            armed = fire;
        }
        engine.Settled.Check();
        var scheduled = engine.Scheduler.Schedule(Debounce, () =>
        {
            // Counted as busy before the staleness check, so IdleAsync cannot complete between the
            // timer firing and RunAsync starting.
            BeginWork();
            try
            {
                using (guard.EnterScope())
                {
                    if (armed != fire) return;
                    armed = 0;
                    timer = null;
                }
                Fired?.Invoke();
                // Not awaited; RunAsync does its own BeginWork, so idle stays pending until it
                // ends.
                _ = RunAsync();
            }
            finally { EndWork(); }
        });
        // Schedule ran outside the lock, so a newer Refresh or a Reset may have replaced armed
        // meanwhile; then this handle is disposed instead of stored.
        using (guard.EnterScope())
        {
            if (armed == fire) { timer = scheduled; return; }
            scheduled.Dispose();
        }
    }

    /// <summary>Indexes a Document as it was adopted into a session</summary>
    public void Add(ScannedDocument scanned)
    {
        // Stores or replaces the scan under its version key, then arms a pass.
        using (var lockScope = guard.EnterScope()) this.scanned[scanned.Document.Ref] = scanned;
        Refresh();
    }

    /// <summary>
    /// The scans of the given versions, bar the documents in <paramref name="except"/>, along with the
    /// title scans of every document among them.
    /// </summary>
    public IReadOnlyList<ScannedDocument> Others(IReadOnlyCollection<DocumentVersionRef> current, IReadOnlySet<string> except)
    {
        var documents = current.Select(v => v.DocumentId).ToHashSet(StringComparer.Ordinal);
        using var lockScope = guard.EnterScope();
        return
        [
            .. current.Where(v => !except.Contains(v.DocumentId)).Select(v => scanned.GetValueOrDefault(v)).OfType<ScannedDocument>(),
            .. (titleScan?.Scanned.Where(t => documents.Contains(DocumentOf(t.Document.Ref.DocumentId))) ?? []),
        ];
    }

    /// <summary>The document id a title scan's id stands for.</summary>
    public static string DocumentOf(string id) =>
        id.EndsWith(TitleSuffix, StringComparison.Ordinal) ? id[..^TitleSuffix.Length] : id;

    private void OnSession(MatterSession session)
    {
        Reset();
        Refresh();
    }

    private void Reset()
    {
        using (guard.EnterScope())
        {
            // Raising generation before cancelling makes any scan still running discard its
            // results.
            generation++;
            cancel.Cancel();
            cancel.Dispose();
            cancel = new CancellationTokenSource();
            timer?.Dispose();
            timer = null;
            armed = 0;
            scanned.Clear();
            scanning.Clear();
            titleScan = null;
            titlesPending = false;
            rerun = false;
            identity.Reset();
        }
        engine.Settled.Check();
    }

    private static TaskCompletionSource CompletedSource()
    {
        // Continuations run asynchronously, so awaiters of IdleAsync never run inside
        // TrySetResult.
        var source = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        source.SetResult();
        return source;
    }

    private void BeginWork()
    {
        using (guard.EnterScope())
        {
            // The first unit of work after idle replaces the completed source with a pending one.
            if (busy++ == 0) idle = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            Started++;
        }
        engine.Settled.Check();
    }

    private void EndWork()
    {
        TaskCompletionSource? done = null;
        using (guard.EnterScope())
        {
            // The source is taken under the lock but completed outside it, so no continuation runs
            // while the lock is held.
            if (--busy == 0) done = idle;
        }
        done?.TrySetResult();
        engine.Settled.Check();
    }

    private Library ReadLibrary(MatterSession session)
    {
        // The title map is keyed by document id; ToDictionary throws if an id repeats.
        var documents = ViewHandlers.Read(session, engine.Operations, out _).DocumentsIn(new ReachLibrary());
        return new Library(documents, [.. documents.Select(ReachText.VersionOf)],
                           documents.ToDictionary(d => d.Id, d => d.Title, StringComparer.Ordinal));
    }

    /// <summary>
    /// One pass: scans whatever is missing, re-resolves, regroups, and arms again if a trigger fired
    /// while it was working.
    /// </summary>
    private async Task RunAsync()
    {
        int current;
        // Never two passes: the timer can fire while one is still working.
        using (guard.EnterScope())
        {
            // A timer firing during a pass only sets rerun; the running pass arms a new debounce
            // when it ends.
            if (running) { rerun = true; return; }
            running = true;
            // Captured once, so every later step can detect a Reset that happened mid-pass.
            current = generation;
        }
        BeginWork();
        try
        {
            var session = engine.Sessions.Current;
            if (session is null) return;
            // The library is read on the session's own execution path.
            var library = await session.RunAsync(_ => ReadLibrary(session), CancellationToken.None).ConfigureAwait(false);
            // Only scans started by this pass are awaited; versions already claimed by an earlier
            // pass are not.
            await Task.WhenAll(StartScans(library, current)).ConfigureAwait(false);
            // Resolve returns false when the generation changed, so a stale pass never regroups.
            if (Resolve(library, current))
                await session.RunAsync(_ => { Regroup(session); return 0; }, CancellationToken.None).ConfigureAwait(false);
        }
        catch (Exception exception) { Logger.Warn("people index: refresh failed\n" + FailureCause.Of(exception)); }
        finally
        {
            bool again;
            using (guard.EnterScope())
            {
                running = false;
                again = rerun;
                rerun = false;
            }
            // Rerun arms a fresh debounce rather than starting the next pass at once.
            if (again) Refresh();
            EndWork();
        }
    }

    private List<Task> StartScans(Library library, int current)
    {
        List<LibraryDocument> missing;
        bool titles;
        CancellationToken ct;
        using (guard.EnterScope())
        {
            if (current != generation) return [];
            // Claim mutates scanning, so it must run inside this lock.
            missing = library.Documents.Where(Claim).ToList();
            // Same(null, …) is false, so the first pass of a session always scans titles.
            titles = !titlesPending && !Same(titleScan?.Titles, library.Titles);
            titlesPending |= titles;
            ct = cancel.Token;
        }
        List<Task> tasks = [];
        if (missing.Count > 0) tasks.Add(Track(ScanDocumentsAsync(missing, current, ct)));
        if (titles) tasks.Add(Track(ScanTitlesAsync(library.Titles, current, ct)));
        return tasks;
    }

    /// <summary>
    /// Skips versions already scanned; HashSet.Add returns false for versions that are already
    /// claimed.
    /// </summary>
    private bool Claim(LibraryDocument document) =>
        !scanned.ContainsKey(ReachText.VersionOf(document)) && scanning.Add(ReachText.VersionOf(document));

    private Task Track(Task task)
    {
        BeginWork();
        // Settle never rethrows, so a failed scan does not fault Task.WhenAll in RunAsync.
        return task.ContinueWith(Settle, CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
    }

    private void Settle(Task task)
    {
        var failure = task.Exception?.GetBaseException();
        // Cancellation after a Reset is expected and is not logged.
        if (failure is not null and not OperationCanceledException)
            Logger.Warn("people index: scan failed\n" + FailureCause.Of(failure));
        EndWork();
    }

    /// <summary>
    /// Keys are looked up with b's comparer and values compared ordinally; a null a never matches.
    /// </summary>
    private static bool Same(IReadOnlyDictionary<string, string>? a, IReadOnlyDictionary<string, string> b) =>
        a is not null && a.Count == b.Count && a.All(t => b.TryGetValue(t.Key, out var v) && v == t.Value);

    private async Task ScanDocumentsAsync(IReadOnlyList<LibraryDocument> documents, int current, CancellationToken ct)
    {
        var text = engine.Options.Text!;
        var pii = engine.Options.Pii!;
        await foreach (var (document, version, pages, _) in ReachText.ReadAsync(text, null, engine.Prepared, documents, ct).ConfigureAwait(false))
        {
            // No text for this version: release the claim so a later pass can try again.
            if (pages is null)
            {
                using (guard.EnterScope()) scanning.Remove(version);
                continue;
            }
            var language = await text.Language(version, ReachText.Sha256(document), ct).ConfigureAwait(false);
            IReadOnlyList<PiiSpan> spans = [];
            // For languages SuggestRun does not scan, empty spans are stored, so the version still
            // counts as scanned.
            if (SuggestRun.Scans(language))
            {
                try { spans = await pii.ScanAsync(version, pages, ct, PriorityClass.P3).ConfigureAwait(false); }
                catch (PiiScanException exception)
                {
                    Logger.Warn($"people index: pii.scan on {document.Id} v{document.AdoptedVersion} failed\n{FailureCause.Of(exception)}");
                    using (guard.EnterScope()) scanning.Remove(version);
                    continue;
                }
            }
            using (guard.EnterScope())
            {
                // After a Reset, the rest of the batch is abandoned without storing anything.
                if (current != generation) return;
                scanned[version] = new ScannedDocument(new SuggestDocument(version, document.Title, language, pages), spans);
            }
        }
    }

    private async Task ScanTitlesAsync(IReadOnlyDictionary<string, string> titles, int current, CancellationToken ct)
    {
        IReadOnlyList<ScannedDocument> result = [];
        try
        {
            result = await TitlesAsync(engine.Options.Pii!, titles, PriorityClass.P3, ct).ConfigureAwait(false);
        }
        finally
        {
            // Runs even when the scan throws, recording an empty result for these titles so they
            // are not rescanned until they change; after a Reset nothing is stored.
            using (guard.EnterScope())
            {
                if (current == generation)
                {
                    titlesPending = false;
                    titleScan = (titles, result);
                }
            }
        }
    }

    internal static async Task<IReadOnlyList<ScannedDocument>> TitlesAsync(IPiiScanner scanner, IReadOnlyDictionary<string, string> titles, PriorityClass priority, CancellationToken ct)
    {
        // Empty titles are dropped, and ordinal key order fixes which page each title gets.
        var ordered = titles.Where(t => t.Value.Length > 0).OrderBy(t => t.Key, StringComparer.Ordinal).ToList();
        if (ordered.Count == 0) return [];

        var pages = ordered.Select((t, i) => new PageText(i + 1, new PageSize(0f, 0f), 0, default, null, null, t.Value, [], [])).ToList();
        // All titles go to the scanner in a single batch, one page per title.
        var mentioned = await scanner.ScanAsync(new DocumentVersionRef("titles", 1), pages, ct, priority).ConfigureAwait(false);

        // The batch is split back per title. For titles {b:"x", a:"y"}, a is page 1 and b page 2;
        // a span on page 2 becomes page 1 of "b#title".
        return ordered.Select((t, i) => new ScannedDocument(
            new SuggestDocument(new DocumentVersionRef(t.Key + TitleSuffix, 1), t.Value, null,
                [pages[i] with { Page = 1 }]),
            mentioned.Where(s => s.Page == i + 1).Select(s => s with { Page = 1 }).ToList())).ToList();
    }

    public async Task<IReadOnlyList<ScannedDocument>> TitlesNowAsync(IReadOnlyDictionary<string, string> titles, CancellationToken ct)
    {
        using (guard.EnterScope())
        {
            // Served from the cached title scan when the titles match exactly.
            if (Same(titleScan?.Titles, titles)) return titleScan!.Value.Scanned;
        }
        // Runs at P1 priority, unlike the background P3 scan.
        var computed = await TitlesAsync(engine.Options.Pii!, titles, PriorityClass.P1, ct).ConfigureAwait(false);
        // Stored without a generation check, replacing whatever title scan was there.
        using (guard.EnterScope()) titleScan = (titles, computed);
        return computed;
    }

    private bool Resolve(Library library, int current)
    {
        List<ScannedDocument> documents;
        using (guard.EnterScope())
        {
            if (current != generation) return false;
            // Others enters guard again; Lock allows recursive entry on the same thread.
            documents = Others(library.Versions, new HashSet<string>()).ToList();
        }
        // Runs outside the lock; generation is checked again before the result is applied.
        var candidates = PeopleIdentity.Resolve(documents);
        PeopleChangedDto? changed;
        using (guard.EnterScope())
        {
            if (current != generation) return false;
            changed = identity.Update(candidates);
        }
        // Listeners are notified outside the lock, and only when Update reports a change.
        if (changed is not null) engine.Changes.People(changed);
        return true;
    }

    private void Regroup(MatterSession session)
    {
        List<(IReadOnlySet<string> Keys, string Name)> groups;
        using (guard.EnterScope())
            groups = identity.Persons.Where(p => p.Resolved).Select(p => (p.Keys, p.Name)).ToList();
        if (groups.Count > 0) engine.Operations.Invoke(session).Regroup(groups);
    }

    /// <summary>Handles the operator's <c>people</c> request from the matter thread</summary>
    internal PeopleListDto List(MatterSession session)
    {
        var library = ReadLibrary(session);
        int current;
        bool passing;
        using (guard.EnterScope())
        {
            current = generation;
            passing = running;
        }
        // A list request made before any resolution, with no pass running, resolves synchronously
        // from the scans already present.
        if (!identity.Resolved && !passing) Resolve(library, current);

        // Forms already marked as sensitive terms are hidden, and persons with no forms left are
        // omitted.
        var visible = ViewHandlers.Read(session, engine.Operations, out _).Terms
                                  .Where(t => t.Use == MatterTermUse.Sensitive).Select(t => t.Text)
                                  .ToHashSet(StringComparer.Ordinal);

        using (var lockScope = guard.EnterScope()) return new PeopleListDto
        {
            Revision = identity.Revision,
            Persons = identity.Persons
                              .Select(p => p.Dto with { Forms = p.Dto.Forms.Where(f => !visible.Contains(f)).ToList() })
                              .Where(p => p.Forms.Count > 0)
                              .ToList(),
        };
    }

    /// <summary>
    /// One library snapshot: documents, their adopted versions, and titles keyed by document id.
    /// </summary>
    private sealed record Library(
        IReadOnlyList<LibraryDocument> Documents,
        IReadOnlyList<DocumentVersionRef> Versions,
        IReadOnlyDictionary<string, string> Titles);
}
