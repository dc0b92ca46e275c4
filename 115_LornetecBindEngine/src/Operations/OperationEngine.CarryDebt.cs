using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using Lornetec.Bind.Engine.Matter;
using Lornetec.Bind.Engine.Operations;
using Lornetec.Bind.Engine.Redaction;
using Lornetec.Bind.Engine.Settings;
using Lornetec.Bind.Engine.Views;
using Lornetec.Bind.Text;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Operations;

internal sealed partial class OperationEngine : IUndoQuery, IViewLog
{
    /// <summary>
    /// Derive what a rebase left open, against the current text. Each stored carry whose target text is
    /// not still being prepared is prepared again and handed to the background.
    /// </summary>
    public void RederiveOwed()
    {
        var text = Options.Text;
        // With no text service nothing is rederived and the stored debt stays as it is.
        if (text is null) return;
        foreach (var owed in ReadOwed())
        {
            var target = new DocumentVersionRef(owed.DocumentId, owed.To);
            var availability = text.Availability(target, CurrentHashOf(owed.DocumentId, owed.To),
                CancellationToken.None);
            // Only a check that has already finished and reports Preparing skips the carry; a
            // check still running is not waited on, so that carry is prepared anyway.
            if (availability.IsCompletedSuccessfully && availability.Result is TextAvailability.Preparing)
            {
                continue; // the text is still coming
            }
            var prepared = Prepare(owed.DocumentId, owed.From, owed.To).xjKfMpTr0LU();
            prepared.FXJftcgxOJU(owed.Carry);
            Options.Background(PlaceWhenDone(prepared, null,
                CompileWithCarry(text, Options.Aligner, prepared).AsTask(), true, false));
        }
    }

    /// <summary>
    /// Render a prepared run's decisions. A run whose regions are still deriving is recorded as owed
    /// once; a run that no longer derives closes its debt and takes what that debt restated with it.
    /// </summary>
    private List<Op> RenderRun(PreparedCarry prepared, string? groupId, CarryRun run,
        long at, bool onlyOwed = false, bool skipOwed = false)
    {
        prepared = run.Prepared();
        // This is the cached list that CommitOwed writes back, so adding or removing here changes
        // the stored debt.
        var owed = DerivedCarry();
        var carried = Owed.Of(prepared);
        // With onlyOwed, a run that is not in the debt renders nothing.
        if (onlyOwed && !owed.Contains(carried))
        {
            return new List<Op>();
        }
        // Still deriving: owed once, and nothing is proposed again while it stays owed.
        if (run.StillDeriving())
        {
            if (!skipOwed)
            {
                // Already owed: return nothing, so the same decisions are not proposed a second
                // time.
                if (owed.Contains(carried))
                {
                    return new List<Op>();
                }
                owed.Add(carried);
                // Marks the debt as changed so CommitOwed writes it.
                OwedChanged = true;
            }
            return RenderDecisions(prepared, groupId ?? NewId("op"), run.Decisions(), at,
                new HashSet<string>());
        }

        // A run that was never owed renders plainly, with nothing excluded.
        if (!owed.Remove(carried))
        {
            return RenderDecisions(prepared, groupId ?? NewId("op"), run.Decisions(), at,
                new HashSet<string>());
        }
        // The debt closes: what it restated falls away with it.
        OwedChanged = true;
        var close = RestatedBy(prepared);
        RemovedOps.AddRange(close);
        // Hits whose MarkId equals the Id of a closing op are dropped.
        _findRuns.RemoveAll(hit => close.Any(c => c.Id == hit.MarkId));
        // The closing ops' ids are passed as the set to exclude when the run is rendered again.
        var reattached = RenderDecisions(prepared, groupId ?? NewId("op"), run.Decisions(), at,
            new HashSet<string>(close.Select(op => op.Id)));
        // Closing ops come first, then the re-rendered ones.
        return [.. close, .. reattached];
    }

    /// <summary>
    /// The restatements a change of the run's state holds, and the change itself when every one of its
    /// entries is such a restatement.
    /// </summary>
    private List<Op> RestatedBy(PreparedCarry prepared)
    {
        var restated = new List<Op>();
        foreach (var entry in _log
            .Where(op => op.Transition == "change" && State(op) == State(prepared)).ToList())
        {
            var hit = SubOps(entry.Id);
            // A mark counts only when every hit on it belongs to an op carrying a "rederived"
            // payload; one unrederived hit keeps the whole mark out.
            var held = hit
                .Where(op => op.MarkId is not null && _opsById!.GetValueOrDefault(op.MarkId!) is not null)
                .GroupBy(op => op.MarkId!)
                .Where(group => group.All(op =>
                    _opsById!.GetValueOrDefault(op.MarkId!)?.Payload["rederived"] is not null))
                .SelectMany(group => group)
                .ToList();
            restated.AddRange(held);
            // The change itself closes only when it has hits and all of them are held; a change
            // with no hits is never added.
            if (held.Count > 0 && held.Count == hit.Count) restated.Add(entry);
        }
        return restated;
    }

