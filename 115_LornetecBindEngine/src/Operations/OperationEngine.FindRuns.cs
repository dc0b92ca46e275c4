/*
 * Commits batches of operations and compares new find hits with marks already in the log.
 * FinishCommit runs Flush in one session transaction, then starts background alignment and text
 * placement and reports the change. Hits flow through NewHits, which collects log entries for the
 * same document versions and uses MatchSegments, SameMark, SameAudiences and RectWithin to decide
 * whether every segment of a hit is already marked; Held builds on that. WithdrawalStamp and
 * WithdrawnAt are a shared counter and table: MarkWithdrawn stamps names, RunStart reads the
 * counter before a run, and LessWithdrawnSince removes names withdrawn after that reading.
 */
global using Lornetec.Bind.Engine;
global using Lornetec.Bind.Engine.Matter;
global using Lornetec.Bind.Types;
global using Lornetec.Bind.Engine.Operations;
global using Lornetec.CompareRunner.Supervision;
global using Lornetec.Bind.Text;
global using System;
global using System.Buffers.Binary;
global using System.Collections.Generic;
global using System.Globalization;
global using System.Text;
global using System.Buffers;
global using System.Linq;
global using System.Text.Encodings.Web;
global using System.Text.Json;
global using System.Text.Json.Nodes;
global using Microsoft.Data.Sqlite;
global using Lornetec.Bind.Engine.Views;
namespace Lornetec.Bind.Engine.Operations;

sealed partial class OperationEngine : IUndoQuery, IViewLog
{
    /// <summary>
    /// Returns null when no live mark info is stored under the id.
    /// </summary>
    public MarkInfo? InfoOf(string markId) => _liveMarkInfo.GetValueOrDefault(markId);

    MatterChangedDto FinishCommit(List<Op> ops)
    {
        // A failed transaction leaves AppliedRevision at -1 and rethrows, so background work below
        // is never started for an uncommitted batch.
        try { _session.Transact(Flush); }
        catch { AppliedRevision = -1;
            throw; }
        // Any removed op also forces -1, so AppliedRevision holds a real session revision only
        // when the whole batch applied.
        AppliedRevision = RemovedOps.Count > 0 ? -1 : _session.Revision;
        // Rejected or expired ops are not queued for carry alignment.
        if (Options.Aligner != null)
            QueueCarryAlignments(ops.Where(o => State(o) is not ("rejected" or "expired")));
        // Queued requests and pending text tasks are each handed to Options.Background once and
        // then cleared, so a later commit does not start them again.
        foreach (var request in _alignRequests)
            Options.Background(AlignCarryAsync(Options.Aligner!, request));
        _alignRequests.Clear();
        foreach (var (key, bundleId, task) in PendingTextTasks)
            Options.Background(PlaceWhenDone(key, bundleId, task, false, true));
        PendingTextTasks.Clear();
        // UnlockChanged fires only when both the document and the op's version are found in the
        // snapshot.
        foreach (var change in ops.Where(static o => o.A5lRJ57dU9e() is ("lockIfUnchangedFor" or "lockAt")))
        {
            var matter = MatterJson.Doc(Snapshot, change.DocumentId);
            var version = matter == null ? null : MatterJson.Objects(matter, "versions").FirstOrDefault(v => v["versionId"]?.GetValue<string>() == change.VersionId());
            if (version != null)
                Options.UnlockChanged?.Invoke(_session, change.DocumentId, matter!, version);
        }
        // The result is built after the transaction, so it carries the committed session revision.
        var result = Views.MatterChanges.Of((int) _session.Revision, ops.Select(ChangeOf).ToList());
        Options.Changed?.Invoke(_session, result);
        return result;
    }

    /// <summary>
    /// Callers read this before a find run and later pass it as `since` to LessWithdrawnSince.
    /// </summary>
    public long RunStart => WithdrawalStamp;

    public (OperationResultDto Dto, IReadOnlySet<string> Settled) SubmitFindGroup(FindRunDto run, string origin, JsonObject? reach, IReadOnlyList<DocumentVersionRef> searched, IReadOnlyList<FindHit> hits)
    {
        // A document counts as settled only if a searched ref or a hit gives it a non-null
        // SourceVersion; hits on other documents are not recorded.
        var settled = searched.Concat(hits.Select(static h => new DocumentVersionRef(h.DocumentId, h.SourceVersion))).Distinct().Where(d => d.SourceVersion != null).Select(static d => d.DocumentId).ToHashSet(StringComparer.Ordinal);
        return (RecordFindRun(run, origin, reach, [.. hits.Where(h => settled.Contains(h.DocumentId))]), settled);
    }

    OperationResultDto RecordFindRun(FindRunDto run, string origin, JsonObject? reach, IReadOnlyList<FindHit> hits)
    {
        return lI8sgiqEg0(() =>
        {
            var (payload, tid, operation, fingerprintString, fingerprint) = Lgm8Iacc3v(run, origin, reach);
            LJHhX8g9LQP(hits);
            return VDZQJEkdT3b("terminal", fingerprint, payload);
        });
    }

