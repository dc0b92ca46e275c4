/*
 * Decides whether an undo or redo may go ahead, picks which Ops it acts on, and writes pending
 * engine changes to the session's Operation Log and snapshot store. CheckReversal runs its checks
 * in a fixed order and returns the first refusal it meets. Those checks include kind-specific ones
 * from OperationRegistry, with CheckVersionReversal as the fallback. UndoTarget and RedoTarget
 * group Ops by the tx id of their last History record, so a whole transaction is reversed
 * together. Flush drains the dirty collections filled by other engine methods and clears each one
 * after writing it.
 */
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Nodes;
using Lornetec.Bind.Engine.Matter;
using Lornetec.Bind.Engine.Views;
using Lornetec.Bind.Text;
using Lornetec.Bind.Types;
using Lornetec.Platform;
using log4net;

namespace Lornetec.Bind.Engine.Operations;

/// <summary>The Operation Engine: it appends Ops (and History transitions) to the Operation Log, satisfies undo/redo by transition, and writes the read-model Snapshot.</summary>
internal sealed partial class OperationEngine : IUndoQuery, IViewLog
{
    /// <summary>The refusal, if any, of undoing or redoing <paramref name="ops" /> in the given direction ("undo" or "redo"), null when it may go ahead.</summary>
    private RefusalDto? CheckReversal(List<Op> ops, string direction)
    {
        // Each Op is followed by the log members whose GroupId is its Id, so the checks below also
        // cover a group's children.
        List<Op> affected = [.. ops.SelectMany(op => _log.Where(member => member.GroupId == op.Id).Prepend(op))];
        // The final-version rule applies only to undo, and a single child changed before the
        // bundle's final version blocks the whole request.
        if (affected.Any(op => direction == "undo" && IsBeforeFinal(op))) {
            return Refuse("beforeFinal", null);
        }
        // Reversibility is checked on the requested Ops only, not on their group children.
        if (!ops.All(IsReversible)) {
            return Refuse("fixtureOperation", null);
        }
        foreach (Op op in affected) {
            RefusalDto? refusal = direction == "redo" ? CheckRedoTarget(op.Kind, op.Payload) : null;
            // A registered handler that returns null still falls through to CheckVersionReversal,
            // so version checks run for every kind the registry does not refuse.
            refusal ??= OperationRegistry.Find(op.Kind)?.CheckReversal(this, op, direction) ?? CheckVersionReversal(op, direction);
            if (refusal is not null) {
                return refusal;
            }
        }
        // Only the first grouped Op is used, so the list below can hold at most one group id.
        Op? grouped = ops.FirstOrDefault(op => op.GroupId != null);
        if (direction == "undo" && grouped != null) {
            long since = LastTxId(grouped);
            // Strictly later tx ids are counted, so the grouped Op itself and members from its own
            // transaction do not trigger the refusal.
            List<string> groups = [.. _log.Where(op => op.GroupId == grouped.GroupId && LastTxId(op) > since).Select(op => op.GroupId!).Distinct()];
            if (groups.Count > 0) {
                return Refuse("groupChildrenSince", new Dictionary<string, object> { ["groups"] = string.Join(", ", groups) });
            }
        }
        return null;
    }

