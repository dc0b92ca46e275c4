using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using Lornetec.Bind.Types;
using Lornetec.Bind.Engine.Matter;
using Lornetec.Bind.Engine.Views;

namespace Lornetec.Bind.Engine.Operations;

internal sealed partial class OperationEngine : IUndoQuery, IViewLog
{
    /// <summary>The open batches of the session's engine, with its undo count and marks.</summary>
    internal static (IReadOnlyList<(string, string, string, string?, long)>,
        int, IReadOnlyDictionary<string, MarkInfo>) SessionState(MatterSession session, long now)
    {
        // A session with no engine reports no batches, a count of zero and no marks.
        if (!Registry.TryGetValue(session, out var e))
            return ([], 0, new Dictionary<string, MarkInfo>());
        // Only batches idle for less than BatchIdleMs are reported. The ordinal sort keeps the
        // output stable whatever the dictionary order.
        return ([.. e.OpenBatches.Where(p => now - p.Value.LastAt < BatchIdleMs)
                .OrderBy(p => p.Key, StringComparer.Ordinal)
                .Select(p => (p.Key, p.Value.Id, p.Value.Kind, (string?)p.Value.Target, p.Value.LastAt))],
            e.IdCounter - e.WymAH5SkEr(), e._liveMarkInfo);
    }

    // ---- append ---------------------------------------------------------------------------