    /// <summary>The current stored debt, read once.</summary>
    private List<Owed> DerivedCarry() => OwedCache ??= ReadOwed();

    /// <summary>
    /// The document versions a run could not yet rebase, together with every reference a running
    /// derivation is reading.
    /// </summary>
    public IReadOnlyCollection<DocumentVersionRef> Rederiving()
    {
        var out_ = new List<DocumentVersionRef>();
        // The two sources are concatenated without removing duplicates.
        out_.AddRange(ReadOwed().Select(o => new DocumentVersionRef(o.DocumentId, o.To)));
        out_.AddRange(RederivingRefs.Values);
        return new ag<DocumentVersionRef>(out_);
    }

    private List<Owed> ReadOwed()
    {
        var json = _session.Unrevised("rederiveOwed");
        // A missing record and a JSON null both read as an empty debt.
        return json is null
            ? new List<Owed>()
            : JsonSerializer.Deserialize<List<Owed>>(json, SnapshotJson.Options) ?? new List<Owed>();
    }

    /// <summary>Commit the recorded carry debt, as its own unrevised record; writes only when a replay changed it.</summary>
    private void CommitOwed()
    {
        if (OwedChanged && OwedCache is not null) _session.WriteUnrevised("rederiveOwed",
            JsonSerializer.Serialize(OwedCache, SnapshotJson.Options));
        // The flag is cleared even when nothing was cached and so nothing was written.
        OwedChanged = false;
    }

    /// <summary>A document's content hash at one version, for the availability check; null when the version is not recorded.</summary>
    private string? CurrentHashOf(string documentId, int version)
    {
        var doc = MatterJson.Doc(Snapshot, documentId);
        var v = doc is null ? null : MatterJson.Objects(doc, "versions")
            .FirstOrDefault(x => MatterJson.Int(x, "version") == version);
        return v is null ? null : MatterJson.ContentHash(v);
    }

