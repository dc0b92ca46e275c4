namespace Lornetec.Bind.Engine.Operations;

using Lornetec.Bind.Engine.Matter;
using Lornetec.Bind.Engine.Views;
using Lornetec.Bind.Types;
using Nodes = System.Text.Json.Nodes;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using JsonObj = System.Text.Json.Nodes.JsonObject;
using JsonNode = System.Text.Json.Nodes.JsonNode;

internal sealed partial class OperationEngine : IUndoQuery, IViewLog
{
    // ── Live-set queries ────────────────────────────────────────────────────────

    /// <summary>The visible live marks, each with its op.</summary>
    public List<(Nodes::JsonObject mark, Op? op)> LiveMarks()
        => [.. MarkEntries.Select(WithLiveOp).Where(IsVisible).Select(t => (t.Item1.Mark, t.Item2))];

    internal HashSet<string> MarkedSetIds()
        => MarkEntries.Select(MarkSetId).OfType<string>()
            .ToHashSet(StringComparer.Ordinal);
    internal IEnumerable<string> LiveMarkedSetIds()
        => LiveMarks().Select(LiveMarkSetId);

    /// <summary>A live mark's set + reason, replaying EVERY honored edit (applied `setReason` / `setRedactionSet` ops and amends) over the stamped values.</summary>
    private (string? SetId, string? Reason) LiveMarkMeta(Nodes::JsonObject a)
    {
        var setId = a.Str("redactionSetId");
        var reason = a.Str("reasonCode");
        // Amends apply in history order and the last one wins. An `after` without a field resets
        // that field to null.
        foreach (var r in RedactionOpByMark.GetValueOrDefault(a.Str("id"))?.History ?? [])
            if (r.Amended?["after"] is Nodes::JsonObject b)
            {
                setId = b.Str("redactionSetId");
                reason = b.Str("reasonCode");
            }
        // Applied `setReason`/`setRedactionSet` ops are replayed after amends, so they override
        // them.
        var marked = OpsByMark.GetValueOrDefault(a.Str("id"));
        foreach (var o in marked ?? [])
            if (o.Kind is "setReason" or "setRedactionSet" && State(o) == "applied")
            {
                if (o.Kind == "setReason") reason = o.Payload.Str("reasonCode");
                else setId = o.Payload.Str("redactionSetId");
            }
        var setOf = Audiences.SetOf(Snapshot, setId);
        // The set id is normalised through SetOf. It falls back to the raw id when no set
        // resolves.
        return ((setOf?.Str("id")) ?? setId, reason);
    }

    /// <summary>The page to place a mark on: a moved mark keeps the op's destination.</summary>
    internal static int? PageOf(Nodes::JsonObject mark, Op? op)
    {
        // Only the latest record with no transaction kind supplies a moved page.
        if (WasAmended(op)
            && op!.History.LastOrDefault(r => r.TxKind is null)?.Amended["after"]["page"]
                is Nodes::JsonNode moved)
            return (int)moved;
        return mark.Int("page");
    }

    /// <summary>A mark's current glyph band, the API's `intent`: from its latest `markRedact` op,
    /// else the live op's amended `after`, else a drawn rect redaction's own; null when there is none.</summary>
    private Nodes::JsonNode? EffectiveIntentFor(Nodes::JsonObject a, Op live)
    {
        var pres = OpsByMark.GetValueOrDefault(a.Str("id"));
        // The latest matching op wins over any amend on the live op.
        var ran = pres?.LastOrDefault(IsIntentEdit);
        if (ran is not null) return ran.Payload["intent"]?.DeepClone();
        if (WasAmended(live) && live.History.LastOrDefault(r => r.TxKind is null) is { } amended)
            return amended.Amended["after"]["intent"]?.DeepClone();
        // Drawn rect redaction: the effective intent is the rect band.
        return live.Kind == "redactRects" ? live.Payload["intent"]?.DeepClone() : null;
    }

    private bool IntentHadGlyphs(Nodes::JsonObject a, Op live)
        => EffectiveIntentFor(a, live)?["glyphs"] is not null;

