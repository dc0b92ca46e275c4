/*
 * Gathers confirmed names from the operation log, and maps search hits on a new document version
 * to decisions carried over from an earlier version. KnownNames filters the log and reads name
 * JSON into deduplicated terms. CompileWithCarry loads pages, calls Compile without a carry,
 * aligns the old and new pages, then calls Compile again with that alignment. MatchHits links each
 * found hit to an earlier unit through carry hints, and WithDecision marks that unit's segments
 * superseded. Units still named by a request but claimed by no hit are appended as remaining
 * decisions, ordered by index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Lornetec.Bind.Text;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Operations;

internal sealed partial class OperationEngine
{
    /// <summary>
    /// Keeps confirm ops and confirmed manual matches whose key is not discarded. Projected-version
    /// ops read their template through _store first; the others use the template directly. Nodes
    /// that are null or lack "id" are skipped, and DistinctBy keeps the first log entry for each
    /// ordinal key.
    /// </summary>
    internal IReadOnlyList<NameTerm> KnownNames() {
        var discarded = DiscardedNameKeys();
        var values = new List<NameTerm>();
        values.AddRange(_log.Where(op => (op is ConfirmOp or ManualMatchOp { Kind: MatchKind.Confirmed }) &&
                !discarded.Contains(NameKey(op.UniTemplate()))).Select(
                op => op.Version == ResultVersionKind.Projected ? _store(op.SourceTemplate()).StringNode() : op.SourceTemplate().StringNode()).Where(
                name => name is not null && name["id"] is not null).Select(name => new NameTerm {
            Key = TextKeys.FromCanonical(CanonicalName((string)name["name"]!)), Canonical = CanonicalName((string)name["name"]!), Group = Group(name),
            Group2 = name["groups"] is JsonArray groups && groups.Count > 0
                    && TryString(groups[0], out _)
                    ? MatterJson.Read<NameGroupRef>(groups[0]!)
                    : null
        }).DistinctBy(v => v.Key, StringComparer.Ordinal));
        return values;
    }

    /// <summary>
    /// Returns null when "group" is missing or JSON null; otherwise MatterJson.Read deserializes
    /// it.
    /// </summary>
    private static NameGroupRef? Group(JsonObject value) {
        var group = value["group"];
        return group is null ? null : MatterJson.Read<NameGroupRef>(group);
    }

    /// <summary>
    /// Filters the log by both key and index; evaluation is deferred until enumerated.
    /// </summary>
    private IEnumerable<Op> Same(string key, int ix) => _log.Where(o => o.Key == key && o.Index == ix);
    /// <summary>
    /// The first Compile gets a null carry, and Align receives its updated input. The result pairs
    /// the second, carry-aware compile with the current pages.
    /// </summary>
    private static async ValueTask<CarryRun> CompileWithCarry(IPageTextSource text, ICarryAligner aligner, PreparedCarry input) {
        var pages = await Pages(text, input.f7_, input.H_);
        input = await Compile(text, input, null, pages);
        var oldPages = await OldPages(text, input.f7_, input.H_);
        var carry = await Align(aligner, input, oldPages, pages);
        return new(await Compile(text, input, carry, pages), pages);
    }
    private static async ValueTask<PreparedCarry> CompileFresh(IPageTextSource text, PreparedCarry input, IReadOnlyList<PageText> pages)
        => await Compile(text, input, null, pages);
    /// <summary>
    /// Old pages come from n's version and its record hash, and alignment uses the Default aligner.
    /// </summary>
    private static async ValueTask<PreparedCarry> CompileFromPrevious(IPageTextSource text, PreparedCarry input, n1pI9BftseBOrMVC3AC2 n, IReadOnlyList<PageText> pages) {
        var oldPages = await OldPages(text, n.GPefFU37jyd, n.Record.SourceSha256);
        return await Compile(text, input, await Align(FxAVjBwFIrqENzyg5xv6.Default, input, oldPages, pages), pages);
    }
    private static async ValueTask<IReadOnlyList<PageText>> Pages(IPageTextSource text, DocumentVersionRef version, string sha256)
        => await text.Pages(version, sha256);
    private static async ValueTask<IReadOnlyList<PageText>> OldPages(IPageTextSource text, DocumentVersionRef version, string sha256)
        => await text.Pages(version, sha256);
    /// <summary>
    /// Runs each request's finder over the pages and flattens all hits in request order.
    /// </summary>
    private static List<(TextHit a, FindHit b)> Searched(PreparedCarry input, IReadOnlyList<PageText> pages)
        => input.Requests.SelectMany(x => new PageTextFinder(pages, x).PageTextHits(x.Item2)).ToList();
    /// <summary>
    /// The three arrays run parallel to found; an ancestors entry of -1 means the hit has no
    /// earlier unit.
    /// </summary>
    private static List<HitDecision> MatchHits(PreparedCarry input, List<(TextHit a, FindHit b)> found, IReadOnlyList<PageText>? oldPages, Carry? carry) {
        var ancestors = new int[found.Count];
        var locals = new bool[found.Count];
        var boundary = new bool[found.Count];
        Array.Fill(ancestors, -1);
        // Linking happens only when both old pages and a carry exist; otherwise every found hit
        // becomes a decision without history.
        if(oldPages is not null && carry is not null) {
            var latest = new Dictionary<string, int>(StringComparer.Ordinal);
            // The first unit per hit key wins, unless a later applied unit replaces a non-applied
            // one. Example: units 0 pending, 1 applied and 2 applied with the same key give 0,
            // then 1, and 1 stays.
            for(var i = 0; i < input.Units().Count; i++)
                if(!latest.TryGetValue(HitKey(input.Units()[i].Hit()), out var prev) ||
                        input.Units()[i].State() == "applied" && input.Units()[prev].State() != "applied")
                    latest[HitKey(input.Units()[i].Hit())] = i;
            // The same requests are re-run on the old pages. mapped then gives, for each found
            // hit, an old-hit index or a negative value.
            var old = input.Requests.SelectMany(x => new PageTextFinder(oldPages, x).PageTextHits(x.Item2)).ToList();
            var mapped = Lornetec.Bind.Text.CarryPlanner.Hints(carry, old.Select(x => x.Item1).ToList(), found.Select(x => x.Item1).ToList());
            var local = old.Select(x => latest.TryGetValue(HitKey(x.b), out var index) ? index : -1).ToArray();
            // Local unit indices within range are translated through carry.OldOffsets; negative or
            // out-of-range values pass through unchanged.
            var map = local.Select(x => x < 0 || x >= carry.OldOffsets.Count ? x : carry.OldOffsets[x]).ToArray();
            var keys = old.Select(x => (x.a.Source, Marker.Normal(
                x.a.rsRGrUtvkX, x.a.MarkerKind, input.fzmrD3ecO6,
                x.a.fzmrD3ecO6.AsSpan(x.a.SegmentStart, x.a.SegmentLength).ToString()).rsRGrUtvkX)).ToArray();
            // For each normalized marker key, this keeps the smallest mapped index, excluding keys
            // equal to the ignored marker.
            var fallback = keys.Select((key, i) => (key, index: map[i]))
                .Where(x => x.key.Item2 != CarryPlanner.Ignored.rsRGrUtvkX)
                .GroupBy(x => x.key)
                .ToDictionary(x => x.Key, x => x.Min(y => y.index));
            // A hinted hit prefers the fallback unit for its key. locals flags hits whose old hit
            // had no unit but which still gained an ancestor. boundary needs a non-reused,
            // non-local applied or discarded unit, with matching anchors and text, plus matching
            // words when discarded.
            for(var i = 0; i < found.Count; i++) {
                var l = mapped[i];
                if(l < 0)
                    continue;
                var reused = fallback.TryGetValue(keys[l], out var unitIndex);
                ancestors[i] = reused ? unitIndex : map[l];
                locals[i] = local[l] < 0 && ancestors[i] >= 0;
                boundary[i] = !reused && !locals[i] &&
                        ancestors[i] >= 0 && input.Ym7ft7u9bce() &&
                        input.Units()[ancestors[i]] is { } unit && unit.State() is "applied" or "discarded" &&
                        unit.Anchors().Count == unit.Hit().Segments.Count &&
                        CarryPlanner.SameText(carry, old[l].Item1, found[i].Item1) &&
                        (unit.State() == "applied" || CarryPlanner.SameWords(carry, old[l].Item1, found[i].Item1));
            }
        }
        // Request keys; units not claimed as an ancestor whose key is in this set come back
        // through Remaining.
        var criteria = input.Requests.SelectMany(x => x.Item1.Requests).Select(x => x.KZLfWh33bn_).ToHashSet(StringComparer.Ordinal);

        IEnumerable<(int, HitDecision?)> exact = input.Units().Select((d, i) => (i, Array.IndexOf(ancestors, i) < 0 && criteria.Contains(HitKey(d.Hit())) ? Remaining(d) : null)).Where(p => p.Item2 is not null);
        // Boundary hits keep only the segments the carry covers inside the hit's span. Found
        // indices and unit indices are interleaved by number; the stable OrderBy puts found
        // entries first at equal index.
        return found.Select((hit, i) => (i, (HitDecision?)(ancestors[i] >= 0
                ? WithDecision(input.Units()[ancestors[i]], boundary[i] ? hit.Item2 with {
                    Segments = [.. hit.Item2.Segments.Where(s => Lornetec.Bind.Text.CarryPlanner.Covers(
                        carry!, s.Item1, hit.Item2.Start,
                        hit.Item2.Start + hit.Item2.Length))]
                } : hit.Item2) with { FromFallback = locals[i] }
                : new HitDecision(hit.Item2, null, false, false))))
            .Concat(exact)
            .OrderBy(p => p.Item1)
                                .Select(p => p.Item2!)
                                .ToList();
    }
    /// <summary>
    /// With no old pages this returns null, so callers compile without a carry.
    /// </summary>
    private static async ValueTask<Lornetec.Bind.Text.Carry?> Align(ICarryAligner aligner, PreparedCarry input, IReadOnlyList<PageText>? oldPages, IReadOnlyList<PageText> pages)
        => oldPages is null ? null : await aligner.Align(new AlignmentInput(oldPages, pages, EY2AVbYBfI_iSTWSmTB_.YBxjXotNTcP), input.Bu7p5ToO9ro);
    /// <summary>
    /// Drops segments already marked superseded before WithDecision re-marks the rest, then flags
    /// IsRemaining.
    /// </summary>
    private static HitDecision Remaining(CarriedUnit d) {
        var hit = d.Hit() with {
            Segments = [.. d.Hit().Segments.Where(s => s.Item2["state"]?.GetValue<string>() != "superseded")]
        };
        return WithDecision(d, hit) with { IsRemaining = true };
    }
    /// <summary>
    /// A previous decision is attached only for applied or discarded units. Its source version
    /// comes from the unit's own hit, not from the passed hit.
    /// </summary>
    private static HitDecision WithDecision(CarriedUnit d, FindHit hit) {
        // This marks each segment's JSON as superseded, keeping its other segment fields.
        hit = MarkSuperseded(hit, d.RedactionSetId, d.ReasonCode);
        return d.State() is "applied" or "discarded" ? new(hit, new PreviousDecisionDto {
            State = d.State() == "applied" ? PreviousDecision.Applied : PreviousDecision.Discarded,
            SourceVersion = d.Hit().SourceVersion
        }, false, false) : new(hit, null, false, false);
    }

    private static FindHit MarkSuperseded(FindHit hit, string? set, string? reason) => hit with {
        Segments = [.. hit.Segments.Select(s => {
            // Deep cloning leaves the unit's original segment JSON unchanged while state and
            // superseded are written.
            var o = (JsonObject)s.Item2.DeepClone();
            o["state"] = "superseded";
            o["superseded"] = new JsonObject {
                ["set"] = set,
                ["reason"] = reason
            };
            return (s.Item1, o);
        })]
    };
}
