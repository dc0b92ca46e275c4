/*
 * Stages the search hits re-derived for a new document version as redaction ops.
 * StageRederivedHits checks each hit decision's segments against the ungrouped redactRects ops
 * already in the log and against segments claimed earlier in the same pass. It drops any request
 * that a segment refusal rejects, then lets KeepRefusedCoverage filter the remainder by overlap.
 * The survivors become page ops under one group op, and each is recorded as staged. Mark info,
 * find runs and OpenBatches are updated in the same pass. ApprovedBundleTests separately reads
 * bundle and approved-test pairs from the snapshot.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Lornetec.Bind.Engine.Views;
using Lornetec.Bind.Text;
using Lornetec.Bind.Types;
using Lornetec.CompareRunner.Supervision;

namespace Lornetec.Bind.Engine.Operations;

internal sealed partial class OperationEngine : IViewLog, IUndoQuery
{
    /// Stages the re-derived hits of a new document version as redaction marks under one group.
    /// Hits on rectangles that already carry a mark are not staged again; a pending mark there
    /// keeps the request's previous decision. Returns the group and every mark it touched.
    private List<Op> StageRederivedHits(PreparedCarry input, string groupId, IReadOnlyList<HitDecision> requests,
        long tx, HashSet<string> names)
    {
        var documentId = input.Target().DocumentId;
        var sourceVersion = input.Target().SourceVersion;
        // Keys are page plus rectangles, and only the first matching op per key is kept. A null
        // value means a fresh segment in this pass has already claimed the key.
        var groups = _log
            .Where(op => op.GroupId == null && op.Kind == "redactRects" && op.DocumentId == documentId)
            .GroupBy(op => RectsKey(op.Page, op.Payload["rects"]), StringComparer.Ordinal)
            .ToDictionary(g => g.Key, g => (Op?)g.First(), StringComparer.Ordinal);
        var staged = new HashSet<string>(StringComparer.Ordinal);
        var staging = new List<(HitDecision Request, List<(int, JsonObject)> Segments)>();
        var gushSet = new List<Op>();
        var carry = new MarkCarry { FromVersion = input.Base().SourceVersion, Match = MarkCarryMatch.Exact, Quality = 1.0, PlacedBy = MarkCarryPlacedBy.Retarget };
        var matterCovered = requests.Where(r => r.CarriedExact())
            .SelectMany(r => r.Hit().Covers.Prepend(r.Hit().Criterion)).ToHashSet(StringComparer.Ordinal);
        foreach (var model in requests)
        {
            // A request whose previous decision is Replaced is examined even when one of its
            // rectangles is already in names.
            if (model.Previous is not { State: PreviousKind.Replaced } &&
                model.Hit().Segments.Any(s => names.Contains(RectsKey(s.Item1, s.Item2["rects"]))))
                continue; // already staged or revoked this run
            var fresh = new List<(int, JsonObject)>();
            foreach (var (page, payload) in model.Hit().Segments)
            {
                var existingKey = RectsKey(page, payload["rects"]);
                if (!groups.TryGetValue(existingKey, out var existing))
                {
                    // Claiming the key here makes a later request with the same rectangles reach
                    // the null branch below, so those rectangles are staged once.
                    groups[existingKey] = null;
                    fresh.Add((page, payload));
                    continue;
                }
                // The rectangles were claimed earlier in this loop, so this request gets no
                // segment here.
                if (existing is null)
                    continue;
                // The request's previous decision is stored only on a pending existing mark whose
                // info has no previous decision yet. As a result, the first request to reach that
                // mark sets it.
                if (existing.MarkId is { } pid && model.Previous is not null && State(existing) == "pending")
                {
                    if (InfoOf(pid)?.Previous is null)
                        _liveMarkInfo[pid] = (InfoOf(pid) ?? new MarkInfo((PreviousDecisionDto?)null)) with { Previous = model.Previous };
                    // Existing marks touched here go into gushSet, which is returned even when
                    // nothing new is staged.
                    if (model.CarriedExact() && yqK6OkBFsb(existing) &&
                        MarkEntriesById.GetValueOrDefault(pid)?.Body().Str("criterion") == model.Hit().Criterion)
                    {
                        J2OfmX7pX3E(existing, model);
                        gushSet.Add(existing);
                    }
                }
            }
            // A request with no fresh segments is skipped, and so is a second request with an
            // already-seen HitKey.
            if (fresh.Count == 0 || !staged.Add(model.Hit().HitKey))
                continue;
            // The first refusal among the fresh segments drops the whole request, leaving only a
            // trace warning.
            if (fresh.Select(s => SegmentRefusal(model, s)).FirstOrDefault(r => r is not null) is { } refusal)
                Trace.TraceWarning($"bind: re-derived hit {model.Hit().HitKey} on {documentId} v{sourceVersion} refused {refusal.ReasonKey}");
            else
                staging.Add((model, fresh));
        }
        staging = KeepRefusedCoverage(input, staging);
        // With nothing staged and no unscanned names, no group op is created and only touched
        // existing marks (possibly none) are returned.
        if (staging.Count == 0 && input.NamesNotScanned().Count == 0)
            return gushSet;
        // The "suggestedTerm" origin applies only when the group exists solely to report unscanned
        // names.
        var assembly = new Op { Id = groupId, Scope = "matter", Kind = "group",
            Origin = staging.Count > 0 ? staging[0].Request.Hit().Origin : "suggestedTerm",
            Payload = new() { ["of"] = "redactRects", ["rederived"] = new JsonObject { ["from"] = input.Base().SourceVersion, ["runs"] =
                new JsonArray([.. input.Requests.Where(run => matterCovered.Contains(run.Item2.Criterion)).Select(run => MatterJson.Node(run.Item1))]) } },
            Reach = new() { ["kind"] = "documents", ["documentIds"] = new JsonArray(documentId) } };
        if (input.NamesNotScanned().Count > 0)
            assembly.Payload["namesNotScanned"] = MatterJson.Node(input.NamesNotScanned());
        // The group is recorded and listed before its members, so it is always the first element
        // of the result.
        RecordTransition(assembly, tx, "staged", null);
        var members = new List<Op> { assembly };
        members.AddRange(gushSet);
        if (staging.Count == 0)
            return members;
        foreach (var (request, segments) in staging)
        {
            foreach (var (page, payload) in segments)
            {
                // The clone keeps the request's own payload unchanged when hitKey is added.
                var engagement = (JsonObject)payload.DeepClone();
                engagement["hitKey"] = request.Hit().HitKey;
                var op = new Op { Id = NewId("op"), Scope = "page", DocumentId = documentId, SourceVersion = sourceVersion,
                    Page = page, Kind = "redactRects", Payload = engagement, Origin = request.Hit().Origin, GroupId = groupId, Summary = request.Hit().Snippet };
                // Coverage-carried hits get a Coverage match without a quality value.
                // Exact-carried hits share the Retarget carry with quality 1.0, and all other hits
                // carry nothing.
                RecordTransition(op, tx, "staged", request.CarriedByCoverage()
                    ? new JsonObject { ["carried"] = CarryToNode(new MarkCarry { FromVersion = input.Base().SourceVersion, Match = MarkCarryMatch.Coverage }) }
                    : request.CarriedExact() ? new JsonObject { ["carried"] = CarryToNode(carry) } : null);
                WriteHit(MarkEntriesById[op.MarkId].Body(), request.Hit());
                // Any earlier info for this mark id is replaced by the request's previous decision
                // plus the hit's OCR confidence.
                _liveMarkInfo[op.MarkId] = new(request.Previous) { OcrConfidence = request.Hit().OcrConfidence };
                if (request.CarriedExact())
                    J2OfmX7pX3E(op, request);
                // Each staged op's chain key is removed from OpenBatches, and the "matter" entry
                // follows once all members are built.
                _ = OpenBatches.Remove(op.ChainKey);
                members.Add(op);
            }
        }
        // The find run lists the distinct snippets of the staged requests and the clock time as
        // ISO text, with tx narrowed to int.
        _findRuns.Add(new FindRunDto { GroupId = groupId, Terms = new ag<string>(staging.Select(i => i.Request.Hit().Snippet).Distinct().ToList()), At = MatterJson.IsoNow(Options.Clock.UtcNow), Tx = (int)tx,
            Request = input.MatterRequest() });
        _ = OpenBatches.Remove("matter");
        return members;
    }

    /// Each staged request's criteria are recorded against the staged requests whose hits
    /// overlap its own on the same page; a request stays staged only when every criterion
    /// recorded against it was refused.
    private List<(HitDecision Request, List<(int, JsonObject)> Segments)> KeepRefusedCoverage(PreparedCarry input,
        List<(HitDecision Request, List<(int, JsonObject)> Segments)> staging)
    {
        // These identifiers are the criteria counted as refused in the check below.
        var refused = input.Units().Select(r => r.XO9WQu4qUa2p).ToHashSet(StringComparer.Ordinal);
        // For each staged entry, this lists the indexes of the other entries that have a rectangle
        // overlapping one of its rectangles on the same page. The cost is quadratic in the staged
        // count.
        var overlapping = staging.Select((item, k) => Enumerable.Range(0, staging.Count)
            .Where(l => l != k && staging[l].Segments.Any(other => item.Segments.Any(s => s.Item1 == other.Item1 &&
                s.Item2["rects"]!.AsArray().Any(r => OverlapsAny((JsonObject)r!, other.Item2["rects"])))))
            .ToList()).ToList();
        // For example, suppose A has criterion x, and B has criterion y and covers z, and they
        // overlap. Then uncoveredBy[B] is {x} and uncoveredBy[A] is {y, z}, with any criterion
        // equal to the target's own skipped.
        var uncoveredBy = staging.Select(_ => new List<string>()).ToList();
        for (var st = 0; st < staging.Count; st++)
            foreach (var l in overlapping[st])
                foreach (var covered in staging[st].Request.Hit().Covers.Prepend(staging[st].Request.Hit().Criterion))
                    if (covered != staging[l].Request.Hit().Criterion && !uncoveredBy[l].Contains(covered, StringComparer.Ordinal))
                        uncoveredBy[l].Add(covered);
        // Given refused = {x}, B stays, and A stays only if y and z are also refused. An entry
        // with no overlaps has an empty list and always stays.
        return staging.Select((item, k) => (item, k)).Where(staged => uncoveredBy[staged.k].All(refused.Contains)).Select(staged => staged.item).ToList();
    }

    /// The (bundle, approved test) pairs of the snapshot's bundles.
    private HashSet<(string BundleId, string TestId)> ApprovedBundleTests()
    {
        var work = new HashSet<(string BundleId, string TestId)>();
        // Bundles without an approvedTestId contribute nothing, and duplicate pairs collapse in
        // the set.
        foreach (var (bundleId, testId) in MatterJson.Objects(Snapshot, "bundles").SelectMany(b => b.Str("approvedTestId") is { } t ? [(b.Str("id")!, t)] : Array.Empty<(string, string)>()))
            _ = work.Add((bundleId, testId));
        return work;
    }
}
