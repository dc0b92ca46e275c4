/*
 * Filters operations for a bulk state transition and undoes the latest transaction over a set of
 * documents. BulkScope.Matches tests an operation against FromState, OpIds, the Scope object and
 * the request criteria. Selects can also skip operations whose search still runs. PreviousIntent
 * picks the intent to carry, and Rehide amends a pending redaction into a set hidden from an
 * audience. Search liveness is cached per key, so StillSearched runs once per key. UndoMany
 * reverses the highest transaction id touching the reach under a fresh id that later undos skip.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using Lornetec.Bind.Engine.Redaction;
using Lornetec.Bind.Engine.Views;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Operations;

internal sealed partial class OperationEngine : IUndoQuery, IViewLog {
  sealed partial class BulkScope {
    /// <summary>
    /// Whether an operation falls inside the bulk transition's scope and criteria.
    /// </summary>
    internal bool Matches(Op o) {
      // Rereads the mark body on each call; it is null when the operation has no mark or its id is
      // not in marks.
      JsonObject? Mark() =>
          o.MarkId is null ? null : Engine.marks.GetValueOrDefault(o.MarkId)?.Body();

      // Group operations never match. The operation's state must equal FromState exactly.
      if (o.IsGroup || Engine.State(o) != FromState)
        return false;
      if (OpIds is not null && !OpIds.Contains(o.Id))
        return false;

      var scope = Scope;
      // Each scope key is optional, and only keys present in Scope narrow the match. Checks run in
      // order, and the first failure returns false.
      if (MatterJson.Str(scope, "groupId") is { } gid && o.GroupId != gid)
        return false;
      if (MatterJson.Str(scope, "patternId") is { } pid) {
        var crit = MatterJson.Str(Mark(), "criterion");
        var kind = Mark() is { } pm ? RefOf(pm)?.Type : null;
        if (!DecisionGroups.OfPattern(crit, kind, pid))
          return false;
      }
      if (MatterJson.Str(scope, "term") is { } term) {
        var it = Mark();
        // A term scope rejects any operation without a mark.
        if (it is null || !DecisionGroups.OfTerm(MatterJson.Str(it, "criterion"),
                                                 SetGroupOf(it, JG8fAvVeAgs), term))
          return false;
      }
      if (MatterJson.Str(scope, "setId") is { } sid) {
        var it = Mark();
        // Without a mark the set id compares as null, so a non-null setId never matches it.
        if (!((it is null ? null : Engine.RdSet(it).Item1) == sid))
          return false;
      }
      // Compares against the state of the mark's earlier decision after Repeatable filters it. No
      // mark, or no repeatable decision, yields null, which never equals a set pv.
      if (Request.Criteria.Previous is { } pv
        && (o.MarkId is null || Repeatable(Engine.InfoOf(o.MarkId)?.Previous)?.State != pv))
        return false;
      // The page comes from PageOf when a mark exists, else from the operation itself. For
      // example, scope page 3 rejects a mark found on page 4.
      if (MatterJson.Int(scope, "page") is { } page
        && (Mark() is { } pg ? PageOf(pg, o) : o.Page) != page)
        return false;
      if (MatterJson.Str(scope, "documentId") is { } ds && o.DocumentId != ds)
        return false;
      // Both sides compare by HitText.Key. A missing mark text is keyed as an empty string.
      if (MatterJson.Str(scope, "text") is { } txt
        && HitText.Key(MatterJson.Str(Mark(), "text") ?? "") != HitText.Key(txt))
        return false;
      if (Request.Criteria.Undecided == true && IsDecided(o))
        return false;
      // A mark without a position tests the default HitPosition, so listing the default admits
      // such marks.
      if (Request.Criteria.Positions is { } ps
        && !ps.Contains(MatterJson.Str(Mark(), "position") is { } pos
                          ? ViewJson.Enum<HitPosition>(pos)
                          : default)) {
        return false;
      }
      if (M4QfAhAc1Le is not null && !M4QfAhAc1Le.Contains(o.DocumentId))
        return false;
      if (tPcfAaq4arR is not null && !tPcfAaq4arR.Contains(o.DocumentId))
        return false;
      // Keys join document id and source version as "doc@version", so only that exact version
      // matches.
      if (DocumentVersionKeys is not null && !DocumentVersionKeys.Contains($"{o.DocumentId}@{o.SourceVersion}"))
        return false;
      if (Request.Criteria.Group is { } cgroup) {
        var t = Mark();
        var gp = t?["group"];
        // Only the first element of DecisionGroups.Of's result is compared with the requested
        // group.
        if (DecisionGroups.Of(o.Origin, MatterJson.Str(t, "criterion"),
                              MatterJson.Str(t, "text"),
                              gp is null ? null : MatterJson.Read<NameGroupRef>(gp)).Item1 != cgroup)
          return false;
      }
      // Admits has the final say once every scope and criteria check passes.
      return Admits(o);
    }

    /// <summary>Whether any search key of the operation's mark still runs.</summary>
    internal bool HasLiveSearch(Op o) =>
        o.MarkId is not null
        && Engine.marks.TryGetValue(o.MarkId, out var held)
        && SearchKeys(held.Body(), JG8fAvVeAgs).Any(IsLive);

    /// <summary>
    /// Excluded keys are never live and are not cached. Any other key calls StillSearched on first
    /// lookup only.
    /// </summary>
    internal bool IsLive(string k) {
      if (ExcludedKeys.Contains(k))
        return false;
      return LiveByKey.TryGetValue(k, out var live)
          ? live
          : (LiveByKey[k] = Engine.StillSearched(k));
    }

    /// <summary>
    /// The intent to carry: the fixed one, or the one the mark's earlier decision repeats.
    /// </summary>
    internal JsonObject? PreviousIntent(Op o) {
      // Without repetition every operation gets the same FixedIntent, which may be null.
      if (!RepeatPrevious)
        return FixedIntent;
      var previous = o.MarkId is null
          ? null
          : Repeatable(Engine.InfoOf(o.MarkId)?.Previous)?.State;
      // An earlier apply maps to an apply intent and a discard to a discard intent. Any other
      // state, or none, gives null.
      return previous switch {
        PreviousDecision.Applied => Intent("apply"),
        PreviousDecision.Discarded => Intent("discard"),
        _ => null
      };
    }

    /// <summary>
    /// Moves a pending redaction into a set hidden from the chosen audience, when its
    /// current set does not hide it already.
    /// </summary>
    internal void Rehide(Op o) {
      var audience = Audience is null ? null : MatterJson.Str(Audience, "audienceId");
      // Rehide acts only for a known audience id and a pending, unlocked operation whose mark
      // exists.
      if (audience is null || Engine.State(o) != "pending"
        || Engine.IsLocked(o) || o.MarkId is null)
        return;
      if (Engine.marks.GetValueOrDefault(o.MarkId)?.Body() is not { } mark)
        return;

      var setId = Engine.RdSet(mark).Item1;
      // A set without hiddenFrom falls back to the second tier's id in the audience list, or null
      // when there are fewer than two tiers.
      var hidden = Audiences.SetOf(Engine.Snapshot, setId)?["hiddenFrom"] as JsonObject
        ?? new JsonObject {
          ["from"] = MatterJson.Objects(Engine.Snapshot["audienceList"], "tiers")
                       .ElementAtOrDefault(1) is { } tier
                       ? MatterJson.Str(tier, "id")
                       : null
        };
      // Only a redaction already in a set can count as hidden. With a null setId a rule is always
      // sought.
      if (setId is not null && Audiences.Hides(Engine.Snapshot, hidden, audience))
        return;

      // The rule lookup gets the set's own hiddenFrom or an empty object, not the fallback built
      // above.
      var rule = Audiences.HidingRuleFor(
          Engine.Snapshot, audience,
          Audiences.SetOf(Engine.Snapshot, setId)?["hiddenFrom"] as JsonObject ?? new JsonObject());
      if (rule is null)
        return;
      // The amend moves the redaction into the rule's set, and the resulting operations accumulate
      // in AppliedOps.
      AppliedOps.AddRange(Engine.Apply(o, new JsonObject {
        ["kind"] = "amend",
        ["redactionSetId"] = Engine.SetIdOf(rule)
      }, ON6fA12N2im, YPyfA91oINJ));
    }

    /// <summary>
    /// With SkipLive set, an operation whose mark still has a live search is left out.
    /// </summary>
    internal bool Selects(Op o) => Matches(o) && (!SkipLive || !HasLiveSearch(o));
  }

  /// <summary>Remembers, per search key, whether that search still runs.</summary>
  sealed class SearchMemo(OperationEngine engine, Dictionary<string, bool> cache) {
    /// <summary>
    /// Same per-key caching as IsLive but without exclusions, using a dictionary the caller
    /// supplies.
    /// </summary>
    public bool Live(string key) =>
        cache.TryGetValue(key, out var live) ? live : (cache[key] = engine.StillSearched(key));

    /// <summary>
    /// The "p:" and "t:" prefixes keep pattern and term keys apart in one cache.
    /// </summary>
    public bool Pattern(string p) => Live("p:" + p);

    public bool Term(string t) => Live("t:" + t);
  }

  static bool IsText(JsonNode? item, string? text) => (string?)item == text;

  /// <summary>
  /// Undoes the latest transaction that touched a document in the reach: the redaction
  /// effects it settled go back and the find runs it withdrew are restored. Returns null
  /// when there is nothing to undo.
  /// </summary>
  OperationResultDto? UndoMany(JsonObject? reach) {
    var docIds = DocsOf(reach).Select(d => MatterJson.Str(d, "id")!).ToHashSet();
    // Live search keys are built lazily, only when a withdrawn operation is checked.
    HashSet<string>? liveKeys = null;

    bool KeptSearch(Op o) =>
        o.MarkId is not null
        && marks.GetValueOrDefault(o.MarkId)?.Body() is { } mark
        && (liveKeys ??= LiveSearchKeys()).Contains(SearchKey(mark, o));

    bool Touches(FindRequestDto r) =>
        DocsOf(MatterJson.Node<Reach>(r.Reach) as JsonObject)
          .Any(d => docIds.Contains(MatterJson.Str(d, "id")!));

    // Takes decided or settled redactions, plus withdrawn ones whose search no longer runs. Each
    // must lie in a reach document, and its last transaction must not be an earlier undo.
    var affected = ops
      .Where(o => OperationRegistry.RedactionKinds.Contains(o.Kind)
        && (IsDecided(o) || IsSettled(o)
            || (o.History[^1].Transition == "withdrawn" && !KeptSearch(o)))
        && !lawDocs.Contains(o.History[^1].TxId)
        && docIds.Contains(o.DocumentId))
      .ToList();
    var withdrawn = ops
      .Where(o => o.IsGroup
        && o.History is [.., { Transition: "withdrawn" }]
        && o.Payload["run"]?["request"] is JsonObject request
        && Touches(MatterJson.Read<FindRequestDto>(request)))
      .ToList();
    // Latest withdrawal id from runs and withdrawn groups touching the reach, or -1 when there is
    // none.
    var lastWithdrawal = runs
      .Where(r => Touches(r.Request))
      .SelectMany(r => r.Withdrawn ?? [])
      .Select(w => w.TxId)
      .Concat(withdrawn.Select(g => g.History[^1].TxId))
      .DefaultIfEmpty(-1L)
      .Max();
    if (affected.Count == 0 && lastWithdrawal < 0)
      return null;

    // Only one transaction is undone. For example, redactions last at 12 and 15 with a withdrawal
    // at 14 give tx 15, and only the redaction at 15 is reversed.
    var tx = Math.Max(affected.Select(o => o.History[^1].TxId).DefaultIfEmpty(-1L).Max(),
                      lastWithdrawal);
    // The new id goes into lawDocs, so this undo's own events are excluded from later undos.
    var doc = ++lawSeq;
    lawDocs.Add(doc);
    var settled = affected.Where(o => o.History[^1].TxId == tx).ToList();
    var taken = withdrawn.Where(g => g.History[^1].TxId == tx).ToList();
    foreach (var o in taken)
      GroupEvent(o, "reconsidered", doc, "reversal");
    // Withdrawals at tx are stripped from every run, and an emptied list becomes null.
    for (var i = 0; i < runs.Count; i++) {
      var ws = runs[i].Withdrawn;
      if (ws is null || !ws.Any(w => w.TxId == tx))
        continue;
      var kept = ws.Where(w => w.TxId != tx).ToList();
      runs[i] = runs[i] with { Withdrawn = kept.Count > 0 ? kept : null };
    }
    // When tx came only from withdrawals, the reconsidered groups are reported with Count 0.
    if (settled.Count == 0) {
      return new OperationResultDto {
        Ok = true,
        OperationId = taken.FirstOrDefault()?.Id,
        Count = 0,
        Changed = taken.Count > 0 ? ReadOps(taken) : NoOps()
      };
    }
    foreach (var o in settled) {
      var last = o.History[^1];
      if (last.Transition == "applied") {
        // prior means the entry before the last holds an amendment from the same transaction as
        // the apply. amend also requires the entry two before the last to be an amended
        // transition.
        var prior = o.History is [.., { } p, _] && p.Amended is not null && p.TxId == last.TxId;
        var amend = prior && o.History is [.., { Transition: "amended" }, _, _];
        if (prior) {
          var was = o.History[^2].Amended;
          if (was is not null) {
            // Swapping before and after reverses the amendment.
            Event(o, "amended", doc, new JsonObject {
              ["amended"] = new JsonObject {
                ["before"] = was["after"]?.DeepClone(),
                ["after"] = was["before"]?.DeepClone()
              }
            });
          }
        }
        // When amend holds, the reversed amendment stands alone and no undone event is written.
        if (!amend)
          Event(o, "undone", doc);
      } else if (last.Transition is "discarded" or "withdrawn") {
        // A discarded or withdrawn redaction is reconsidered, then applied again if its first
        // history entry was applied.
        Event(o, "reconsidered", doc);
        if (o.History[0].Transition == "applied")
          Event(o, "applied", doc);
      } else if (last.Amended is not null) {
        // Swaps the amendment back. A carry is kept, but its match becomes approximate and its
        // quality is cleared.
        var trail = new JsonObject {
          ["amended"] = new JsonObject {
            ["before"] = last.Amended["after"]?.DeepClone(),
            ["after"] = last.Amended["before"]?.DeepClone()
          }
        };
        if (last.Carried is { } lastCarried) {
          trail["carried"] = CarryNode(MatterJson.Read<MarkCarry>(lastCarried) with {
            Match = MarkCarryMatch.Approximate,
            Quality = null
          });
        }
        Event(o, "amended", doc, trail);
      }
      _ = gKeyOf.Remove(o.ChainKey);
    }
    return new OperationResultDto {
      Ok = true,
      OperationId = settled[0].Id,
      Count = settled.Count,
      Changed = ReadOps([.. settled, .. taken])
    };
  }
}
