#nullable enable
using System.IO;
using System.Text.RegularExpressions;

using log4net;

using Lornetec.Bind.Engine.Bridge;
using Lornetec.Bind.Engine.Matter;
using Lornetec.Bind.Engine.Views;
using Lornetec.Bind.Engine.Workers;
using Lornetec.Bind.Types;
using Lornetec.Bind.Worker.Contracts;

namespace Lornetec.Bind.Engine.Jobs;

/// <summary>
/// Per-page thumbnails, rendered by worker chunks and cached as content-addressed artefacts.
///
/// RenderVersion is part of the cache key: the key covers the generation inputs but not renderer
/// behaviour, so renderer changes MUST bump it or stale thumbnails keep being served.
/// </summary>
internal sealed partial class PageThumbnails
{
    public const string RenderVersion = "bx490/2";
    public const int Width = 200;
    public const int ChunkPages = 20;
    public const int InteractiveChunks = 2;
    private static readonly ILog Log = LogManager.GetLogger(typeof(PageThumbnails));
    private readonly BindEngine engine;

    // Cache key -> artefact label, for thumbnails already found or rendered.
    private readonly System.Collections.Concurrent.ConcurrentDictionary<string, string> resolved = new(StringComparer.Ordinal);

    // Chunks in flight, by (source hash, first page); guarded by chunkLock.
    private readonly Dictionary<(string Hash, int Start), Chunk> workersByKey = [];

    // Chunks that ran to completion but didn't yield every page (render failed / missing outputs).
    // Cleared on session.closed: a presenter who reopens the document gets a retry.
    private readonly HashSet<(string Hash, int Start)> missed = [];
    private readonly Lock chunkLock = new();

    private PageThumbnails(BindEngine engine)
    {
        this.engine = engine;
        engine.Sessions.Closed += () =>
        {
            using var _ = chunkLock.EnterScope();
            // Reopening a document after a session closes retries every chunk that previously
            // missed.
            missed.Clear();
        };
    }

    // -------------------------------------------------------- registration

    public static void Register(BindEngine engine)
    {
        var job = new PageThumbnails(engine);
        engine.Router.HandleInMatter<PageThumbnailsRequest, PageThumbnailsDto>("page.thumbnails",
            (s, req, _, _) => job.Query(ViewHandlers.Read(s, NoUndo.For, out _), req));
    }

    public static string ContentUrl(string sha256) => $"custom://bind/content/{sha256}";

    /// <summary>
    /// Pages are 1-based and chunks start at 1, 21, 41 and so on. For example, page 20 maps to 1,
    /// page 21 to 21 and page 45 to 41.
    /// </summary>
    private static int ChunkStart(int page) => ((page - 1) / ChunkPages * ChunkPages) + 1;

    // --------------------------------------------------------- read path

    private PageThumbnailsDto Query(ViewMatter m, PageThumbnailsRequest req)
    {
        var doc = m.Doc(req.DocumentId) ?? throw new BindQueryException("notFound", new Dictionary<string, object> { ["documentId"] = req.DocumentId });

        // Duplicates are dropped so each page appears once in the response.
        var pages = req.Pages.Distinct().ToList();
        Dictionary<int, string?> url = [];                                       // null = pending

        // Cancel prefetch chunks that only other documents are waiting for, so the render
        // engine serves the document the presenter is looking at.
        CancelStale(req.DocumentId);

        var options = engine.Options.Generate;
        if (options != null && options.IsCompletedSuccessfully)
        {
            Collect(options.Result, doc, req.SourceVersion, pages, url);
        }
        else
        {
            // Generate not ready YET: every page comes back pending with nothing to trigger a
            // re-query, so collect again once it lands and announce a change if anything resolved.
            var pending = engine.Options.Generate;
            if (pending != null && !pending.IsCompleted)
            {
                // The continuation runs only if Generate succeeds. The earlier response has
                // already gone out with every page pending, so the change notice is what prompts
                // the viewer to ask again.
                engine.Work.Track(pending.ContinueWith(_ =>
                {
                    Dictionary<int, string?> refreshed = [];
                    Collect(pending.Result, doc, req.SourceVersion, pages, refreshed);
                    if (refreshed.Count > 0) engine.Changes.Thumbnails(new() { DocumentId = doc.Id, SourceVersion = req.SourceVersion });
                }, engine.Work.Stopping, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.Default));
            }
        }

        return new()
        {
            DocumentId = req.DocumentId,
            SourceVersion = req.SourceVersion,
            Pages = pages.Select(p => new PageThumbnailDto { Page = p, Url = url.GetValueOrDefault(p) }).ToList(),
        };
    }

