/*
 * Mirrors a JSON matter snapshot into an ISnapshotStore as flat rows per entity, writing only rows
 * that are new or changed and removing stored rows that are no longer produced, either for the
 * whole snapshot or for one bundle and its nodes. It also reads the operation log, for example to
 * find which sources passed their latest import check, and records new check and unlock operations
 * through FinishCommit. Undo and redo pick a target group on a chain, run the refusal checks,
 * claim the next transaction number, tag it in UndoRedoTxKinds and commit the reversed or replayed
 * steps. CanUndo and CanRedo run the same checks without committing anything.
 */
using System.Collections.Concurrent;
using System.Text.Json;
using System.Text.Json.Nodes;
using Lornetec.Bind.Engine.Matter;
using Lornetec.Bind.Engine.Views;
using Lornetec.Bind.Text;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Operations;

/// <summary>
/// Applies, undoes, and redoes operations over the library workspace.
/// </summary>
sealed partial class OperationEngine : IUndoQuery, IViewLog
{
    /// <summary>
    /// Whether the snapshot holds the given source version: adopted by its document, or by one
    /// of the bundles.
    /// </summary>
    bool IsKnownVersion(DocumentVersionRef version)
    {
        // A missing document leaves adopted null, which never equals an int, so only a matching
        // bundle can then make the version known.
        var doc = MatterJson.Doc(Snapshot, version.DocumentId);
        int? adopted = doc == null ? null : MatterJson.Int(doc, "adoptedVersion");
        return adopted == version.SourceVersion
            || MatterJson.Objects(Snapshot, "bundles").Any(x => MatterJson.Str(x, "documentId") == version.DocumentId && MatterJson.Int(x, "sourceVersion") == version.SourceVersion);
    }

    /// <summary>
    /// Marks are never synced here. An entity with no rows in the snapshot is given an empty set,
    /// so all of its stored rows are removed.
    /// </summary>
    internal static void WriteSnapshot(ISnapshotStore store, JsonObject m)
    {
        var rows = SnapshotRows(m);
        foreach (var entity in SnapshotEntities.All.Where(e => e != SnapshotEntities.Mark))
        {
            SyncRows(store, entity, store.Rows(entity), rows.GetValueOrDefault(entity) ?? []);
        }
    }

    /// <summary>
    /// The snapshot's flat rows per entity, marks left out.
    /// </summary>
    internal static Dictionary<SnapshotEntity, Dictionary<(string Scope, string Id), (string Parent, int Idx, string Json)>> SnapshotRows(JsonObject m)
    {
        // The clone keeps the caller's object intact while the operations, marks and records lists
        // are emptied before splitting.
        var notes = m.DeepClone().AsObject();
        notes["operations"] = new JsonArray();
        notes["marks"] = new JsonArray();
        notes["records"] = new JsonArray();
        var rows = new Dictionary<SnapshotEntity, Dictionary<(string Scope, string Id), (string Parent, int Idx, string Json)>>();
        DumpLoad.Split(MatterJson.Read<Lornetec.Bind.Types.Matter>(notes), new SnapshotRowWriter((entity, id, parent, idx, json, scope) =>
        {
            if (!rows.TryGetValue(entity, out var slice))
            {
                rows[entity] = slice = [];
            }

            // A later row with the same (scope, id) replaces an earlier one.
            slice[(scope, id)] = (parent, idx, json);
        }));
        // Mark rows are dropped even if the writer produced them, matching WriteSnapshot's skip of
        // SnapshotEntities.Mark.
        rows.Remove(SnapshotEntities.Mark);
        return rows;
    }