    public IReadOnlyList<FindRunDto> FindRuns() => _findRuns;

    public IReadOnlySet<string> Held(IReadOnlyList<FindHit> hits)
    {
        // A criterion is held only when every hit carrying it matches existing marks; if criterion
        // "A" has two hits and one is new, "A" is not held.
        var unheld = NewHits(hits, out _).Select(static h => h.Criterion).ToHashSet(StringComparer.Ordinal);
        return hits.Select(static h => h.Criterion).Where(n => !unheld.Contains(n)).ToHashSet(StringComparer.Ordinal);
    }

    /// <summary>
    /// Returns the hits that are not already fully marked; for the others, `claimed` maps HitKey to
    /// the matched mark ids that are not keys of an active cover.
    /// </summary>
    List<FindHit> NewHits(IReadOnlyList<FindHit> hits, out Dictionary<string, List<string>> claimed)
    {
        var versions = hits.Select(static h => (h.DocumentId, h.SourceVersion)).ToHashSet();
        var candidates = _log.Where(o => o.SourceVersion is { } version && versions.Contains((o.DocumentId, version)))
            .Select(static o => (Op: o, Hit: o.Payload["hit"] as JsonObject))
            .Where(static p => p.Hit != null)
            .Select(static p => new HitCandidate(p.Op, p.Hit!, (int?) p.Hit!["segment"], p.Hit!["rects"] ?? new JsonArray()))
            .ToList();
        // Amended candidates are dropped only when they carry a segment; candidates without a
        // segment stay in the pool either way.
        var live = candidates.Where(static c => !WasAmended(c.Op())).ToList();
        var pool = live.Where(c => c.Segment() != null).Concat(candidates.Where(static c => c.Segment() == null)).ToList();
        var covers = ActiveCovers();
        var marks = new Dictionary<string, List<string>>(StringComparer.Ordinal);
        claimed = marks;
        return hits.Where(h =>
        {
            var matched = MatchSegments(h, pool);
            if (matched == null) return true;
            // A payload with no markId contributes an empty string.
            marks[h.HitKey] = [.. matched.Select(static m => MatterJson.Str(m, "markId") ?? "").Where(id => !covers.ContainsKey(id))];
            return false;
        }).ToList();
    }

    /// <summary>
    /// Every identifying field must agree, stored text is compared only when it is non-empty, and
    /// the hit's rects must serialize exactly like the payload's own rects.
    /// </summary>
    static bool SameMark(FindHit hit, int segment, HitCandidate candidate)
    {
        if (candidate.Op().DocumentId != hit.DocumentId || candidate.Op().SourceVersion != hit.SourceVersion
            || candidate.Segment() != segment || MatterJson.Str(candidate.Hit(), "criterion") != hit.Criterion
            || MatterJson.Str(candidate.Op().Payload, "hitKey") != hit.HitKey)
            return false;
        var text = MatterJson.Str(candidate.Hit(), "text");
        if (!string.IsNullOrEmpty(text) && text != hit.Text) return false;
        if (WasAmended(candidate.Op())) return false;
        // Comparing JSON text means a difference in number formatting or property order counts as
        // a mismatch.
        return candidate.Rects().ToJsonString() == candidate.Op().Payload["rects"]?.ToJsonString();
    }

    /// <summary>
    /// Returns null as soon as one segment finds no candidate, otherwise every matched payload from
    /// all segments, which may include several per segment.
    /// </summary>
    List<JsonObject>? MatchSegments(FindHit hit, IReadOnlyList<HitCandidate> candidates)
    {
        var matched = new List<JsonObject>();
        foreach (var (segment, json) in hit.Segments)
        {
            var redactionSetId = MatterJson.Str(json, "redactionSetId");
            var reasonCode = MatterJson.Str(json, "reasonCode");
            var rects = Rects(json["rects"]);
            // Each candidate rect must fit inside some rect of the incoming segment, so a
            // candidate covering less area still matches.
            var found = candidates.Where(c => SameMark(hit, segment, c)
                    && MatterJson.Str(c.Hit(), "reasonCode") == reasonCode
                    && SameAudiences(MatterJson.Str(c.Hit(), "redactionSetId"), redactionSetId)
                    && Rects(c.Rects()).All(r => rects.Any(o => RectWithin(r, o))))
                .Select(static c => c.Op().Payload).ToList();
            if (found.Count == 0)
                return null;
            matched.AddRange(found);
        }
        return matched;
    }

    bool SameAudiences(string? first, string? second)
    {
        var tiers = MatterJson.Objects(Snapshot["audienceList"], "tiers").Select(static t => MatterJson.Str(t, "audienceId")).ToList();
        JsonObject? Visibility(string? id) => MatterJson.Objects(Snapshot, "redactionSets").FirstOrDefault(s => MatterJson.Str(s, "redactionSetId") == id)?["audiences"] as JsonObject;
        var firstAudiences = Visibility(first);
        var secondAudiences = Visibility(second);
        // Audiences with a null id are skipped; if neither set id is found, both lookups are null
        // and the sets compare as equal.
        return tiers.Concat(MatterJson.Objects(Snapshot, "customAudiences").Select(static a => MatterJson.Str(a, "audienceId")))
            .All(audience => audience == null || firstAudiences?[audience]?.ToJsonString() == secondAudiences?[audience]?.ToJsonString());
    }