    private Types.OperationResultDto FormAndAppend(JsonObject o)
    {
        var (refusal, a) = CheckFormation(o);
        if (refusal is not null)
            return Refused(refusal, null);
        var kind = MatterJson.Str(a!, "kind")!;
        var scope = MatterJson.Str(a!, "scope")!;
        var origin = MatterJson.Str(a!, "origin")!;
        var payload = a!["payload"]!.AsObject();

        // The base is pinned at formation. Retire a client's spelling for the same
        // base (`namedPrior ri-3-b`) before the journal — and so the view's numbering and the
        // bytes one appends to — sees it, so the same command appends the same bytes under
        // either spelling and a replay's chain is host-independent.
        if (kind == "adoptVersion" && MatterJson.Str(payload, "sha256") is { } given &&
            PinnedSha256(given) is { } pinned)
            payload["sha256"] = pinned;

        var target = a!["target"] as JsonObject ?? new JsonObject();

        // Removing an entry from library entirely propagates to the bundles
        // that use it, as their own ops — any one of which may refuse.
        var removedFromBundles = kind == "removeFromLibrary" && MatterJson.Bool(payload, "fromBundles")
            ? EntriesUsing(MatterJson.Str(target, "documentId") ?? "")
            : null;
        // Every propagated removal passes the same formation check before anything is formed. The
        // first refusal refuses the whole command, so no partial parcel is ever journaled.
        foreach (var (bundleId, nodeId) in removedFromBundles ?? [])
        {
            var sub = new JsonObject
            {
                ["scope"] = "bundle",
                ["target"] = new JsonObject { ["bundleId"] = bundleId },
                ["kind"] = "removeNode",
                ["payload"] = new JsonObject { ["nodeId"] = nodeId },
                ["origin"] = origin,
            };
            if (CheckFormation(sub).Item1 is { } r)
                return Refused(r, null);
        }

        // The retry check comes after the refusals and before changedAt moves, so a repeated
        // command appends nothing and advances no counter.
        if (RepeatOf(a!) is { } again)
            return new OperationResultDto
            {
                Ok = true,
                OperationId = again.Id,
                MarkId = again.MarkId,
                // The committed change this retry repeats — the commit the client lost the
                // response to — so the write that saved it saves the other sessions the copy.
                Changed = LastChange(),
            };

        // changedAt advances only for a command that actually appends.
        var changedAt = ++LastTx;
        var chainBundle = scope == "bundle" ? MatterJson.Str(target, "bundleId") : null;
        var chainDoc = scope is "page" or "document" ? MatterJson.Str(target, "documentId") : null;
        // A `redactObject` is singular (`page` is mandatory, no baseline
        // carries `sourceVersion`), so the chain is `(document, version, page, object)` and
        // the page travels as the target's own `page`.
        var chainVersion = scope switch
        {
            "page" => MatterJson.Int(target, "sourceVersion")
                ?? (MatterJson.Doc(Snapshot, MatterJson.Str(target, "documentId")) is { } doc
                    ? MatterJson.Int(doc, "adoptedVersion")
                    : null),
            _ => kind == "redactObject" ? MatterJson.Int(target, "sourceVersion") : null,
        };
        // page is keyed only in page scope, bundle only in bundle scope, and document only in page
        // or document scope.
        var chainPage = scope == "page" ? MatterJson.Int(target, "page") : null;
        var chainKey = new ChainKey(chainBundle, chainDoc, chainVersion, chainPage);

        // Any origin other than "manual" is staged whatever `stage` says.
        var staged = MatterJson.Bool(a, "stage") || origin != "manual";

        // Record convention: a mutation's reach accompanies it. A
        // mutation of the library record has no `write.reach`, and one applied to a bundle's own
        // entry does not carry its own (the bundle is the reach).
        var ops = new List<Op>();
        var reach = a["reach"] as JsonObject;
        var inOwnBundle = scope == "bundle" && MatterJson.Str(reach, "kind") is "bundle" or "section" &&
            MatterJson.Str(reach, "bundleId") == MatterJson.Str(target, "bundleId");
        // && binds tighter than ||, so a propagated removal always forms a parcel, even with no
        // reach or with a reach in the op's own bundle.
        if (reach is not null && !inOwnBundle || removedFromBundles is not null)
        {
            // One user act at one reach: the parcel holding all of it — the affected bundles'
            // removals and the mutation — is one operation. It has no effect of its own; each
            // part is a child.
            var group = NewOp("group", new JsonObject { ["of"] = kind }, ChainKey.Matter, "matter", null, reach);
            ops.Add(group);
            // Closes any batch open under "matter" so the group cannot be batched with an earlier
            // one.
            OpenBatches.Remove("matter");
            // addEntries becomes one child per documentId, each pinned to the snapshot's
            // adoptedVersion. Each listed document is expected in the snapshot with that field.
            var changes = kind == "addEntries"
                ? MatterJson.Items(payload, "documentIds").Select(i => new JsonObject
                {
                    // `adoptedVersion` is pinned at the write: the library record
                    // keeps a specific version being adopted.
                    ["documentId"] = (string)i!,
                    ["version"] = MatterJson.Doc(Snapshot, (string)i!)!["adoptedVersion"]!.GetValue<int>(),
                }).ToList()
                : [payload.DeepClone().AsObject()];
            // Removal children precede the mutation's children. Each is rechained to its own
            // bundle with no document.
            foreach (var (bundleId, nodeId) in removedFromBundles ?? [])
            {
                var child = NewOp("removeNode", new JsonObject { ["nodeId"] = nodeId },
                    chainKey with { Bundle = bundleId, Document = null }, "bundle", group.Id, null);
                // Each child closes any open batch at its own chain, so a grouped change never
                // joins or extends a batch.
                OpenBatches.Remove(child.ChainKey);
                ops.Add(child);
            }
            foreach (var c in changes)
            {
                var child = NewOp(kind, c, chainKey, scope, group.Id, null);
                OpenBatches.Remove(child.ChainKey);
                ops.Add(child);
            }
        }
        else if (kind == "many")
        {
            // A composition's members each carry their own chain: the journal is
            // enriched to the per-member shape.
            foreach (var v in MatterJson.Items(payload, "ops").OfType<JsonObject>())
                ops.Add(NewOp(MatterJson.Str(v, "kind")!, v["payload"]!.DeepClone().AsObject(), chainKey, scope, null, null));
            // The batch key is the batch's own key — see
            // <see cref="BatchContentOp"/>.
            OpenBatches.Remove(ops[0].ChainKey);
        }
        // A change to a mark that shares its group with other marks is one parcel: one child
        // per mark, each at its own version and page.
        else if (MarkGroupFor(kind, payload) is { } chunks)
        {
            var group = NewOp("group", new JsonObject { ["of"] = kind }, ChainKey.Matter, "matter", null, null);
            ops.Add(group);
            OpenBatches.Remove("matter");
            foreach (var c in chunks)
            {
                // A fresh clone per mark, so rewriting markId leaves the original payload and the
                // other children untouched.
                var pp = payload.DeepClone().AsObject();
                pp["markId"] = c.MarkId;
                var v = NewOp(kind, pp, chainKey with { Version = c.SourceVersion, Page = c.Page }, scope, group.Id, null);
                OpenBatches.Remove(v.ChainKey);
                ops.Add(v);
            }
        }
        else
        {
            // An op the client already grouped does not batch; it only closes the batch at its
            // chain.
            var op = NewOp(kind, payload.DeepClone().AsObject(), chainKey, scope, MatterJson.Str(a, "groupId"), null);
            ops.Add(op);
            // Backstop: a content mutation that landed un-grouped still batches when
            // it edits an existing mark at its own chain (≤ 60 s since its last op).
            if (op.GroupId is null)
                BatchContentOp(op);
            else
                OpenBatches.Remove(op.ChainKey);
            // One discard can finish several unmarked changes: each is the child of
            // the discard it settled.
            if (op.Kind == "discardRevision")
                ops.AddRange(SettleDiscarded(op, changedAt));
        }

        var opened = ops.Select(F7Y69fqO1G).ToList();
        wppALuLDvG();
        // ops.ToList() takes a copy because AddRange cannot enumerate the list it is growing.
        // Index i lines up with opened only for the ops formed above, so the appended opened ops
        // are never themselves inspected.
        ops.AddRange(ops.ToList().SelectMany((op, i) => opened[i] is { } open ? OpenedOps(op, open) : []));

        // The parcel is the unit and acts under its first member's identity.
        var first = ops[0];
        // The whole parcel answers with its first op's id and mark, which is the group op when
        // there is one.
        return new OperationResultDto { Ok = true, OperationId = first.Id, MarkId = first.MarkId, Changed = FinishCommit(ops) };
    }