    /// <summary>Resolve what's already on disk; chunk the missing pages by chunk start.</summary>
    private void Collect(GenerateOptions options, LibraryDocument doc, int sourceVersion,
        IReadOnlyList<int> pages, Dictionary<int, string?> url)
    {
        var s2 = options.Sources.Find(doc, sourceVersion);
        // With an unknown source version, every page comes back without a URL and nothing is
        // scheduled.
        if (s2 == null) return;

        List<int> toRender = [];
        // Pages outside 1..PageCount are never resolved or rendered, so they always come back with
        // a null URL.
        foreach (var p in pages.Where(p => p >= 1 && p <= s2.PageCount))
        {
            var key = (s2.Hash, ChunkStart(p));
            bool wasMissed;

            // A page whose chunk is already in flight waits for that chunk.
            lock (chunkLock)
            {
                if (workersByKey.TryGetValue(key, out var scheduled) && !scheduled.Cts.IsCancellationRequested)
                {
                    // The page is left pending without a cache lookup. The chunk's completion
                    // notifies this document.
                    scheduled.WaitsFor.Add((doc.Id, sourceVersion));
                    continue;
                }

                // A chunk that finished without this page has had its answer: serve whatever it
                // cached, but don't re-dispatch the chunk.
                wasMissed = missed.Contains(key);
            }

            // The lookup runs outside chunkLock so that store access never blocks other pollers.
            var hit = TryCached(options, s2.Hash, p);
            if (hit != null) url[p] = ContentUrl(hit);
            else if (!wasMissed) toRender.Add(p);
        }
        ScheduleChunks(options, s2, doc.Id, sourceVersion, toRender);
    }

    // ------------------------------------------------------- cache lookup

    private static string CacheKey(GenerateOptions options, string hash, int p) =>
        ArtefactStore.Key(["thumb", hash, p.ToString(System.Globalization.CultureInfo.InvariantCulture), RenderVersion, Width.ToString(System.Globalization.CultureInfo.InvariantCulture), options.Components]);

    /// <summary>
    /// Resolve a thumbnail that's already on disk (and remembered). The label
    /// was recorded by Adopt() when the worker produced it; nothing to scan
    /// for here.
    /// </summary>
    private string? TryCached(GenerateOptions options, string hash, int p)
    {
        var key = CacheKey(options, hash, p);
        // The key includes RenderVersion, Width and the options' components, so a change to any of
        // them misses here and in the store.
        if (resolved.TryGetValue(key, out var hit)) return hit;

        // Not remembered yet: ask the artefact store, and remember a hit.
        var found = new ArtefactStore(options.Root).Find(key);
        if (found == null) return null;
        resolved[key] = found;
        return found;
    }

    // ------------------------------------------------------- worker pass

    /// <summary>
    /// Dispatch one render per chunk of missing pages, in page order: the first
    /// <see cref="InteractiveChunks"/> chunks at P1, the rest as P2 prefetch.
    /// </summary>
    private void ScheduleChunks(GenerateOptions options, PreparedSource s2, string documentId, int sourceVersion,
        IReadOnlyList<int> toRender)
    {
        var dispatched = 0;
        foreach (var start in toRender.Select(ChunkStart).Distinct().Order())
        {
            Chunk chunk;
            lock (chunkLock)
            {
                // Another poll may have scheduled this same chunk in the gap since our own check.
                if (workersByKey.TryGetValue((s2.Hash, start), out var scheduledNow) && !scheduledNow.Cts.IsCancellationRequested)
                {
                    scheduledNow.WaitsFor.Add((documentId, sourceVersion));
                    continue;
                }
                // dispatched counts only the chunks created by this call. Chunks joined from
                // another poll don't use up a P1 slot.
                workersByKey[(s2.Hash, start)] = chunk = new(dispatched++ < InteractiveChunks ? PriorityClass.P1 : PriorityClass.P2, engine.Work.Stopping);   // the first chunks cover what's on screen; the rest is prefetch
                chunk.WaitsFor.Add((documentId, sourceVersion));
            }
            // The last chunk is clipped to the page count. With 45 pages, the chunk starting at 41
            // covers 41-45.
            engine.Work.Track(RenderChunk(options, s2, start, Math.Min(s2.PageCount, start + ChunkPages - 1), chunk));
        }
    }

    /// <summary>Cancel prefetch (P2) chunks that no waiter for this document needs.</summary>
    private void CancelStale(string documentId)
    {
        lock (chunkLock)
        {
            // A prefetch chunk that any waiter for this document needs is kept, even if other
            // documents are waiting on it too.
            foreach (var chunk in workersByKey.Values.Where(c => c.Priority == PriorityClass.P2 && c.WaitsFor.All(w => w.DocumentId != documentId)))
                chunk.Cts.Cancel();
        }
    }

