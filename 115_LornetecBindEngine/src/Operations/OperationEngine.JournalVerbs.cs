/*
 * Applies journal verbs (apply, discard, reconsider, withdraw, amend, undo, redo) to ops by
 * appending history records at a transaction id, and returns the ops the verb touched. A group op
 * acts through its members via subOpsMatching, while a single op first reads its current state
 * through State and then records the transition with recordTx. State and history queries such as
 * transition and LastLiveTx read the ordered History list, so records must be appended in tx
 * order. Verbs on corpus-changing kinds also call persistMarkCarry and SettleSuccessors and append
 * the successor ops they return. amendOp validates an amendment message and may route the op to a
 * redaction set chosen or created by presetSet.
 */
using System.Text.Json.Nodes;
using Lornetec.Bind.Engine.Redaction;
using Lornetec.Bind.Engine.Views;
using Lornetec.Bind.Types;
using static Lornetec.Bind.Engine.Operations.MatterJson;

namespace Lornetec.Bind.Engine.Operations;

/// <summary>Applies the journal verbs to ops and stamps their history records.</summary>
internal sealed partial class OperationEngine : IUndoQuery, IViewLog
{
  /// <summary>
  /// Dispatches on the message's "kind"; any unknown kind, or a verb the op's current state does
  /// not allow, yields an empty list, so callers treat an empty result as "nothing happened".
  /// </summary>
  internal List<Op> applyOp(Op op, JsonObject msg, long tx, JsonObject criteria = null)
  {
    string kind = Str(msg, "kind");
    if (op.IsGroup)
    {
      var subs = SubOps(op.Id);
      switch (kind)
      {
        case "apply":
          {
            var @new = subOpsMatching("applied", Applied, ref subs);
            // Revisions are taken per member in the same order as @new, so the index i in the
            // SelectMany below pairs each member with its own revision.
            var revisions = @new.Select(RevisionOf).ToList();
            if (@new.Any(PersistsOnApply)) persistMarkCarry();
            var due1 = new List<Op>();
            due1.AddRange(@new);
            // Each applied member's successors are settled with that member's revision and
            // appended after all the members themselves.
            due1.AddRange(@new.ToList().SelectMany((_, i) => SettleSuccessors(tx, revisions[i], false)));
            return due1;
          }

        case "discard":
          return subOpsMatching("discarded", oo => oo.Kind != "discardRevision", ref subs);
        case "reconsider":
          {
            // For a group, transition returns the latest discard tx across its members. Only
            // members discarded in that same tx come back: with members discarded at tx 5 and tx
            // 9, only the tx-9 member is reconsidered.
            var lastDiscarded = transition(op, ["discarded"]);
            return subOpsMatching("reconsidered", oo => transition(oo, ["discarded"]) == lastDiscarded, ref subs);
          }
        case "undo":
          {
            var gone = subOpsMatching("undone", oo => oo.Kind != "discardRevision", ref subs);
            return [.. gone, .. DiscardRevisionCascade(gone, tx)];
          }
        case "redo":
          {
            // As with reconsider, only members undone in the group's latest undo tx are redone.
            var lastUndone = transition(op, ["undone"]);
            var back = subOpsMatching("redone", oo => transition(oo, ["undone"]) == lastUndone, ref subs);
            var revisions = back.Select(RevisionOf).ToList();
            // When no redone member has a revision, nothing needs persisting or settling.
            if (!revisions.Any(tx0 => tx0 != null)) return back;
            persistMarkCarry();
            var due2 = new List<Op>();
            due2.AddRange(back);
            due2.AddRange(back.ToList().SelectMany((_, i) => SettleSuccessors(tx, revisions[i], false)));
            return due2;
          }

        default:
          return [];
      }
    }
    string state = State(op);
    switch (kind)
    {
      case "apply":
        {
          // Apply needs a pending op that is not already visible; anything else is a no-op.
          if (state != "pending" || visible(op)) return [];
          recordTx(op, "applied", tx, ExtraFor(criteria), null);
          // Kinds that do not change the corpus need no carry persistence or successor settling.
          if (!PersistsOnApply(op)) return [op];
          var revision = RevisionOf(op);
          persistMarkCarry();
          var primary = op;
          var settled = SettleSuccessors(tx, revision, false);
          var due3 = new List<Op>(1 + settled.Count)
          {
            primary
          };
          due3.AddRange(settled);
          return due3;
        }

      case "discard":
        {
          // An applied redaction is discarded in two steps at the same tx: it is recorded undone
          // first and then treated as pending. This holds when its first record is "staged", and
          // always for redactPage and redactImage.
          bool preApplyRedaction = state == "applied" &&
                                     OperationRegistry.RedactionKinds.Contains(op.Kind) &&
                                     (op.History[0].Transition == "staged" || op.Kind is "redactPage" or "redactImage");
          if (preApplyRedaction) { recordTx(op, "undone", tx); state = "pending"; }
          if (state != "pending") return [];
          recordTx(op, "discarded", tx, ExtraFor(criteria), null);
          var due4 = new List<Op>(1)
          {
            op
          };
          return due4;
        }

      case "reconsider":
        {
          if (state != "discarded") return [];
          recordTx(op, "reconsidered", tx, ExtraFor(criteria), null);
          var due5 = new List<Op>(1)
          {
            op
          };
          return due5;
        }

      case "withdraw":
        {
          // Withdrawal needs a pending op for which Withdrawn also holds.
          if (state != "pending" || !Withdrawn(op)) return [];
          recordTx(op, "withdrawn", tx, ExtraFor(criteria), null);
          var due6 = new List<Op>(1)
          {
            op
          };
          return due6;
        }

      case "amend":
        {
          List<Op> @out = amendOp(op, state, msg, tx, ExtraFor(criteria));
          // State is read again rather than reusing state, because amendOp may already have
          // recorded "discarded". Only an amendment with notFor that left the op pending and not
          // visible also applies it.
          if (Str(msg, "notFor") != null && @out.Count > 0 && State(op) == "pending" && !visible(op))
            recordTx(op, "applied", tx, ExtraFor(criteria), null);
          return @out;
        }

      case "undo":
        {
          if (state != "applied") return [];
          // Captured before recording the undo so the live tx refers to the op's earlier history.
          var lastLive = transition(op, LiveTransitions);
          recordTx(op, "undone", tx);
          // Undoing a discardRevision redoes each op in _log whose latest undone tx equals
          // this op's lastLive tx.
          var revert = op.Kind == "discardRevision"
                         ? _log.Where(r => transition(r, ["undone"]) == lastLive).ToList()
                         : [];
          foreach (var rv in revert) recordTx(rv, "redone", tx);
          var cascaded = DiscardRevisionCascade([op], tx);
          var due7 = new List<Op>(1 + revert.Count + cascaded.Count)
          {
            op
          };
          due7.AddRange(revert);
          due7.AddRange(cascaded);
          return due7;
        }

      case "redo":
        {
          // Unlike the other verbs, redo checks undone-ness through OpStates rather than the state
          // string.
          if (!OpStates.IsUndone(op)) return [];
          var lastUndone = transition(op, ["undone"]);
          recordTx(op, "redone", tx);
          // Redoing a discardRevision undoes again each op in _log whose latest redone tx
          // matches this op's latest undone tx.
          var undone = op.Kind == "discardRevision"
                         ? _log.Where(r => transition(r, ["redone"]) == lastUndone).ToList()
                         : [];
          foreach (var rv in undone) recordTx(rv, "undone", tx);
          if (!PersistsOnApply(op)) return [op, .. undone];
          var revision = RevisionOf(op);
          // Without a revision there is nothing to settle, so the op and any re-undone ops are
          // returned as is.
          if (!revision.HasValue) return [op, .. undone];
          persistMarkCarry();
          var settled = SettleSuccessors(tx, revision, false);
          var due8 = new List<Op>(1 + undone.Count + settled.Count)
          {
            op
          };
          due8.AddRange(undone);
          due8.AddRange(settled);
          return due8;
        }

      default:
        return [];
    }
  }