    /// <summary>A mark's current rect set: its latest `redactRects` op's, else the live op's
    /// amended `after`; empty for an object mark, the whole page for a page redaction.</summary>
    private Nodes::JsonNode EffectiveRectsFor(Nodes::JsonObject a, Op live)
    {
        var pres = OpsByMark.GetValueOrDefault(a.Str("id"));
        var ran = pres?.LastOrDefault(IsRectsEdit);
        if (ran is not null) return ran.Payload["rects"].DeepClone();
        Nodes::JsonNode? current = null;
        if (WasAmended(live))
            current = live.History.LastOrDefault(r => r.TxKind is null)?.Amended["after"]["rects"];
        if (current is not null) return current.DeepClone();
        // A missing shape counts as "band". A page redaction covers one fixed rectangle at the
        // origin.
        return (a.Str("shape") ?? "band") == "object"
            ? new Nodes::JsonArray()
            : (live.Kind == "redactRects" ? live.Payload["rects"].DeepClone()
                : live.Kind == "redactPage" ? new Nodes::JsonArray { new Nodes::JsonObject { ["x"] = 0, ["y"] = 0, ["w"] = 595.0, ["h"] = 842.0 } }
                : new Nodes::JsonArray());
    }

    /// <summary>Every bundle entry that places the document, as (bundle id, entry id).</summary>
    public List<(string BundleId, string? EntryId)> EntriesUsing(string documentId)
        => [.. Snapshot.Objects("bundles")
            .SelectMany(b => Tree.EntriesOf(b["root"].AsObject())
                .Where(e => e.Str("documentId") == documentId)
                .Select(e => (b.Str("id")!, e.Str("id"))))];

    /// <summary>The document ids a scope reaches — null for a scope that names no bundle, or
    /// when its bundle is gone.</summary>
    private HashSet<string>? ReachSectionIds(Nodes::JsonObject b)
    {
        // Scope kinds other than these three reach no bundle and return null.
        var reach = b.Str("kind") is "bundle" or "section" or "documents"
            ? Snapshot.Bundle(b.Str("bundleId"))
            : null;
        if (reach is null) return null;
        var root = reach["root"].AsObject();
        // An unknown section id falls back to the whole bundle.
        var scopeSection = b.Str("kind") == "section"
            ? Tree.FindSection(root, b.Str("sectionId") ?? "") ?? root : root;
        return Tree.EntriesOf(scopeSection).Where(e => e.Str("kind") == "document")
            .Select(EntryDocumentId).ToHashSet(StringComparer.Ordinal);
    }

    /// <summary>The library documents a reach covers: the whole library, a listed set, or the
    /// documents under a bundle or section in tree order. An unresolvable bundle yields empty.</summary>
    private List<Nodes::JsonObject> DocumentsInReach(Nodes::JsonObject reach)
    {
        var lib = Snapshot.Objects("library").ToList();
        switch (reach.Str("kind"))
        {
            // A reach with no kind covers the whole library.
            case "library" or null: return lib;
            case "documents":
                var idSet = ((reach["documentIds"] as Nodes::JsonArray) ?? [])
                    .Select(n => (string)n!).ToHashSet(StringComparer.Ordinal);
                // The result keeps library order, not the order of `documentIds`.
                return lib.Where(d => idSet.Contains(d.Str("id")!)).ToList();
        }
        var b = Snapshot.Bundle(reach.Str("bundleId"));
        if (b is null) return [];
        var root = b["root"].AsObject();
        var scopeSection = reach.Str("kind") == "section"
            ? Tree.FindSection(root, reach.Str("sectionId") ?? "") ?? root : root;
        // Distinct lists a document placed twice only once, in tree order of its first entry.
        return Tree.EntriesOf(scopeSection).Where(e => e.Str("kind") == "document")
            .Select(e => e.Str("documentId")!).Distinct(StringComparer.Ordinal)
            .SelectMany(id => lib.Where(d => d.Str("id") == id)).ToList();
    }