    /// <summary>The version-related refusal of reversing <paramref name="op" />: a redone entry version whose document no longer has the source version, or an undone adoption of a version other bundles still use.</summary>
    private RefusalDto? CheckVersionReversal(Op op, string direction)
    {
        JsonObject snapshot = Snapshot;
        int? sourceVersion = MatterJson.Int(op.Payload, "sourceVersion");
        bool HasSourceVersion(JsonObject? doc) => doc != null && MatterJson.Objects(doc, "versions").Any(version => MatterJson.Int(version, "version") == sourceVersion);
        // Redoing an entry-version change is refused when the entry's document no longer lists the
        // source version, including when that document is missing.
        if (direction == "redo" && op.Kind is "setEntryVersion" or "addVersionEntry") {
            JsonObject? bundle = MatterJson.Bundle(snapshot, op.BundleId);
            JsonObject? entry = bundle != null ? Tree.FindEntry(bundle["root"]!.AsObject(), MatterJson.Str(op.Payload, "entryId")) : null;
            // A bundle or entry that no longer exists gives no refusal here; other checks decide
            // that case.
            if (entry == null || HasSourceVersion(MatterJson.Doc(snapshot, MatterJson.Str(entry, "documentId")))) {
                return null;
            }
            return Refuse("notFound", null);
        }
        // Beyond this point only an undo of adoptVersion is checked.
        if (direction != "undo" || op.Kind != "adoptVersion") {
            return null;
        }
        // These are bundles other than the Op's own whose versions reference the same document and
        // source version.
        List<string> bundles = [.. MatterJson.Objects(snapshot, "bundles")
            .Where(bundle => MatterJson.Str(bundle, "id") != op.BundleId && MatterJson.Objects(bundle, "versions").Any(version => MatterJson.Str(version, "documentId") == MatterJson.Str(op.Payload, "documentId") && MatterJson.Int(version, "version") == sourceVersion))
            .Select(bundle => MatterJson.Str(bundle, "id")!)];
        if (bundles.Count == 0) {
            return null;
        }
        SnapshotRow? baseRow = _session.Snapshot.BaseRows(SnapshotEntities.Document).FirstOrDefault(row => row.Id == MatterJson.Str(op.Payload, "documentId"));
        // The undo is still allowed when the document's base row already lists the source version,
        // or when another applied adoptVersion brings in the same document and version.
        if (HasSourceVersion(baseRow is not null ? JsonNode.Parse(baseRow.Json)!.AsObject() : null)
            || _log.Any(other => other != op && other.Kind == "adoptVersion" && State(other) == "applied" && MatterJson.Str(other.Payload, "documentId") == MatterJson.Str(op.Payload, "documentId") && MatterJson.Int(other.Payload, "sourceVersion") == sourceVersion)) {
            return null;
        }
        return Refuse("versionInUse", new Dictionary<string, object> { ["version"] = sourceVersion!, ["bundles"] = string.Join(", ", bundles) });
    }

    /// <summary>The latest undoable Op in <paramref name="scope" /> and every undoable Op of its transaction, null when there is nothing to undo.</summary>
    private (Op, List<Op>)? UndoTarget(ScopeRefDto scope)
    {
        List<Op> candidates = Candidates(scope, "undo");
        if (candidates.Count == 0) {
            return null;
        }
        // The strict comparison keeps the earlier candidate on a tie, but the next line collects
        // all Ops of that tx anyway: candidates with tx 4, 7 and 7 give both tx-7 Ops.
        Op latest = candidates.Aggregate((best, next) => LastTxId(next) > LastTxId(best) ? next : best);
        long since = LastTxId(latest);
        return (latest, candidates.Where(op => LastTxId(op) == since).ToList());
    }

    /// <summary>The Ops of the latest undone transaction in <paramref name="scope" />, null when there is none or something was applied after it.</summary>
    private List<Op>? RedoTarget(ScopeRefDto scope)
    {
        // Redo candidates are narrowed to Ops whose current state is undone.
        List<Op> undone = [.. Candidates(scope, "redo").Where(op => State(op) == "undone")];
        if (undone.Count == 0) {
            return null;
        }
        long latest = undone.Max(op => LastTxId(op));
        // Any applied Op with a later tx blocks redo: with undone tx 7 and an applied Op at tx 9
        // the result is null.
        if (!AppliedIn(scope).Any(op => LastTxId(op) > latest)) {
            return [.. undone.Where(op => LastTxId(op) == latest)];
        }
        return null;
    }

    /// <summary>Whether <paramref name="op" /> was last changed before its bundle's latest final version.</summary>
    private bool IsBeforeFinal(Op op)
    {
        JsonObject? bundle = MatterJson.Bundle(Snapshot, op.BundleId);
        JsonObject? latestFinal = bundle != null ? MatterJson.LatestFinal(bundle) : null;
        if (latestFinal == null) {
            return false;
        }
        // Without a txId, timestamps are compared ordinally, which orders them as times only when
        // both use the same sortable format.
        if (MatterJson.Int(latestFinal, "txId") is not { } finalTx) {
            return string.CompareOrdinal(op.History.LastOrDefault()?.At ?? "", MatterJson.Str(latestFinal, "finalisedAt") ?? "") < 0;
        }
        // An Op with no History gets -1 and so counts as before any non-negative final tx.
        long lastTx = op.History.Count > 0 ? op.History[^1].TxId : -1L;
        return lastTx < finalTx;
    }