    /// <summary>
    /// Writes the rows of one bundle and its nodes only; a bundle that is no longer in the
    /// snapshot falls back to writing the whole snapshot.
    /// </summary>
    static void WriteBundleSnapshot(ISnapshotStore store, JsonObject m, string bundleId)
    {
        var bundles = MatterJson.Objects(m, "bundles").ToList();
        // The bundle's position in the list is passed to PutBundle as its index. If the id is not
        // found, the whole snapshot is written instead.
        int index = bundles.FindIndex(x => MatterJson.Str(x, "id") == bundleId);
        if (index < 0) { WriteSnapshot(store, m); return; }
        var rows = new Dictionary<SnapshotEntity, Dictionary<(string Scope, string Id), (string Parent, int Idx, string Json)>> { [SnapshotEntities.Bundle] = [], [SnapshotEntities.Node] = [] };
        SnapshotJson.PutBundle(new SnapshotRowWriter((entity, id, parent, idx, json, scope) => rows[entity][(scope, id)] = (parent, idx, json)), MatterJson.Node(MatterJson.Read<Bundle>(bundles[index])).AsObject(), index);
        // The stored bundle row is looked up under an empty scope. If nothing is stored, the sync
        // treats the incoming row as new and puts it.
        var stored = store.Get(SnapshotEntities.Bundle, bundleId, "");
        SyncRows(store, SnapshotEntities.Bundle, stored == null ? [] : [stored], rows[SnapshotEntities.Bundle]);
        // Incoming node rows are compared only against the rows the store returns for this bundle
        // id.
        SyncRows(store, SnapshotEntities.Node, store.RowsOf(SnapshotEntities.Node, bundleId), rows[SnapshotEntities.Node]);
    }

    static void SyncRows(ISnapshotStore store, SnapshotEntity entity, IReadOnlyList<SnapshotRow> stored, Dictionary<(string Scope, string Id), (string Parent, int Idx, string Json)> rows)
    {
        // Stored rows are keyed by (Owner, Id), the scope they were put under, and matched against
        // incoming (Scope, Id); a duplicate stored key makes ToDictionary throw.
        var existing = stored.ToDictionary(r => (r.Owner, r.Id));
        // Removals run before puts. key.Item1 is the stored Owner and key.Item2 the Id.
        foreach (var (key, _) in existing.Where(kv => !rows.ContainsKey(kv.Key)))
        {
            store.Remove(entity, key.Item2, key.Item1);
        }

        foreach (var (key, incoming) in rows)
        {
            // A row is written only when it is missing or its parent, index or JSON differs. For
            // example, a node moved from index 2 to 3 with unchanged JSON is rewritten, while an
            // untouched row causes no store call.
            if (!existing.TryGetValue(key, out var cur) || cur.Parent != incoming.Parent || cur.Idx != incoming.Idx || cur.Json != incoming.Json)
            {
                store.Put(entity, key.Id, incoming.Parent, incoming.Idx, incoming.Json, key.Scope);
            }
        }
    }

    /// <summary>
    /// Source ids whose latest recorded import check passed.
    /// </summary>
    public HashSet<string> SourceFindings()
    {
        // Finds the highest Seq per source among import checks. For example, if source S has a
        // passing check at seq 4 and a failing one at seq 9, only seq 9 counts, so S is left out
        // of the result.
        var latest = _log
            .Where(o => o.Kind == OperationKind.ImportCheck)
            .GroupBy(o => o.SourceId!)
            .ToDictionary(g => g.Key, g => g.Max(o => o.Seq), StringComparer.Ordinal);
        // A check counts as passed when its payload gives no errorKey.
        return _log
            .Where(o => o.Kind == OperationKind.ImportCheck && o.Payload["check"]?["errorKey"] == null)
            .Where(o => latest.TryGetValue(o.SourceId!, out var seq) && seq == o.Seq)
            .Select(o => o.SourceId!)
            .ToHashSet(StringComparer.Ordinal);
    }

    /// <summary>
    /// Every recorded import check of a source.
    /// </summary>
    public IReadOnlyList<SourceCheck> SourceChecksOf(string sourceId)
    {
        var checks = new List<SourceCheck>();
        // Checks keep the order in which they appear in the log.
        checks.AddRange(_log.Where(o => o.Kind == OperationKind.ImportCheck && o.SourceId == sourceId).Select(OperationJson.ParseCheck));
        return checks;
    }