    /// <summary>Every bundle that USES the document — one with an entry placing it.</summary>
    public List<JsonObj> BundlesUsing(string documentId)
    {
        // A set, so a bundle placing the document in several entries is listed once.
        var usingIds = EntriesUsing(documentId).Select(e => e.BundleId).ToHashSet(StringComparer.Ordinal);
        return [.. Snapshot.Objects("bundles").Where(b =>
            usingIds.Contains(b.Str("id")!))];
    }

    /// <summary>Whether this op touches this bundle — a bundle-scope op its own, a matter-scope
    /// op none, any other per the bundle's entries.</summary>
    private bool OpTouchesBundle(Nodes::JsonObject a, Op o)
    {
        if (o.Scope == "bundle") return o.BundleId == a.Str("id");
        if (o.Scope == "matter") return false;                 // matter scope: no bundle
        return Tree.EntriesOf(a["root"].AsObject()).Any(e => o.TargetPanelIds.Contains(e.Str("id")));
    }

    /// <summary>Place given entries into a bundle's tree at the drop target the parent and index
    /// name; beside a document target when an index is given, else under supplementary documents.</summary>
    public static void Place(Nodes::JsonObject m, Nodes::JsonObject bundle,
                             IReadOnlyList<Nodes::JsonObject> entries, string? parentId, int? index)
    {
        var root = bundle["root"].AsObject();
        var target = Tree.PlacementFor(bundle, root, m.PackOf(bundle),
            Tree.DropTargetAt(root, parentId, index));
        // Only a document target with an explicit index inserts at that position. Every other case
        // goes under the supplementary heading.
        if (target.Kind == DropTargetKind.Document && index is { } i)
        {
            var spot = Tree.FindNode(root, target.Id);
            Tree.InsertNode(root, spot?.Item2.Str("id"), i, entries);
        }
        else Tree.InsertEntries(root, entries, target, "Supplementary documents");
    }

    /// <summary>An op's made ids, minted once by <paramref name="make"/> on first ask and kept on the op.</summary>
    public string[] IdsFor(Op op, Func<string[]> make)
    {
        var ids = op.Made;
        // Once minted, ids are kept on the op, so asking again returns the same ids.
        if (ids is not null) return ids;
        op.Made = make();
        // ApplyState clears this collection, so it holds only ops minted since the last rebuild.
        DirtyOps.Add(op);
        return op.Made;
    }

    /// <summary>The ids the ops of a kind, in a bundle, made.</summary>
    internal IEnumerable<string> MadeBy(string kind, string bundleId)
        => _log.Where(o => o.Kind == kind && o.BundleId == bundleId)
              .SelectMany(o => o.Made ?? []);

    /// <summary>
    /// Only lowercase-letters, dash, digits ids count, e.g. "op-12" gives 12. Others, and digit
    /// runs too big for int, count as 0.
    /// </summary>
    [GeneratedRegex("^[a-z]+-(\\d+)$")]
    private static partial Regex IdNumber();

    /// <summary>The highest number among the ids in use — ops, marks, records and redaction sets.</summary>
    private int MaxIdNumber()
        => _opsById.Keys
            .Concat(MarkEntries.Select(m => m.Key()))
            .Concat(RecordPayloads.Select(r => r.Str("id")!))
            .Concat(Snapshot.Objects("redactionSets").Select(s => s.Str("id")!))
            .Select(id => IdNumber().Match(id ?? "") is { Success: true } m
                && int.TryParse(m.Groups[1].Value, out var n) ? n : 0)
            .Prepend(0).Max();

    /// <summary>A fresh id of the given prefix, free among ops, records and marks.</summary>
    private string NewId(string prefix)
    {
        string id;
        // Pre-increment: with the counter at 7 the first try is "op-8". If that id is taken by an
        // op, a record or a mark, the loop moves on to "op-9".
        do id = $"{prefix}-{++IdCounter}";
        while (_opsById.ContainsKey(id) || RecordIds.Contains(id) || MarkEntriesById.ContainsKey(id));
        return id;
    }

    private static RefusalDto Refusal(string reasonKey, IReadOnlyDictionary<string, object>? parameters = null)
        => new() { ReasonKey = reasonKey, Params = parameters };

    private OperationResultDto Refuse(string reasonKey)
        => Refused(Refusal(reasonKey, null), null);