    /// <summary>Whether <paramref name="op" /> is a pending mark whose carry found no match.</summary>
    private bool IsUncarriedPending(Op op)
    {
        if (op.MarkId != null && State(op) == "pending") {
            MarkCarry? carry = CarryOf(op);
            // A pending mark with no carry at all is not treated as uncarried.
            if (carry is null) {
                return false;
            }
            return carry.Match == MarkCarryMatch.None;
        }
        return false;
    }

    /// <summary>Writes what changed since the last flush: new redaction sets, changed Ops with their new History records and transactions, changed marks, the rewritten snapshot, and removed Ops with their marks.</summary>
    private int Flush()
    {
        IOpLog log = _session.Log;
        ISnapshotStore store = _session.Snapshot;
        foreach (JsonObject set in NewRedactionSets) {
            // The current row count is used as the position, so new sets are appended after the
            // existing base rows in insertion order.
            store.PutBase(SnapshotEntities.RedactionSet, MatterJson.Str(set, "id"), null, store.BaseRows(SnapshotEntities.RedactionSet).Count, set.ToJsonString(SnapshotJson.Options), "");
        }
        RefoldNeeded |= NewRedactionSets.Count > 0;
        NewRedactionSets.Clear();
        FlushFolds();
        // The group parents of dirty children are added so their rows are rewritten too; Distinct
        // and Seq order keep one write per Op in log order.
        IOrderedEnumerable<Op> dirty = DirtyOps
            .Concat(DirtyOps.Where(op => op.GroupId != null).Select(op => _opsById[op.GroupId!]))
            .Distinct()
            .OrderBy(op => op.Seq);
        Dictionary<long, string> txTimes = [];
        foreach (Op op in dirty) {
            OpRow row = op.Row(State(op));
            if (row != op.Persisted) {
                // When only the state differs from the persisted row, just the state is updated;
                // otherwise the full row is written.
                if (op.Persisted is { } persisted && row == persisted with { State = row.State }) {
                    log.PutOpState(row.Id, row.State);
                } else {
                    log.PutOp(row);
                }
                op.Persisted = row;
            }
            // PersistedRecords marks how many History records are already stored, so each record
            // is appended once, with its list index.
            for (int index = op.PersistedRecords; index < op.History.Count; index++) {
                Rec record = op.History[index];
                log.AppendHistory(record.Row(op.Id, index));
                // When several records share a tx, the last one written sets that tx's time.
                txTimes[record.TxId] = record.At;
            }
            op.PersistedRecords = op.History.Count;
        }
        foreach ((long tx, string at) in txTimes) {
            // The tx kind comes from UndoRedoTxKinds, else "reversal" for tx ids in ReversalTxIds,
            // else null.
            log.PutTx(tx, UndoRedoTxKinds.GetValueOrDefault(tx) ?? (ReversalTxIds.Contains(tx) ? "reversal" : null), at);
        }
        DirtyOps.Clear();
        foreach (int index in ChangedMarkIndexes) {
            store.Put(SnapshotEntities.Mark, MarkEntries[index].Key(), null, index, MarkEntries[index].ToJson().ToJsonString(SnapshotJson.Options), "");
        }
        ChangedMarkIndexes.Clear();
        // When DirtyBundles is set, only those bundles are rewritten instead of the whole
        // snapshot.
        if (SnapshotDirty && DirtyBundles is { } bundles) {
            foreach (string bundleId in bundles) {
                WriteBundle(store, Snapshot, bundleId);
            }
        } else if (SnapshotDirty) {
            WriteSnapshot(store, Snapshot);
        }
        SnapshotDirty = false;
        FlushMarkers();
        HashSet<string> removedMarks = new(StringComparer.Ordinal);
        foreach (Op op in RemovedOps) {
            log.RemoveOp(op.Id);
            // A mark counts as removed only when the store reports that it removed the row.
            if (op.MarkId != null && store.Remove(SnapshotEntities.Mark, op.MarkId, "")) {
                removedMarks.Add(op.MarkId);
            }
        }
        if (removedMarks.Count > 0) {
            // FindIndex gives -1 when no entry matches, which Math.Max turns into 0.
            int from = Math.Max(0, MarkEntries.FindIndex(entry => removedMarks.Contains(entry.Key())));
            List<MarkEntry> kept = [.. MarkEntries.Where(entry => !removedMarks.Contains(entry.Key()))];
            // Kept marks from the first removed position onward are rewritten with new positions:
            // marks a, b, c and d with b removed put c at 1 and d at 2.
            for (int index = from; index < kept.Count; index++) {
                store.Put(SnapshotEntities.Mark, kept[index].Key(), null, index, kept[index].ToJson().ToJsonString(SnapshotJson.Options), "");
            }
        }
        // The result is always 0.
        return 0;
    }