    /// <summary>
    /// A group of one falls through to the singular path.
    /// </summary>
    private IReadOnlyList<Op>? MarkGroupFor(string kind, JsonObject payload) =>
        // `setRedactionSet`/`setReason` on a mark that shares its group with other marks reach
        // every mark of the group; a single mark is the singular op it is.
        kind is "setRedactionSet" or "setReason" &&
        MatterJson.Str(payload, "markId") is { } m && RedactionOpByMark.GetValueOrDefault(m) is { } named &&
        LyNARFCFH3(named) is { Count: > 1 } group
            ? group : null;

    /// <summary>Batch a per-mark content op whose batch key is still open.</summary>
    private void BatchContentOp(Op op)
    {
        // The batch key is the op's own *chain key* — the version/page/bundle it edits
        // at — plus the kind and target.
        var key = op.ChainKey;
        // The engine asks one small registry for its one per-kind question; a kind not in
        // it is not batched.
        var target = OperationRegistry.Find(op.Kind)?.BatchTarget(this, op);
        var now = Options.Clock.UtcNow.ToUnixTimeMilliseconds();
        // A kind with no registry target is never batched, and any batch open at its chain key is
        // closed.
        if (target is null)
        {
            OpenBatches.Remove(key);
            return;
        }
        // Edits batch while *adjacent* at the mark and within the idle window.
        if (OpenBatches.TryGetValue(key, out var b) &&
            b.Kind == op.Kind && b.Target == target && now - b.LastAt < BatchIdleMs)
        {
            op.BatchId = b.Id;
            // Joining pushes LastAt forward, so the idle window runs from the last edit, not the
            // first. With a 60 s window, edits 40 s apart keep one batch open indefinitely, while
            // a 70 s gap starts a new one.
            OpenBatches[key] = b with { LastAt = now };
        }
        else
        {
            // A new batch takes the op's own id as its batch id.
            op.BatchId = op.Id;
            OpenBatches[key] = new(op.Id, op.Kind, target, now);
        }
    }


    // ---- SequenceEdit ----------------------------------------------------------------