    /// <summary>
    /// A refusal always reports the matter as unchanged at the current revision.
    /// </summary>
    private OperationResultDto Refused(RefusalDto refusal, string? operationId = null)
        => new() { Ok = false, OperationId = operationId, Refused = refusal, Changed = Unchanged() };

    private MatterChangedDto Unchanged()
        => MatterChanges.Unchanged((int)_session.Revision);

    // ── Core ────────────────────────────────────────────────────────────────────

    /// <summary>Derive the in-memory ledger + snapshot from the matter log, once per revision.</summary>
    private void ApplyState()
    {
        // Everything below is rebuilt from the log and snapshot, so it runs only when the revision
        // has moved. The revision is stored last, so a rebuild that throws is tried again next
        // time.
        if (AppliedRevision == _session.Revision) return;
        var log = _session.Log;
        var historyRows = log.History().ToLookup(r => r.OpId);
        // An op with no history rows gets an empty history, because the lookup yields empty for a
        // missing key.
        _log = log.Ops()
            .Select(r => new Op(r) { History = [.. historyRows[r.Id].Select(h => new Rec(h))] })
            .ToList();
        // ToDictionary throws if two ops share an id.
        _opsById = _log.ToDictionary(o => o.Id, StringComparer.Ordinal);
        var snapshot = _session.Snapshot;
        MarkEntries = snapshot.Ids(SnapshotEntities.Mark)
            .Select(id => new MarkEntry(snapshot, id)).ToList();
        RecordPayloads = [.. log.MatterRecords().Select(m => m.Payload)];
        DirtyOps.Clear();
        ChangedMarkIndexes.Clear();
        NewRedactionSets.Clear();
        MarkEntriesById.Clear();
        foreach (var mark in MarkEntries)
            MarkEntriesById.TryAdd(mark.Key(), mark);
        RecordIds.Clear();
        RecordIds.UnionWith(RecordPayloads.Select(o => o.Str("id")!));
        OpsByGroup.Clear();
        GroupOpsCache.Clear();
        OpsByChain.Clear();
        RedactionOpByMark.Clear();
        OpsByMark.Clear();
        foreach (var op in _log)
            IndexOp(op);
        RefoldNeeded = true;
        SnapshotDirty = false;
        var records = _log.SelectMany(o => o.History).ToList();
        // Prepend(0L) keeps Max from throwing when there are no history records.
        LastTx = records.Select(r => r.TxId).Prepend(0L).Max();
        UndoRedoTxKinds = new();
        ReversalTxIds = new();
        foreach (var r in records)
        {
            // A kind given on the record is checked first. Only a plain record whose transition is
            // "undone" counts as an undo by inference.
            if (r.TxKind is "undo" or "redo") UndoRedoTxKinds[r.TxId] = r.TxKind;
            else if (r.TxKind == "reversal") ReversalTxIds.Add(r.TxId);
            else if (r.Transition == "undone" && r.TxKind is null) UndoRedoTxKinds[r.TxId] = "undo";
        }
        // With no matter rows, the snapshot is assembled from empty rows.
        Snapshot = snapshot.Rows(SnapshotEntities.Matter).Count > 0
            ? DumpLoad.Assemble(e => snapshot.Rows(e))
            : DumpLoad.Assemble(_ => []);
        // The counter never moves backwards. It takes the larger of its own value and the highest
        // id number now in use, so NewId does not reissue a number even after ids leave the log.
        IdCounter = Math.Max(IdCounter, MaxIdNumber());
        // The transaction high-water mark also covers the txIds stamped on bundle entries and op
        // payloads, so a later transaction never reuses one.
        LastTx = Math.Max(LastTx, Snapshot.Objects("bundles")
            .SelectMany(b => Tree.EntriesOf(b["root"].AsObject()))
            .Select(e => (long?)e["txId"] ?? 0L).Prepend(0L).Max());
        LastTx = Math.Max(LastTx, _log
            .Where(o => o.Payload["txId"] is not null)
            .Select(o => (long)o.Payload["txId"]!).Prepend(0L).Max());
        LastAppendedTx = LastTx;
        AppliedRevision = _session.Revision;
    }
}