    /// <summary>The key that identifies an edit of the given kind on a page of a redaction set, with the geometry or target that distinguishes it.</summary>
    private static string EditKey(string kind, int? page, JsonObject payload, string set)
    {
        // A null page leaves an empty segment; for example, rotating page 3 of set s by 90 degrees
        // gives "rotate|3|s|90".
        string prefix = $"{kind}|{page}|{set}|";
        string? detail = kind switch {
            "redactRects" => payload["rects"]?.ToJsonString(),
            "redactObject" => payload["object"]?.ToJsonString(),
            "rotate" => payload["degrees"]?.ToJsonString(),
            "link" => payload["rect"]?.ToJsonString() + "|" + MatterJson.Str(payload, "targetDocumentId"),
            _ => null
        };
        return prefix + detail;
    }

    /// <summary>
    /// Builds an object with redactionSetId and reasonCode.
    /// </summary>
    private static JsonObject ReasonJson(string set, string reason)
    {
        JsonObject json = new();
        MatterJson.Put(json, "redactionSetId", set);
        MatterJson.Put(json, "reasonCode", reason);
        return json;
    }

    /// <summary>How often each page occurs in <paramref name="pages" />.</summary>
    private static Dictionary<int, int> PageCounts(IReadOnlyList<int> pages)
    {
        // For example, pages [2, 2, 5] give {2: 2, 5: 1}.
        return pages.GroupBy(page => page).ToDictionary(group => group.Key, group => group.Count());
    }

    private static void AddToIndex(Dictionary<string, List<Op>> index, string key, Op op)
    {
        // The list for a key is created the first time that key is used.
        if (!index.TryGetValue(key, out List<Op>? list)) {
            index[key] = list = [];
        }
        list.Add(op);
    }

    /// <summary>The tx id of the last History record of <paramref name="op" /> when it is the given transition, else null.</summary>
    private static long? LastTxIfTransition(Op op, string transition)
    {
        // Returns null when the Op has no History or its last transition is a different one.
        if (op.History is [.., Rec last] && last.Transition == transition) {
            return last.TxId;
        }
        return null;
    }

    /// <summary>
    /// Produces the same shape as ReasonJson, with the code stored under reasonCode.
    /// </summary>
    private static JsonObject CodeJson(string set, string code)
    {
        JsonObject json = new();
        MatterJson.Put(json, "redactionSetId", set);
        MatterJson.Put(json, "reasonCode", code);
        return json;
    }

    private static string HitKey(FindHit hit)
    {
        // Only the first segment's page and rects enter the key, together with the criterion.
        return $"{hit.Criterion}|{hit.Segments[0].Item1}|{hit.Segments[0].Item2["rects"]?.ToJsonString()}";
    }

    private static string RectsKey(int? page, JsonNode? rects)
    {
        // Gives an empty segment when either the page or the rects are null.
        return $"{page}|{rects?.ToJsonString()}";
    }

    private static string FindRequestKey(FindRequestDto request)
    {
        // Two requests share a key only when their serialized JSON is identical, including
        // property order.
        return MatterJson.Node(request).ToJsonString();
    }

    private sealed record Target(string BundleId, string DocumentId, int? SourceVersion, int? Page);
}