    /// <summary>
    /// A document's marks between a rendered and a target version, together with the searches to run:
    /// the requests of the runs they came from, and one for the matter's terms and default set.
    /// </summary>
    private PreparedCarry Prepare(string documentId, int rendered, int target)
    {
        var search = new List<CarriedUnit>();
        // The requests of the runs the walked changes came from, each run once.
        var dispatched = new Dictionary<string, FindRequestDto>(StringComparer.Ordinal);
        var usageByMark = MarkUsage();
        var tried = new Dictionary<string, bool>(StringComparer.Ordinal);
        foreach (var change in ChangesOf(documentId, rendered))
        {
            var matchOp = change.GroupId is null ? null : _opsById!.GetValueOrDefault(change.GroupId);
            // A change rederived from this same target is skipped so that its carry is not applied
            // twice.
            var cordoned = (int?)matchOp?.Payload["rederived"]?["from"] == target;
            // An edit that was rederived against the target, or last withdrawn, settles nothing here.
            if (cordoned || change.History is { Count: >= 1 } history && history[^1]?.Transition == "withdrawn") continue;
            var recordedAnchors = LyNARFCFH3(change);
            var restate = MarkEntriesById!.GetValueOrDefault(change.MarkId).Body()!;
            var (criterionText, nameOf) = CriterionOf(restate);
            var stateOf = State(change);
            // Without a stored hitKey the change's own id keys the hit.
            var hitKey = MatterJson.Str(change.Payload, "hitKey") ?? change.Id;
            var hit = new FindHit(
                hitKey,
                documentId,
                rendered,
                MatterJson.Str(restate, "criterion") ?? "",
                change.Origin,
                change.Summary,
                InfoOf(change.MarkId)?.OcrConfidence,
                recordedAnchors.Select(anchor => (anchor.Start, anchor.Restated)).ToList())
            {
                // Covers merges the restatement's own entries with the mark's recorded usage, each
                // value once, compared ordinally.
                Covers = Covers(restate)
                    .Concat(usageByMark.GetValueOrDefault(change.MarkId) ?? [])
                    .Distinct(StringComparer.Ordinal)
                    .ToList(),
                Position = MatterJson.Str(restate, "position") is { } p
                    ? ViewJson.Enum<HitPosition>(p) : default,
                Text = MatterJson.Str(restate, "text") ?? "",
                Group = GroupOf(restate),
            };
            search.Add(new CarriedUnit(
                hit, stateOf, recordedAnchors.Where(anchor => State(anchor) == stateOf)
                    .Select(anchor => anchor.Start).ToList(),
                matchOp?.Payload["run"] is not null || matchOp?.Payload["rederived"] is not null,
                criterionText, nameOf));
            // Dispatch runs after the hit is queued; a change with no group passes null and
            // records nothing.
            Dispatch(matchOp);
        }
        // Runs that no walked change reached still add their request, so every stored run is
        // searched.
        foreach (var op in _log.Where(Undispatched)) Dispatch(op);
        var terms = MatterJson.Objects(Snapshot, "terms")
            .Where(t => MatterJson.Bool(t, "hit") == true).ToList();
        var customTerms = terms.Where(t => MatterJson.Bool(t, "built-in") != true)
            .Select(t => MatterJson.Str(t, "pattern")!).ToList();
        var patterns = BindSettingsStore.FindPatternsOf(Options.Settings);
        var matterDefault = MatterJson.Str(Snapshot, "defaultRedactionSetId") ?? "";
        var setPatterns = patterns.Catalogue.Where(p => p.Set == matterDefault).ToList();
        var haveSet = setPatterns.Count > 0;
        // Known names are used only when the matter's default set has patterns.
        var liveTerms = haveSet ? KnownNames().Where(t => t.Is).ToList() : new List<NameTerm>();
        var descriptors = new FindRequestDto
        {
            PatternIds = haveSet
                ? setPatterns.Select(p => p.Id).ToList()
                : Array.Empty<string>(),
            Terms = Array.Empty<string>(),
            WholeWord = true,
            MatchCase = false,
            MatterTerms = terms.Select(t => MatterJson.Str(t, "pattern")!)
                .Where(criterion => !ScannerTerms(criterion).Any()).ToList(),
            Reach = new ReachDocuments { DocumentIds = new[] { documentId } },
            RedactionSetId = matterDefault,
            ReasonCode = search.FirstOrDefault()?.ReasonCode ?? BuiltIns.ReasonCodes[0].Id,
        };
        var verdicts = terms
            .Where(t => MatterJson.Str(t, "id") is not null)
            .GroupBy(t => MatterJson.Str(t, "id")!, StringComparer.Ordinal)
            .ToDictionary(g => g.Key, g => BridgeBindings.VerdictOf(g.First()), StringComparer.Ordinal);
        var baseRef = new DocumentVersionRef(documentId, rendered);
        var targetRef = new DocumentVersionRef(documentId, target);
        var requests = new List<(FindRequestDto Request, CompiledQuery? Prepared)>();
        // A run's request whose document reach names other documents is dropped; requests of any
        // other reach kind are kept.
        requests.AddRange(dispatched.Values
            .Select(request => request.Reach is ReachDocuments reach && !reach.DocumentIds.Contains(documentId)
                ? null : request)
            .OfType<FindRequestDto>()
            .Select(request => (request, QueryCompiler.Compile(request, patterns, customTerms, liveTerms))));
        // The matter-wide request always comes last.
        requests.Add((descriptors, QueryCompiler.Compile(descriptors, patterns, customTerms, liveTerms)));
        var prepared = new PreparedCarry(
            baseRef, targetRef, requests, descriptors, verdicts,
            search, CurrentHashOf(documentId, rendered), CurrentHashOf(documentId, target));
        // Name suggestions are scanned only with a default set, a scanner, and suggestions switched on.
        if (haveSet && Options.Pii is { } scannerOf && ScansSuggestions(documentId))
        {
            var doc = MatterJson.Doc(Snapshot, documentId);
            prepared.NameScan = new(
                scannerOf,
                TermPatterns(),
                liveTerms,
                (doc is null ? null : MatterJson.Str(doc, "title")) ?? "",
                patterns,
                customTerms,
                setPatterns.Select(p => p.Id).ToList(),
                Options.People?.Others(LibraryTips(),
                    new HashSet<string>(StringComparer.Ordinal) { documentId })
                ?? Array.Empty<ScannedDocument>(),
                Options.People);
        }
        else
        {
            prepared.NameScan = null;
        }
        return prepared;

        // Record a run's request once, keyed by the run.
        void Dispatch(Op? run)
        {
            // The run is recorded as tried before its payload is read, so a run without a usable
            // request is not read again.
            if (run is null || !tried.TryAdd(run.Id, true)) return;
            if (run.Payload["run"]?.Deserialize<FindRequestDto>(SnapshotJson.Options) is { } request)
                dispatched[run.Id] = request;
        }

        bool Undispatched(Op op) => op.Payload["run"] is not null && !tried.ContainsKey(op.Id);
    }

    private List<DocumentVersionRef> LibraryTips() =>
        [.. MatterJson.Objects(Snapshot, "library")
            .Select(entry => new DocumentVersionRef(
                MatterJson.Str(entry, "documentId")!, MatterJson.Int(entry, "tipVersion")!.Value))];

    private HashSet<string> TermPatterns() => MatterJson.Objects(Snapshot, "terms")
        .Where(t => MatterJson.Bool(t, "hit") == true)
        .Select(t => MatterJson.Str(t, "pattern")!)
        .ToHashSet(StringComparer.Ordinal);

    private bool ScansSuggestions(string documentId)
    {
        // Only an explicit false turns suggestions off; with no settings, scanning goes ahead.
        if (Options.Settings?.SuggestionsEnabled == false) return false;
        var bundles = MatterJson.Objects(Snapshot, "bundles")
            .Where(b => MatterJson.Str(b, "source.targetId") == documentId).ToList();
        // With no bundles aimed at this document the scan goes ahead; otherwise at least one
        // bundle's verdict must resolve to a known identity, and with no People service none does.
        return bundles.Count == 0 || bundles.Any(b => Options.People?.IdentityOf(BridgeBindings.VerdictOf(b)) is not null);
    }
}
