/*
 * Keeps one operation log and JSON snapshot per matter session, and this part works out when an op
 * moves a document to another version and carries marks and ops across that move. VersionChangeOf
 * reads the current snapshot to find the document, the version it leaves, the version it reaches
 * and an optional carry cutoff. CarryForChange turns that tuple into new carried marks and ops.
 * Each carry is recorded on an op's history entries, which the carry and reopen checks read back.
 * StartCarryAlignment queues alignment requests from the log and hands each to the host's
 * background runner.
 */
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using log4net;
using Lornetec.Bind.Engine.Matter;
using Lornetec.Bind.Engine.Views;
using Lornetec.Bind.Text;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Operations;

internal sealed partial class OperationEngine : IUndoQuery, IViewLog
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(OperationEngine));
    public const long BatchIdleMs = 60_000;   // 1 minute
    /// <summary>
    /// A ConditionalWeakTable keyed by session, so an engine entry does not keep its session alive
    /// and goes away once the session is collected.
    /// </summary>
    private static readonly ConditionalWeakTable<MatterSession, OperationEngine> Registry = new();
    private static readonly string[] KnownTransitions;
    private static readonly string[] RevisitTransitions;
    private static readonly string[] SettledTransitions;

    public OperationsOptions Options => _options;
    public JsonObject Snapshot { get; private set; } = new();
    private readonly MatterSession _session;
    private readonly Dictionary<string, Wire> _pendingWires = new(StringComparer.Ordinal);  // wireId -> record
    private readonly Dictionary<string, MarkInfo> _liveMarkInfo = new(StringComparer.Ordinal);  // markId -> anchor/rects/intent/display

    private readonly List<CarryAlignRequest> _alignRequests = [];  // carry alignments due after the current replay

    private int _opSeq = 0;
    private long _qseq = 0;  // log position stamped on ops
    private List<Op> _log = [];
    private Dictionary<string, Op> _opsById = new(StringComparer.Ordinal);
    private List<CompareDuty> _asyncCompareDuties = [];
    private List<JsonObject> _currentMarks = [];
    private readonly HashSet<Op> _freshCompareOps = [];
    private readonly List<int> _viewGenerationStack = [];
    private readonly List<JsonObject> _viewRenderStack = [];
    private long _bumpsWhileQuerying = 0;
    private long _viewGenerationCounter = 0;
    private int _querying = 0;
    private Dictionary<long, string> _queryVersionByGeneration = new();
    private HashSet<long> _queryNavigationHits = new();
    private long _authoritativeRevision = -1;
    // ----- derived indexes -----
    private readonly Dictionary<string, CompareDuty> _compareDutiesById = new(StringComparer.Ordinal);
    private readonly HashSet<string> _compareRequested = new(StringComparer.Ordinal);
    private readonly Dictionary<string, List<Op>> _docToOps = new(StringComparer.Ordinal);
    private readonly Dictionary<string, List<Op>> _docDisputerOps = new(StringComparer.Ordinal);
    private readonly Dictionary<string, Op> _markToAdd = new(StringComparer.Ordinal);
    private readonly Dictionary<string, List<Op>> _docMarkRemoves = new(StringComparer.Ordinal);
    private bool _indexesDirty = true;
    private long _readVer = 0;  // structural revision the in-flight replay's views render at
    private bool _coverageKnown = false;
    private HashSet<string> _pageStatusKnown;  // sources whose moved pages were located
    private readonly OperationsOptions _options;
    private readonly List<FindRunDto> _findRuns = [];
    private long _revision = 0;  // advances on each history change
    private readonly Dictionary<(string SourceId, string CorrelationId), long> _correlationIndex = new();
    private readonly Dictionary<string, ILookup<string, Op>> _opsByCorrelation = new(StringComparer.Ordinal);
    // askModel calls in flight: the host's pending task plus the request id
    // it set in motion. the result lands as an `asked` record when the task finishes (and
    // is dropped if the undo engine rewound the op while the call ran).
    private readonly List<(AskedOp Op, string RequestId, Task<AskOutcome> Task)> _inFlightAsks = [];
    // rendered-version cache for read-time mark computation, scoped to a replay.
    private readonly ConcurrentDictionary<object, DocumentVersionRef> _renderedVersions = new();

    // ops whose fold needs the _readVer lookahead table: the batched MakeStep path.
    // See FirstNewReplacePageOf for why a guarded loop must never index past _readVer.
    private readonly List<Op> _readVerPending = [];
    private List<Owed> _settlement;
    private bool _coverageAwaitingAnswer = false;
    private readonly HashSet<string> _missingSources = new(StringComparer.Ordinal);
    private static readonly string[] CarryOrigins;

    /// <summary>
    /// Private, so instances can only be made from inside this class.
    /// </summary>
    private OperationEngine(MatterSession session, OperationsOptions options)
    {
        _session = session;
        _options = options;
    }

    /// <summary>
    /// Returns null when the op does not change a version. A new document counts as moving from
    /// version 0 to 1 with no cutoff. Every other kind needs an integer sourceVersion in its
    /// payload.
    /// </summary>
    private (string DocumentId, int From, int To, long? CarryCutoff)? VersionChangeOf(Op op)
    {
        if (op.Kind == "sourceChange.newDocument")
            return (Kinds.SourceChangeNewDocument.DocumentIdOf(op), 0, 1, null);
        if (MatterJson.Int(op.Payload, "sourceVersion") is not int to)
            return null;
        if (op.Kind == "adoptVersion")
        {
            var doc = MatterJson.Doc(Snapshot, op.DocumentId);
            // A missing document or missing adoptedVersion falls back to 1. For example,
            // adoptedVersion 3 with sourceVersion 5 yields (documentId, 3, 5, cutoff).
            int adopted = (doc == null ? null : MatterJson.Int(doc, "adoptedVersion")) ?? 1;
            return op.DocumentId != null ? (op.DocumentId, adopted, to, CarryCutoffOf(op)) : null;
        }
        // For bundle entries, the starting version is the entry's current version in the snapshot.
        // The entry must exist in the bundle tree and name a document.
        if (op.Kind is "addVersionEntry" or "setEntryVersion"
            && MatterJson.Bundle(Snapshot, op.BundleId) is { } bundle
            && Tree.FindEntry(bundle["root"].AsObject(), MatterJson.Str(op.Payload, "entryId") ?? "") is { } entry
            && MatterJson.Str(entry, "documentId") is { } documentId
            && MatterJson.VersionOf(Snapshot, entry) is int from)
            return (documentId, from, to, EntryCarryCutoff(op, documentId, to));
        return null;
    }

    /// <summary>
    /// Only adoptVersion ops whose payload sets carry to false get a cutoff. A missing carry flag
    /// counts as true and yields null.
    /// </summary>
    private long? CarryCutoffOf(Op op)
    {
        if (op.Kind != "adoptVersion" || (op.Payload["carry"]?.GetValue<bool>() ?? true))
            return null;
        // The latest transition decides the cutoff. After an undo there is none. After a redo it
        // is the sequence of the last undo. Otherwise long.MaxValue leaves every position before
        // the cutoff.
        return op.History.LastOrDefault()?.Transition switch
        {
            "undone" => null,
            "redone" => LastSeqOf(op, new[] { "undone" }),
            _ => long.MaxValue,
        };
    }

    /// <summary>
    /// Nothing is carried when there is no change or when the from and to versions are equal.
    /// </summary>
    private List<Op> CarryForChange(long at, (string DocumentId, int From, int To, long? CarryCutoff)? change, bool quiet = false)
    {
        if (change is not { } c || c.From == c.To)
            return [];
        var (documentId, from, to, cutoff) = c;
        if (MatterJson.Doc(Snapshot, documentId) is { } doc)
            Options.VersionInUse?.Invoke(_session, documentId, to, doc);
        var carriedMarks = CarryMarks(documentId, from, to, at, cutoff);
        // The final flag is set only when the call is not quiet and there is no cutoff.
        var carriedOps = CarryOps(documentId, from, to, NextId("op"), at, !quiet && !cutoff.HasValue);
        // Carried marks come before carried ops in the result.
        return [.. carriedMarks, .. carriedOps];
    }

    /// <summary>
    /// Only ops whose first history entry is a carry qualify. The loop scans from the newest entry
    /// so that the latest carry record wins.
    /// </summary>
    private static MarkCarry CarryOf(Op op)
    {
        if (!WasCarried(op))
            return null;
        for (int i = op.History.Count - 1; i >= 0; i--)
        {
            if (op.History[i].Carried is { } carried)
                return MatterJson.Read<MarkCarry>(carried);
        }
        return null;
    }

    private static bool WasCarried(Op op) => op.History.Count > 0 && op.History[0].Carried != null;

    /// <summary>
    /// An op with no carry record is not inexact. An Exact match is not inexact either.
    /// </summary>
    private static bool IsInexactlyCarried(Op op) => CarryOf(op) is { } carry && carry.Match != MarkCarryMatch.Exact;

    /// <summary>
    /// True if any op related to this one was carried inexactly.
    /// </summary>
    private bool HasInexactCarry(Op op) => RelatedOps(op).Any(IsInexactlyCarried);

    private static JsonNode CarryToNode(MarkCarry carry) => JsonSerializer.SerializeToNode(carry, SnapshotJson.Options);

    private static CarriedMarkRef CarriedRefOf(Op op, string markId)
    {
        // A page redaction anchors to the whole page, so it has no rects and no intent.
        if (op.Kind == "redactPage")
            return new CarriedMarkRef(markId, op.Page, MarkAnchor.Page, Array.Empty<PdfRect>(), null);
        // A payload without an anchor is read as "pageRegion".
        var anchor = MatterJson.Read<MarkAnchor>(op.Payload["anchor"] ?? JsonValue.Create("pageRegion"));
        var rects = MatterJson.Read<List<PdfRect>>(op.Payload["rects"]);
        var intent = op.Payload["intent"];
        return new CarriedMarkRef(markId, op.Page, anchor, rects, intent != null ? MatterJson.Read<MarkIntent>(intent) : null);
    }

    private void StartCarryAlignment()
    {
        var aligner = Options.Aligner;
        // Without an aligner, nothing is queued and any pending requests stay in the list.
        if (aligner == null)
            return;
        QueueCarryAlignments(_log);
        foreach (var request in _alignRequests)
            Options.Background(AlignCarryAsync(aligner, request));
        // Cleared after dispatch so the same requests are not started again on the next call.
        _alignRequests.Clear();
    }

    private static bool IsReopened(Op op)
    {
        // Counts as reopened only when there is more than one history entry, the last transition
        // is a revisit, and that last entry is either not a carry or was amended.
        if (op.History.Count > 1 && RevisitTransitions.Contains(op.History[^1].Transition))
            return op.History[^1].Carried == null || op.History[^1].Amended != null;
        return false;
    }
}