    public MatterChangedDto RecordSourceChecks(IReadOnlyList<SourceCheckResult> checks) =>
        lI8sgiqEg0(() =>
        {
            var drafts = new JsonObject();
            foreach (var check in checks)
            {
                // Every draft shares the transaction LastTx + 1 but gets its own op id, so all the
                // checks are committed together. An empty list commits no drafts.
                AddDraft(drafts, new Op(NewOpId(), LastTx + 1, OperationKind.ImportCheck, null, check.SourceId, DateTime.UtcNow, new JsonObject { ["check"] = SourceCheckJson.Encode(check) }));
            }

            return FinishCommit(drafts);
        });

    public MatterChangedDto RecordUnlock(string documentId, string sourceHash, string contentHash) =>
        lI8sgiqEg0(() =>
        {
            var drafts = new JsonObject();
            AddDraft(drafts, new Op(NewOpId(), LastTx + 1, OperationKind.Unlock, null, documentId, DateTime.UtcNow, new JsonObject { ["sourceHash"] = sourceHash, ["contentHash"] = contentHash }));
            return FinishCommit(drafts);
        });

    /// <summary>
    /// Re-annotates the library per the check under <paramref name="checkOp"/>: an entry listed
    /// as missing at the source is flagged, any other loses the flag. The whole list is
    /// superseded each check, so the flag clears or lands from the check alone.
    /// </summary>
    static void MarkMissingAtSource(JsonObject matter, Op checkOp)
    {
        // Nothing changes if the check is missing, reported an error, has no missingAtSource list,
        // or names a source that is not in the matter.
        if (checkOp.Payload["check"] is not JsonObject check || check["errorKey"] != null || check["missingAtSource"] is not JsonArray missingList
            || !MatterJson.Objects(matter, "sources").Any(s => MatterJson.Str(s, "id") == MatterJson.Str(check, "sourceId")))
        {
            return;
        }

        // Each list element is read as a string, so a null element would throw here.
        var missing = missingList.Select(x => x!.GetValue<string>()).ToHashSet(StringComparer.Ordinal);
        // Only library entries belonging to the checked source are touched.
        foreach (var entry in MatterJson.Objects(matter, "library").Where(l => MatterJson.Str(l, "sourceId") == MatterJson.Str(check, "sourceId")))
        {
            if (missing.Contains(MatterJson.Str(entry, "id")))
            {
                entry["missingAtSource"] = true;
            }
            else
            {
                entry.Remove("missingAtSource");
            }
        }
    }

    OperationResultDto UndoLast(ScopeRefDto chain)
    {
        // The chain's open batch is closed before the undo, so later operations do not join it.
        OpenBatches.Remove(OpChains.Key(chain));
        var last = UndoTarget(chain);
        // Undo is refused when a group child on the chain has a later transaction than the target.
        // With no target at all, any group child on the chain refuses.
        var newer = NewerGroupChildRefusal(chain, last?.Item1);
        if (newer != null)
        {
            return Refused(newer, null);
        }

        // When there is nothing to undo, the result is null.
        if (last is not (var top, var group))
        {
            return null;
        }

        var refusal = CheckReversal(group, "undo");
        if (refusal != null)
        {
            return Refused(refusal, top.Id);
        }

        // The undo takes its own transaction number, tagged "undo". TransitionRefusal later reads
        // this tag when deciding whether grouped children can be redone.
        long seq = LastTx + 1;
        LastTx = seq;
        UndoRedoTxKinds[seq] = "undo";
        // Ops are reversed newest first: with last transactions 5 and 7, the steps of 7 come
        // before those of 5. Every step is stamped with seq.
        var order = group.OrderByDescending(LastTxId).ToList().SelectMany(o => UndoSteps(o, seq)).ToList();
        foreach (var o in order)
        {
            // The open batch of every chain touched by the steps is closed as well.
            OpenBatches.Remove(o.ChainKey);
        }

        return new OperationResultDto { Ok = true, OperationId = top.Id, Count = group.Count, Changed = FinishCommit(order) };
    }