    /// <summary>
    /// Tolerance is 0.01 on each edge: inner (10,10,5,5) lies within outer (10.005,10,5,5), since
    /// 10 ≥ 9.995 and 15 ≤ 15.015.
    /// </summary>
    static bool RectWithin((double X, double Y, double W, double H) inner, (double X, double Y, double W, double H) outer) =>
        inner.X >= outer.X - 0.01 && inner.Y >= outer.Y - 0.01 && inner.X + inner.W <= outer.X + outer.W + 0.01 && inner.Y + inner.H <= outer.Y + outer.H + 0.01;

    /// <summary>
    /// A null node yields an empty list; each entry needs x, y, width and height.
    /// </summary>
    static List<(double X, double Y, double W, double H)> Rects(JsonNode? rects) =>
        (rects?.AsArray().Select(static r => (Number(r!["x"]!), Number(r["y"]!), Number(r["width"]!), Number(r["height"]!))) ?? []).ToList();

    /// <summary>
    /// Parses the node's JSON text, so the value must be a JSON number; a quoted string fails to
    /// parse.
    /// </summary>
    static double Number(JsonNode node) => double.Parse(node.ToJsonString(), CultureInfo.InvariantCulture);

    static IEnumerable<string> Covers(JsonObject json) => json["covers"]?.AsArray().Select(static n => n!.GetValue<string>()) ?? [];

    /// <summary>
    /// Merges the cover maps of pending or applied ops, appending ids per mark id without removing
    /// duplicates.
    /// </summary>
    Dictionary<string, List<string>> ActiveCovers()
    {
        var covers = new Dictionary<string, List<string>>(StringComparer.Ordinal);
        foreach (var op in _log.Where(static o => o.Payload["covers"] is JsonObject))
        {
            if (State(op) is not ("pending" or "applied")) continue;
            foreach (var (markId, ids) in op.Payload["covers"]!.AsObject())
            {
                if (!covers.TryGetValue(markId, out var list))
                    list = covers[markId] = [];
                list.AddRange(ids!.AsArray().Select(static n => n!.GetValue<string>()));
            }
        }
        return covers;
    }

    /// <summary>
    /// Empty or default fields are left out; a missing text later makes SameMark skip its text
    /// check.
    /// </summary>
    static void WriteHit(JsonObject json, FindHit hit)
    {
        json["criterion"] = hit.Criterion;
        if (hit.Position != default)
            json["position"] = ViewJson.Name(hit.Position);
        if (hit.Text.Length > 0)
            json["text"] = hit.Text;
        if (hit.Covers.Count > 0)
            json["covers"] = new JsonArray(hit.Covers.Select(static c => (JsonNode?) c).ToArray());
        if (hit.Group is not null)
            json["group"] = MatterJson.Node(hit.Group);
    }

    void MarkWithdrawn(IEnumerable<string> names, string bundleId)
    {
        // One stamp is shared by every name in the call; a later withdrawal of the same name and
        // bundle overwrites the earlier stamp.
        var stamp = ++WithdrawalStamp;
        foreach (var name in names)
            WithdrawnAt[(name, bundleId)] = stamp;
    }

    public (FindRequestDto Request, IReadOnlyList<FindHit> Hits) LessWithdrawnSince(long since, FindRequestDto request, IReadOnlyList<FindHit> hits)
    {
        // Reaches that are neither a bundle nor a section give a null scope, which matches only
        // entries withdrawn with a null bundle id.
        var scopeId = request.Reach is ReachBundle bundle ? bundle.BundleId : (request.Reach as ReachSection)?.BundleId;
        var held = WithdrawnAt.Where(e => e.Value > since && StringComparer.Ordinal.Equals(e.Key.BundleId, scopeId)).Select(static e => e.Key.Name).ToHashSet(StringComparer.Ordinal);
        // With nothing withdrawn since the run started, the request and hits are returned
        // unchanged and PatternIds are not unaliased.
        if (held.Count == 0) return (request, hits);
        // Withdrawn names are removed from all three name lists; PatternIds are unaliased first so
        // an alias cannot keep a withdrawn pattern.
        var lessRequest = request with { PatternIds = [.. SuggestCoverage.Unalias(request.PatternIds).Where(n => !held.Contains(n))], Terms = [.. request.Terms.Where(n => !held.Contains(n))], MatterTerms = [.. request.MatterTerms.Where(n => !held.Contains(n))], };
        var names = lessRequest.PatternIds.Concat(lessRequest.Terms).Concat(lessRequest.MatterTerms).Select(static n => n).ToHashSet(StringComparer.Ordinal);
        // Only hits whose Name remains in the reduced request are kept, including those dropped
        // for not being requested at all.
        return (lessRequest, [.. hits.Where(h => names.Contains(h.Name))]);
    }
}