  private List<Op> amendOp(Op op, string state, JsonObject msg, long tx, JsonObject criteria)
  {
    string outcome = Str(msg, "redactionSetId");
    string reasonCode = Str(msg, "reasonCode");
    string notFor = Str(msg, "notFor");
    JsonArray rects = msg["rects"] as JsonArray;
    int? page = Int(msg, "page");
    MarkCarry carried = CarryOf(op);
    // Rejects the amendment unless the op is a pending redaction kind and at least one field is
    // given. notFor excludes both redactionSetId and rects. Rects need a carry and a non-empty
    // array. A page needs rects and must lie between 1 and the document's page count at the op's
    // source version, a count taken as 0 when the document is missing.
    if (state != "pending" || !OperationRegistry.RedactionKinds.Contains(op.Kind)
        || (outcome == null && reasonCode == null && notFor == null && rects == null)
        || (notFor != null && outcome != null)
        || (rects != null && (carried == null || rects.Count == 0 || notFor != null))
        || (page != null && (rects == null || page < 1
                             || page > (Doc(Snapshot, op.DocumentId) is { } doc ? Pages(doc, op.SourceVersion) : 0))))
      return [];
    // Null when the op has no mark id or no entry exists for it; before and after are then built
    // from default set and reason.
    JsonObject mark = op.MarkId == null ? null : MarkEntriesById.GetValueOrDefault(op.MarkId)?.Run();
    var (redactionSetId, reason) = mark != null ? SetAndReason(mark) : default;
    // The target set defaults to the mark's current set when no redactionSetId is sent.
    string moveToSetId = outcome ?? redactionSetId;
    if (notFor is not null)
    {
      // Narrows the current set's hiddenFrom, or an empty audience when the set is not found; a
      // null result rejects the amendment.
      var narrowed = Audiences.Narrowed(Snapshot, Audiences.SetOf(Snapshot, redactionSetId)?["hiddenFrom"] as JsonObject ?? new JsonObject(), notFor);
      if (narrowed is null) return [];
      // If the narrowed audience would hide nobody, the op is discarded instead of amended, with
      // notFor kept in the record.
      if (Audiences.HidesNobody(narrowed))
      { criteria["notFor"] = notFor; recordTx(op, "discarded", tx, criteria); return [op]; }
      moveToSetId = presetSet(narrowed);
    }
    var before = eff(redactionSetId, reason);
    // The reason falls back to the mark's existing reason when no reasonCode is sent.
    var after = eff(moveToSetId, reasonCode ?? reason);
    // voided is the same object as before, so the rects written below land in the before side of
    // the record.
    JsonObject voided = before;
    if (rects != null && mark is not null)
    {
      voided["rects"] = oneR(mark, op);
      var @new = new JsonObject { ["rects"] = rects.DeepClone() };
      // The new rects go through MarkGeometry.Sent with the page's spec and the mark's intent; the
      // resulting rects and intent become the after side.
      Lornetec.Bind.Engine.Redaction.MarkGeometry.Sent(@new, spec(op.DocumentId, op.SourceVersion, page ?? PageOf(mark, op)), intentOf(mark, op));
      after["rects"] = @new["rects"].DeepClone();
      Put(after, "intent", @new["intent"]?.DeepClone());
      // A page change is recorded only when the page differs from the mark's current page.
      if (page is not null && page != PageOf(mark, op)) { before["page"] = PageOf(mark, op); after["page"] = page; }
      // The carry is re-stamped as rewritten and stored, and its quality is cleared.
      criteria["carried"] = carry(carried with { Match = MarkCarryMatch.Rewritten, Quality = null, PlacedBy = MarkCarryPlacedBy.Stored });
    }
    criteria["amended"] = new JsonObject { ["before"] = before, ["after"] = after };
    if (notFor is not null) criteria["notFor"] = notFor;
    recordTx(op, "amended", tx, criteria);
    return [op];
  }