    /// <summary>Classifies the given pages against the entry's own baseline.</summary>
    public string SequenceEditOf(string bundleId, string entryId, IReadOnlyList<int>? pages)
    {
        var root = (MatterJson.Bundle(Snapshot, bundleId)
                    ?? throw new InvalidOperationException("No bundle " + bundleId))["root"]!.AsObject();
        var e = Tree.FindEntry(root, entryId);
        // An unknown entry is always "select"; an unknown bundle throws above.
        if (e is null)
            return "select";
        // prev honours the entry's pageSelection. When pages is null, next is the whole document,
        // so an entry with a selection is compared against every page.
        return SequenceEdit(EntrySelection(e, true), pages ?? EntrySelection(e, false));
    }

    /// <summary>An entry's own `pageSelection`, else its whole document.</summary>
    private List<int> EntrySelection(JsonObject a, bool t) =>
        t && a["pageSelection"] is JsonArray ps ? MatterJson.Read<List<int>>(ps)! :
        Enumerable.Range(1, EntryPages(Snapshot, a)).ToList();

    /// <summary>The entry's version's page count — what "every page" means against it.</summary>
    internal static int EntryPages(JsonObject m, JsonObject? entry) =>
        MatterJson.Doc(m, entry is null ? null : MatterJson.Str(entry, "documentId")) is { } doc
            ? MatterJson.Pages(doc, MatterJson.Int(entry, "sourceVersion"))
            : 0;

    /// <summary>
    /// The same pages, the other order — <c>reorder</c>; one of each, some
    /// twice — <c>duplicate</c>; anything else — <c>select</c>.
    /// </summary>
    internal static string SequenceEdit(IReadOnlyList<int> prev, IReadOnlyList<int> next)
    {
        var was = PageCounts(prev);
        var now = PageCounts(next);
        // The same pages with the same counts in any order, including the identical list, are a
        // reorder. For example, [1,2,3] against [3,1,2] is a reorder, and [1,2] against [1,2,3] is
        // a select.
        if (was.Count == now.Count && now.All(p => was.TryGetValue(p.Key, out var c) && c == p.Value))
            return "reorder";
        return now.Keys.All(was.ContainsKey) && was.All(p => now.TryGetValue(p.Key, out var c) && c >= p.Value)
            ? "duplicate"
            : "select";
    }

    // ---- internals ---------------------------------------------------------------------

    /// <summary>Appends <paramref name="op"/> to the log, journals it, and indexes it; a
    /// redaction also records its mark.</summary>
    private void AppendToLog(Op op, long time, string origin, JsonObject? extra = null)
    {
        // A bundle op's summary names what it moved: a section's title, or an entry's own
        // title, else its document's.
        if (op.Scope == "bundle" && op.Summary.Length == 0 &&
            new[] { MatterJson.Str(op.Payload, "entryId"), MatterJson.Str(op.Payload, "nodeId"), MatterJson.Str(op.Payload, "sectionId") }
                .FirstOrDefault(p => p is not null) is { } nid &&
            MatterJson.Bundle(Snapshot, op.BundleId) is { } bu && Tree.FindNode(bu["root"]!.AsObject(), nid) is ({ } node, _, _))
            op.Summary = !Tree.IsSection(node)
                ? MatterJson.Str(node, "title") ?? MatterJson.Str(MatterJson.Doc(Snapshot, MatterJson.Str(node, "documentId")), "title") ?? ""
                : MatterJson.Str(node, "title") ?? "";
        // A mark's own summary is its block's own `snippet`,
        // unless a client spelled one.
        if (op.Kind == "redactRects" && op.Summary.Length == 0 && MatterJson.Str(op.Payload, "snippet") is { } snip)
            op.Summary = snip;
        // Seq is one past the last logged op, starting at 1. RevisionOps relies on it rising along
        // the log when it keeps ops with Seq > since.
        op.Seq = _log.Count != 0 ? _log[^1].Seq + 1 : 1;
        _log.Add(op);
        _opsById[op.Id] = op;
        DirtyOps.Add(op);
        if (op.Note is { } note)
            (extra ??= new JsonObject())["note"] = note;
        // The journal entry is written before the mark is recorded, so MarkId is not yet set at
        // this point.
        Journal(op, origin, time, extra, null);
        if (OperationRegistry.RedactionKinds.Contains(op.Kind))
            AddRedactionMark(op);
        // Indexing follows AddRedactionMark because the mark index reads the MarkId that
        // AddRedactionMark has just set.
        IndexOp(op);
    }