    OperationResultDto RedoNext(ScopeRefDto chain)
    {
        OpenBatches.Remove(OpChains.Key(chain));
        var group = RedoTarget(chain);
        if (group == null)
        {
            return null;
        }

        var refusal = CheckReversal(group, "redo");
        if (refusal != null)
        {
            return Refused(refusal, null);
        }

        long seq = LastTx + 1;
        LastTx = seq;
        UndoRedoTxKinds[seq] = "redo";
        // Redo replays ops oldest first, and the result reports the oldest op's id.
        var ordered = group.OrderBy(LastTxId).ToList();
        var order = ordered.SelectMany(o => RedoSteps(o, seq)).ToList();
        foreach (var o in order)
        {
            OpenBatches.Remove(o.ChainKey);
        }

        return new OperationResultDto { Ok = true, OperationId = ordered[0].Id, Count = group.Count, Changed = FinishCommit(order) };
    }

    /// <summary>
    /// Whether the operation opId is currently undoable. Unknown ops are false (not recorded, so
    /// not undoable).
    /// </summary>
    public bool CanUndo(string opId)
    {
        // An id that is not in the log is never undoable.
        if (!_opsById.TryGetValue(opId, out var op))
        {
            return false;
        }

        return HasTransition(op, "undo") && TransitionRefusal(op, "undo") == null;
    }

    /// <summary>
    /// Whether the operation in the audit log with this id is currently redoable.
    /// </summary>
    public bool CanRedo(string opId)
    {
        if (!_opsById.TryGetValue(opId, out var op))
        {
            return false;
        }

        return HasTransition(op, "redo") && TransitionRefusal(op, "redo") == null;
    }

    /// <summary>
    /// An op is self-contained when it is not baked, is a page kind, or is a group whose sub-ops
    /// are all self-contained, checked recursively.
    /// </summary>
    bool IsSelfContained(Op op) => !op.Baked || OperationRegistry.PageKinds.Contains(op.Kind) || op.IsGroup && SubOps(op.Id).All(IsSelfContained);

    /// <summary>
    /// A group supports a direction if any of its sub-ops' kinds supports it.
    /// </summary>
    bool HasTransition(Op op, string direction) =>
        op.IsGroup ? SubOps(op.Id).Any(o => OperationRegistry.Supports(o.Kind, direction)) : OperationRegistry.Supports(op.Kind, direction);

    RefusalDto TransitionRefusal(Op op, string direction)
    {
        // An ungrouped op must belong to the current undo or redo target of its chain. A grouped
        // child skips this check.
        var group = op.GroupId == null
            ? (direction == "undo" ? UndoTarget(op.Chain)?.Item2 : RedoTarget(op.Chain))
            : null;
        if (op.GroupId == null && group?.Contains(op) != true)
        {
            return Refusal("invalidTransition", null);
        }

        // A grouped child can be redone only when the transaction LastTxIfTransition returns for
        // "undone" is tagged "undo" in UndoRedoTxKinds.
        if (op.GroupId != null && direction == "redo" && UndoRedoTxKinds.GetValueOrDefault(LastTxIfTransition(op, "undone")) != "undo")
        {
            return Refusal("invalidTransition", null);
        }

        // The reversal check covers the whole target group, or only the op itself for a grouped
        // child.
        return CheckReversal(group ?? [op], direction);
    }

    RefusalDto NewerGroupChildRefusal(ScopeRefDto chain, Op top)
    {
        // Finds the group child with the latest transaction on the chain.
        var newer = ScopeOps(chain).Where(o => o.GroupId != null).MaxBy(LastTxId);
        return newer == null || top != null && LastTxId(newer) <= LastTxId(top)
            ? null
            : Refusal("groupChildNewer", new Dictionary<string, object> { ["groupId"] = newer.GroupId! });
    }

    List<Op> GroupOpsIn(ScopeRefDto chain, string groupId) => ScopeOps(chain).Where(o => o.GroupId == groupId).ToList();
}