  /// <summary>The set whose audience is this one: an existing redaction set already
  /// hiding exactly this audience, else a new set, named after the matching preset when
  /// there is one, that the snapshot will carry.</summary>
  private string presetSet(JsonObject audience)
  {
    // Audiences are matched by rule key, first against existing redaction sets and then against
    // the audience list's presets.
    var key = Audiences.RuleKey(audience);
    var set = MatterJson.Objects(Snapshot, "redactionSets").FirstOrDefault(s => Audiences.RuleKey(s["hiddenFrom"] as JsonObject) == key);
    if (set is not null) return Str(set, "id");
    var preset = MatterJson.Objects(Snapshot["audienceList"], "presets").FirstOrDefault(p => Audiences.RuleKey(p["hiddenFrom"] as JsonObject) == key);
    // A new set takes the matching preset's id, or a fresh token id when no preset matches.
    var sources = new JsonObject { ["id"] = (preset is not null ? Str(preset, "id") : null) ?? Token("set") };
    sources["hiddenFrom"] = audience.DeepClone();
    MatterJson.Put(sources, "preset", preset is not null ? Str(preset, "id") : null);
    NewRedactionSets.Add(sources);
    // The set is tracked in NewRedactionSets and also added to the snapshot as a deep clone, so
    // the two copies are separate objects.
    Items(Snapshot, "redactionSets").Add(sources.DeepClone());
    return Str(sources, "id");
  }