    /// <summary>Indexes <paramref name="op"/> by its group, its chain key, its mark and the mark
    /// it changes.</summary>
    private void IndexOp(Op op)
    {
        if (op.GroupId is { } gid)
        {
            AddToIndex(OpsByGroup, gid, op);
            // An op joining a group removes that group id from GroupOpsCache.
            GroupOpsCache.Remove(gid);
        }
        AddToIndex(OpsByChain, op.ChainKey, op);
        // TryAdd keeps the first op recorded for a mark id.
        if (op.MarkId is { } m && OperationRegistry.RedactionKinds.Contains(op.Kind)) RedactionOpByMark.TryAdd(m, op);
        if (op.Kind is "setReason" or "setRedactionSet" or "setMarkRects" &&
            MatterJson.Str(op.Payload, "markId") is { } mm)
            AddToIndex(OpsByMark, mm, op);
    }

    /// <summary>Records the mark a redaction op places.</summary>
    private void AddRedactionMark(Op op)
    {
        // An op with no document places no mark.
        if (op.DocumentId is null)
            return;
        // A `redactObject` seal names the object it hides.
        var obj = op.Kind == "redactObject" ? op.Payload["object"] as JsonObject : null;
        // The version is the op's own, else the snapshot's adoptedVersion. With neither, no mark
        // is recorded and no MarkId is minted.
        if ((op.SourceVersion ?? (MatterJson.Doc(Snapshot, op.DocumentId) is { } doc
                ? MatterJson.Int(doc, "adoptedVersion")
                : null)) is not { } v)
            return;
        op.MarkId = NewId("mk");
        JsonObject rm = new()
        {
            ["id"] = op.MarkId,
            ["documentId"] = op.DocumentId,
            ["sourceVersion"] = v,
            ["kind"] = "redaction",
            ["origin"] = op.Origin,
            ["shape"] = op.Kind switch { "redactPage" => "page", "redactImage" => "image", _ => obj is null ? "rects" : "object" },
            ["anchor"] = op.Kind == "redactRects" ? op.Payload["anchor"]?.DeepClone() : op.Kind == "redactPage" ? "page" : obj is null ? "image" : "object",
        };
        // An object's own page takes precedence over the op's page.
        MatterJson.Put(rm, "page", obj is not null ? obj["page"]?.DeepClone() : op.Page);
        MatterJson.Put(rm, "reasonCode", op.Payload["reasonCode"]?.DeepClone());
        MatterJson.Put(rm, "redactionSetId", op.Payload["redactionSetId"]?.DeepClone());
        MatterJson.Put(rm, "object", obj?.DeepClone());
        if (op.Kind == "redactRects")
            MatterJson.Put(rm, "text", op.Payload["text"]?.DeepClone());
        // The count taken before the Add is the new mark's position in MarkEntries.
        ChangedMarkIndexes.Add(MarkEntries.Count);
        MarkEntries.Add(new(op.MarkId!, rm));
        MarkEntriesById.TryAdd(op.MarkId!, MarkEntries[^1]);
    }

    public (long, IReadOnlyList<Op>)? RevisionOps(string? bundleId)
    {
        // The changes since the last discard of the bundle.
        var discard = _log.LastOrDefault(o =>
            o.Kind == "discardRevision" && o.BundleId == bundleId && o.Mark != "no");
        // With no earlier discard there is no revision, and SettleDiscarded settles nothing.
        if (discard is null)
            return null;
        var since = LastTxId(discard);
        return (since, _log.Where(o => o.Seq > since).ToList());
    }

    /// <summary>A discard settles the changes it undoes; each is journaled as undone and
    /// becomes a child of the discard.</summary>
    private List<Op> SettleDiscarded(Op discard, long time)
    {
        // The discard itself is excluded, so it is never journaled as its own effect.
        var effected = RevisionOps(discard.BundleId)?.Item2.Where(r => r != discard).ToList() ?? [];
        foreach (var c in effected)
            Journal(c, "undone", time, null, "effect");
        return effected;
    }

    private static JsonObject KindObject(string kind) => new() { ["kind"] = kind };
}