    private async Task RenderChunk(GenerateOptions options, PreparedSource s2, int first, int last, Chunk chunk)
    {
        var cache = new ArtefactStore(options.Root);
        // Each run gets its own directory, so concurrent or repeated runs of the same chunk never
        // share outputs.
        var outDir = Path.Combine(options.Root, "tmp", $"thumbs-{Guid.NewGuid():N}");
        var anyRendered = false;
        var anyMissed = false;
        try
        {
            // The id needs a hash of at least 12 characters. The Guid keeps repeated runs of one
            // chunk distinct.
            var id = $"thumbs-{s2.Hash[..12]}-p{first}-{Guid.NewGuid():N}";
            // The timeout grows with the chunk size. A full 20-page chunk gets 10 + 0.5 × 20 = 20
            // seconds.
            var spec = TaskSpec.Of(id, "render.thumbs", TimeSpan.FromSeconds(10 + 0.5 * (last - first + 1)),
                new Dictionary<string, string> { ["outDir"] = outDir, ["from"] = first.ToString(System.Globalization.CultureInfo.InvariantCulture), ["to"] = last.ToString(System.Globalization.CultureInfo.InvariantCulture), ["width"] = Width.ToString(System.Globalization.CultureInfo.InvariantCulture) },
                [new(s2.Hash, s2.Path)]);

            var result = await options.Run(new(spec, chunk.Priority) { Gates = [WorkerGate.Pdfium], Order = first }, chunk.Cts.Token, null).ConfigureAwait(false);
            if (result is TaskEvent.Completed c)
            {
                var rendered = 0;
                foreach (var o in c.Outputs)
                {
                    // Outputs with no page number in their name, or outside first..last, are
                    // ignored and count as not rendered.
                    if (PageOf(o.TempPath) is not { } p || p < first || p > last) continue;

                    var key = CacheKey(options, s2.Hash, p);
                    var label = cache.Adopt(o);                     // records the label + indexes it
                    cache.Remember(key, label);
                    resolved[key] = label;
                    rendered++;
                }
                anyRendered = rendered > 0;
                // A chunk that yields fewer pages than its range is recorded as missed. Its absent
                // pages then stay pending until the session closes.
                anyMissed = rendered < last - first + 1;
            }
            else if (result is not TaskEvent.Failed { ErrorKey: "cancelled" })
            {
                // A run that failed as "cancelled" is neither logged nor marked missed, so a later
                // query can dispatch that chunk again.
                Log.Warn($"render.thumbs on {s2.Hash} pages {first}-{last} ended {result}");
                anyMissed = true;
            }
        }
        catch (OperationCanceledException) { }               // shutdown
        catch (Exception ex)
        {
            Log.Warn($"render.thumbs on {s2.Hash} pages {first}-{last} failed\n{FailureCause.Of(ex)}");
            anyMissed = true;
        }
        finally
        {
            lock (chunkLock)
            {
                // Removal happens before waiters are notified. A re-query triggered by the
                // notification then finds no in-flight chunk and reads the freshly remembered
                // labels instead of joining a finished chunk.
                if (workersByKey.TryGetValue((s2.Hash, first), out var current) && current == chunk)
                    workersByKey.Remove((s2.Hash, first));
                if (anyMissed) missed.Add((s2.Hash, first));
            }
            // Disposal comes after the chunk has left workersByKey under chunkLock. CancelStale
            // only reaches chunks through that map under the same lock, so it never cancels a
            // disposed source.
            chunk.Cts.Dispose();
            if (anyRendered)
                foreach (var (documentId, version) in chunk.WaitsFor) engine.Changes.Thumbnails(new() { DocumentId = documentId, SourceVersion = version });
            // The out dir only holds transient worker products; nothing refers to it once the chunk is done.
            EngineScratch.Remove(outDir);
        }
    }

    private static int? PageOf(string path)
    {
        var m = PageRe().Match(path);
        if (!m.Success) return null;
        // A digit run too large for int throws here. RenderChunk's catch then logs it and marks
        // the chunk missed.
        return int.Parse(m.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
    }

    // Page number of a worker output named "...-p<N>.png".
    [GeneratedRegex(@"-p(\d+)\.png$")]
    private static partial Regex PageRe();

    private sealed class Chunk
    {
        public Chunk(PriorityClass priority, CancellationToken stopping)
        {
            Priority = priority;
            // Linking to the engine's stopping token means shutdown cancels every chunk.
            Cts = CancellationTokenSource.CreateLinkedTokenSource(stopping);
        }

        public PriorityClass Priority { get; }

        public CancellationTokenSource Cts { get; }

        public HashSet<(string DocumentId, int SourceVersion)> WaitsFor { get; } = [];
    }
}