  /// <summary>The verbs whose application changes the corpus.</summary>
  private static bool PersistsOnApply(Op op)
    => op.Kind is "adoptVersion" or "addVersionEntry" or "setEntryVersion"
                    or "sourceChange.newDocument";

  /// <summary>Appends one history record at tx and marks the op as touched; a group records
  /// nothing of its own.</summary>
  private void recordTx(Op op, string transition, long tx, JsonObject extra = null, string txKind = null)
  {
    // LastAppendedTx advances even for a group, which then returns before recording.
    LastAppendedTx = Math.Max(LastAppendedTx, tx);
    if (op.IsGroup) return;
    // An unspecified txKind comes from the tx's undo/redo kind, else "reversal" for a reversal tx,
    // else stays null.
    txKind ??= UndoRedoTxKinds.GetValueOrDefault(tx) ?? (ReversalTxIds.Contains(tx) ? "reversal" : null);
    op.History.Add(new Rec(transition,
                           Options.Actor,
                           IsoNow(Options.Clock.UtcNow),
                           tx,
                           txKind,
                           extra is { Count: > 0 } ? extra : null));
    DirtyOps.Add(op);
  }

  /// <summary>The tx of op's latest history record whose transition is one of foldsIn;
  /// a group takes the latest among its members; -1 when there is none.</summary>
  private long transition(Op op, string[] foldsIn)
  {
    if (op.IsGroup)
      return
        SubOps(op.Id).Select(oo => transition(oo, foldsIn)).Prepend(-1).Max();
    long @out = -1;
    foreach (var record in op.History)
      if (foldsIn.Contains(record.Transition)) @out = record.TxId;
    return @out;
  }

  /// <summary>The tx of op's latest "applied" record, or "redone" record not made by an
  /// undo tx; a group takes the latest among its members; -1 when there is none.</summary>
  private long LastLiveTx(Op op)
  {
    if (op.IsGroup)
      return
        SubOps(op.Id).Select(LastLiveTx).Prepend(-1).Max();
    long @out = -1;
    foreach (var record in op.History)
      if (record.Transition == "applied" ||
          (record.Transition == "redone" && UndoRedoTxKinds.GetValueOrDefault(record.TxId) != "undo"))
        @out = record.TxId;
    return @out;
  }

  /// <summary>A group's member ops.</summary>
  private IReadOnlyList<Op> SubOps(string op)
    => OpsByGroup.GetValueOrDefault(op) ?? [];
  /// <summary>
  /// The ops sharing the scope's chain key, or an empty list when the chain has none.
  /// </summary>
  private IReadOnlyList<Op> ScopeOps(ScopeRefDto s)
    => OpsByChain.GetValueOrDefault(OpChains.Key(s)) ?? [];

  /// <summary>One op's state. A group reads its members together: the first state in
  /// priority order that any member holds, else "discarded"; an empty group that carries
  /// covers is live with no members of its own.</summary>
  public string State(Op op)
  {
    if (!op.IsGroup)
      return OpStates.Of(op);
    var states = SubOps(op.Id).Select(OpStates.Of).ToHashSet();
    // A group with no members but a "covers" payload reads as applied.
    if (states.Count == 0 && op.Payload["covers"] != null) return "applied";
    // With members pending and discarded, the first of those two in StatePriority wins; a group
    // whose members hold no listed state reads as "discarded".
    return StatePriority.FirstOrDefault(states.Contains) ?? "discarded";
  }
}
