/*
 * Keeps the op log of a matter and checks each incoming operation before it is applied. Append
 * adds a history record to an op, raises LastAppendedTx and marks the op in DirtyOps, and Withdraw
 * relies on it. Check runs a fixed series of gates: "many" batches, matter policy, the registry
 * definition and its scopes, the group, the document and page, the kind's own checks, and for
 * bundle scope the bundle's state, entry node and restructuring rules. It returns the first
 * refusal it meets, or the op with its normalised payload. ViewOps builds views that are cached on
 * each op. BelongsInRemark, EnsureSet and RemovalActionFor read the shared _log, _opsById and
 * Snapshot.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using Lornetec.Bind.Engine.Matter;
using Lornetec.Bind.Engine.Views;
using Lornetec.Bind.Engine.Views.Numbering;
using Lornetec.Bind.Text;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Operations;

internal sealed partial class OperationEngine : IUndoQuery, IViewLog
{
    // building

    void Append(Op op, string id, long tx, string? txKind, JsonObject? extra)
    {
        // LastAppendedTx only moves forward, so appending a record with an older tx leaves it
        // unchanged.
        LastAppendedTx = Math.Max(LastAppendedTx, tx);
        // The actor and the time come from Options, so the clock in use decides the stamp.
        op.History.Add(new Rec(id, this.Options.Actor, MatterJson.IsoNow(this.Options.Clock.UtcNow), tx,
            txKind, extra));
        DirtyOps.Add(op);
    }

    /// <summary>The request with only its enabled patterns and terms, the patterns unaliased;
    /// null when nothing is left.</summary>
    FindRequestDto? ApplyStrategy(FindRequestDto request, Dictionary<string, bool> enabled)
    {
        // Patterns are unaliased before filtering, so enabled must be keyed by the unaliased ids.
        // An id missing from enabled counts as disabled. For example, Terms [t1, t2] with enabled
        // {t1: true} keeps only t1.
        var output = request with
        {
            PatternIds = [.. SuggestCoverage.Unalias(request.PatternIds).Where(id => enabled.GetValueOrDefault(id))],
            Terms = [.. request.Terms.Where(enabled.GetValueOrDefault)],
            MatterTerms = [.. request.MatterTerms.Where(enabled.GetValueOrDefault)],
        };

        // The result is null only when all three lists are empty.
        return output.PatternIds.Count + output.Terms.Count + output.MatterTerms.Count > 0 ? output : null;
    }

    /// <summary>A pattern or term withdrawn. Every run whose request holds it records the
    /// withdrawal, and the marks drafted from it get a withdrawn record.</summary>
    MatterChangedDto Withdraw(JsonObject payload, long tx)
    {
        // Which searches leave.
        string? id;

        // The payload must hold exactly one key, either patternId or term. Any other single key
        // leaves the matter unchanged.
        if (payload.Count != 1
            || (id = MatterJson.Str(payload, "patternId") ?? MatterJson.Str(payload, "term")) == null)
        {
            return Unchanged();
        }

        // A pattern is looked for only in PatternIds. A term is looked for in both Terms and
        // MatterTerms.
        bool pattern = MatterJson.Str(payload, "patternId") != null;
        var run = new FindRunWithdrawalDto
        {
            Criteria = MatterJson.Read<BulkCriteria>(payload), TxId = (int)tx
        };
        // Run txs are kept as strings so they can be compared with the string runTx in mark
        // payloads.
        var runs = new HashSet<string?>();

        for (int i = 0; i < _findRuns.Count; i++)
        {
            if (Matches(_findRuns[i].Request))
            {
                runs.Add(_findRuns[i].Tx.ToString());
                // The run record is replaced by a copy. A null Withdrawn list counts as empty, and
                // the new withdrawal is added at its end.
                _findRuns[i] = _findRuns[i] with
                {
                    Withdrawn = [.. _findRuns[i].Withdrawn ?? Array.Empty<FindRunWithdrawalDto>(), run]
                };
            }
        }

        // Marks are found through their runTx and not through their own criteria, so every mark
        // from a matching run is withdrawn.
        var gone = _log.Where(o => o.Kind == "redactRects" && runs.Contains(MatterJson.Str(o.Payload, "runTx")))
                             .ToList();

        foreach (var op in gone)
        {
            // Each record gets its own deep clone because a JsonNode can have only one parent.
            Append(op, "withdrawn", tx, null, new JsonObject { ["criteria"] = payload.DeepClone() });
        }

        // Find runs may have been updated even when no mark was found and Unchanged is returned.
        return gone.Count > 0 ? MakeApplied(gone) : Unchanged();

        bool Matches(FindRequestDto request)
            => pattern ? request.PatternIds.Contains(id!) : request.Terms.Contains(id!) || request.MatterTerms.Contains(id!);
    }

    /// <summary>The run an op came from: the <c>tx</c> it records, otherwise the earliest
    /// among the ops <c>Given</c> returns for it, or -1.</summary>
    long RunOf(Op op)
    {
        // A missing run or tx yields null and not an exception.
        long? tx = (long?)op.Payload["run"]?["tx"];

        // The fallback is the smallest non-null Run among the ops Given returns. For example, runs
        // 7, null and 4 give 4.
        return tx ?? Given(op.Id).Select(o => Run(o)).OfType<long>().DefaultIfEmpty(-1).Min();
    }

    /// <summary>Whether a mark belongs in the remark: a rect redaction from a search, pattern
    /// or suggested term that is not voided, has no earlier decision and is held by no bundle
    /// entry.</summary>
    bool BelongsInRemark(Op op)
    {
        // The cheap field checks come before the history, info and bundle scans.
        if (Voided(op) || op.Kind != "redactRects" || op.Origin is not ("search" or "pattern" or "suggestedTerm"))
        {
            return false;
        }

        // Every record must have a null Extra, so any record that carries extra data, a withdrawal
        // included, counts as a decision.
        if (op.History.Any(record => record.Id == "withdrawn") || !op.History.All(record => record.Extra is null))
        {
            return false;
        }

        if (op.MarkId is not null && InfoOf(op.MarkId)?.Previous is not null)
        {
            return false;
        }

        // Every entry of every bundle in the snapshot is scanned for this op's id.
        return !MatterJson.Objects(Snapshot, "bundles")
                          .SelectMany(bundle => Tree.EntriesOf(bundle["root"]!.AsObject()))
                          .Any(entry => MatterJson.Str(entry, "opId") == op.Id);
    }

    /// <summary>A previous decision that can be repeated: one that covered no text.</summary>
    internal static PreviousDecisionDto? Repeatable(PreviousDecisionDto? previous) => previous?.CoveredText is null ? previous : null;

    /// <summary>A mark's location: document, version, page and target.</summary>
    string? LocationOf(JsonObject bundle, Op op)
        => $"{op.DocumentId}@{op.SourceVersion}#{PageOf(bundle, op)}:{TargetOf(bundle, op).ToJsonString()}";

    /// <summary>The locations of every live mark.</summary>
    HashSet<string> LocationsOfRow()
        => LiveMarks().Select(found => LocationOf(found.Item1, found.Item2)!)
                      .ToHashSet(StringComparer.Ordinal);

    /// <summary>
    /// An unknown op id yields an empty list.
    /// </summary>
    public IReadOnlyList<string> Created(string opId) => _opsById.GetValueOrDefault(opId)?.Made ?? [];

    // the view

    public IReadOnlyList<ViewOp> ViewOps()
    {
        // One cache is shared by all ops in this call and is dropped afterwards.
        var cache = new Dictionary<string, HistoryRecord>(StringComparer.Ordinal);
        return [.. _log.Select(op => View(op, cache))];
    }

    static ViewOp View(Op op, Dictionary<string, HistoryRecord> cache)
    {
        // A single uncommitted op in the log makes the whole ViewOps call throw.
        var row = op.Persisted ?? throw new InvalidOperationException($"op {op.Id} is not committed");
        // the same row for as long as the op is untouched, so the same view
        var view = op.View;
        // A record added through Append changes the count, and a new persisted row changes the
        // reference, so either one forces a rebuild.
        if (view is not null && ReferenceEquals(view.Row, row) && view.History.Count == op.History.Count)
        {
            return view;
        }

        // The index is the record's position in History. The assignment stores the new view on the
        // op and also returns it.
        return op.View = ViewMatter.OpOf(row, op.History.Select(
            (record, index) => new HistoryRow(op.Id, index, record.Id, record.Actor, record.At, record.Tx,
                record.TxKind, record.Extra)), cache);
    }

    // pure checks

    /// <summary>Refuses setting a rule pack the matter already holds when the settings
    /// disallow updates in a matter.</summary>
    RefusalDto? MatterPolicy(string kind, JsonObject? payload)
    {
        // The id must split into exactly two parts. For example, "p@3" is refused when the
        // snapshot already holds pack p at version 3. Ids without an '@' are never refused here.
        if (kind == "setRulePack"
            && Options.Settings?.AllowUpdateInMatter == false
            && MatterJson.Str(payload, "rulePackId")?.Split('@') is [var packId, var version]
            && MatterJson.Objects(Snapshot, "rulePacks")
                         .Any(pack => MatterJson.Str(pack, "id") == packId && MatterJson.Int(pack, "version") == int.Parse(version)))
        {
            return Refusal("updateInMatterDisallowed");
        }

        return null;
    }

    /// <summary>Checks an operation against its kind and the snapshot: a refusal, or the
    /// operation with the payload its kind normalised it to.</summary>
    (RefusalDto? Refused, JsonObject Op) Check(JsonObject op)
    {
        string scope = MatterJson.Str(op, "scope")!;
        string kind = MatterJson.Str(op, "kind")!;
        // An absent target becomes an empty object, so the lookups below return null instead of
        // failing.
        var target = op["target"] as JsonObject ?? new JsonObject();

        if (kind == "many")
        {
            return CheckMany(op);
        }

        // Matter policy comes before the registry lookup, so its refusal wins over unknownKind.
        if (MatterPolicy(kind, op["payload"] as JsonObject) is { } refusal)
        {
            return (refusal, op);
        }

        // An unknown kind, a scope the kind does not allow, and a non-object payload all give
        // unknownKind.
        if (OperationRegistry.Find(kind) is not { } def
            || !def.Scopes.Contains(scope)
            || op["payload"] is not JsonObject payload)
        {
            return (Refusal("unknownKind"), op);
        }

        // A groupId must name an existing op that is a group.
        if (MatterJson.Str(op, "groupId") is { } groupId && _opsById.GetValueOrDefault(groupId)?.IsGroup != true)
        {
            return (Refusal("notFound"), op);
        }

        JsonObject? document = null;

        // The document found here is reused by the page check below.
        if ((scope is "document" or "page")
            && (document = MatterJson.Doc(Snapshot, MatterJson.Str(target, "documentId"))) is null)
        {
            return (Refusal("notFound"), op);
        }

        // Pages count from 1 in the target's source version. With 5 pages, page 0 or 6 is refused.
        if (scope == "page"
            && (MatterJson.Int(target, "page") is not { } page
                || page < 1 || page > MatterJson.Pages(document!, MatterJson.Int(target, "sourceVersion"))))
        {
            return (Refusal("notFound"), op);
        }

        var ctx = new OperationCheck(this, scope, target, kind, payload);

        if (def.Check(ctx) is { } refused)
        {
            return (refused, op);
        }

        // Scopes other than bundle end here. A null normalisation keeps the original op.
        if (scope != "bundle")
        {
            var normalised = def.Normalise(ctx);
            return (null, normalised is null ? op : WithPayload(op, normalised));
        }

        var bundle = MatterJson.Bundle(Snapshot, MatterJson.Str(target, "bundleId"));

        if (bundle is null)
        {
            return (Refusal("notFound"), op);
        }

        // CheckState runs before the state switch, so a kind can refuse finalised or archived
        // bundles in its own terms.
        if (def.CheckState(ctx, bundle) is { } stateGate)
        {
            return (stateGate.Refused, op);
        }

        switch (MatterJson.Str(bundle, "state")!)
        {
            case "finalised":
                return (Refusal("readOnly"), op);

            case "archived":
                return (Refusal("archived"), op);
            default:
                break;
        }

        // The entry checks apply only to kinds whose payload names an entry.
        if (def.EntryId(payload) is { } entry)
        {
            if (Tree.FindNode(bundle["root"]!.AsObject(), entry) is not { } node)
            {
                return (Refusal("notFound"), op);
            }

            if (def.CheckNode(ctx, node.Item1) is { } scoped)
            {
                return (scoped, op);
            }

            if (RestructuringGate(bundle, kind, entry) is { } moved)
            {
                return (moved, op);
            }
        }

        // If CheckBundle gives neither a refusal nor a payload, the op passes unchanged.
        var gate = def.CheckBundle(ctx, bundle);
        return gate.Refused is not null || gate.Payload is null
            ? (gate.Refused, op)
            : (null, WithPayload(op, gate.Payload));
    }

    /// <summary>The same operation, the payload the kind normalised it to.</summary>
    static JsonObject WithPayload(JsonObject op, JsonObject payload)
    {
        // The clone leaves the caller's op untouched.
        var clone = op.DeepClone().AsObject();
        clone["payload"] = payload;
        return clone;
    }

    /// <summary>What the bundle's state and revision kind say about entry restructuring, as a
    /// refusal — or nothing.</summary>
    RefusalDto? RestructuringGate(JsonObject bundle, string kind, string entry)
    {
        var root = bundle["root"]!.AsObject();
        var pack = MatterJson.PackOf(Snapshot, bundle);
        var found = Tree.FindEntry(root, entry);
        var node = Tree.FindNode(root, entry) is { } located ? located.Item1 : null;
        // An entry is nested when its tree node holds child entries.
        bool nested = node is not null && Tree.EntriesOf(node).Any();
        // Settled means a revising bundle that continues its series.
        bool settled = MatterJson.Str(bundle, "state") == "revising"
            && MatterJson.Str(bundle, "revisionKind") == "continueSeries";
        var policy = pack["changePolicy"]!;

        switch (kind)
        {
            // The first case that matches wins. Kinds with no case pass.
            case "setPageSelection" when settled && nested:
                return Refusal("moveFinalised");

            case "moveEntry":
            {
                // A move is refused only for a settled nested entry whose pack does not renumber
                // on continuation.
                if (!(settled && nested) || MatterJson.Bool(policy, "renumberOnContinuation"))
                {
                    return null;
                }
                return Refusal("moveFinalised");
            }
            case "removeNode" when settled && nested:
                return Refusal("removeFinalised");

            // This case covers entries that are not yet excluded or removed, a missing state
            // included. They are refused only when RemovalActionFor says Forbidden, and the
            // refusal carries the pack name, or "" if it has none.
            case "setEntryState"
                when MatterJson.Str(found, "state") is var from && from != "excluded" && from != "removed":
            {
                if (RemovalActionFor(bundle, entry) != RemovalAction.Forbidden)
                {
                    return null;
                }

                return Refusal("excludeForbidden", new Dictionary<string, object> { ["pack"] = MatterJson.Str(pack, "name") ?? "" });
            }
            case "addVersionEntry":
            {
                var document = MatterJson.Doc(Snapshot, MatterJson.Str(found, "documentId"));
                // Prepend(0) keeps Max from failing on a document with no versions.
                int newest = document is null ? 0 : MatterJson.Objects(document, "versions")
                                                    .Select(version => MatterJson.Int(version, "number") ?? 0)
                                                    .Prepend(0).Max();

                // The bundle must be revising and the entry found, and the document must have a
                // newer version. An entry on version 2 passes when the newest is 3.
                if (MatterJson.Str(bundle, "state") != "revising"
                    || found is null
                    || newest <= (MatterJson.VersionOf(Snapshot, found) ?? 0))
                {
                    return Refusal("noNewerVersion");
                }

                // A new series gives versionInPlace, and any other revising kind allows the new
                // version entry.
                if (MatterJson.Str(bundle, "revisionKind") != "newSeries")
                {
                    return null;
                }

                return Refusal("versionInPlace");
            }
            // For a nested entry outside a new series, this refuses when the bundle is not
            // settled, or when it is settled but the pack's replacement policy is "forbidden".
            case "setEntryVersion"
                when nested
                    && MatterJson.Str(bundle, "revisionKind") != "newSeries"
                    && (!settled || MatterJson.Str(policy, "replacement") == "forbidden"):
                return Refusal("replacementForbidden", new Dictionary<string, object> { ["pack"] = MatterJson.Str(pack, "name") ?? "" });
        }

        return null;
    }

    /// <summary>What an entry does when it is excluded, given the bundle's state and revision
    /// kind.</summary>
    public RemovalAction RemovalActionFor(JsonObject bundle, string entryId)
    {
        var state = MatterJson.Enum<BundleState>(MatterJson.Str(bundle, "state"));
        var kind = MatterJson.Str(bundle, "revisionKind") is { } revisionKind
            ? MatterJson.Enum<RevisionKind>(revisionKind) : (RevisionKind?)null;

        // Outside revision, or in a new series, exclusion is always a plain Exclude, and the pack
        // is not consulted.
        if (state != BundleState.Revising || kind == RevisionKind.NewSeries)
        {
            return RemovalAction.Exclude;
        }

        return RemovalPolicy.RemovalActionFor(state, kind, PolicyInputs.Pack(MatterJson.PackOf(Snapshot, bundle)),
            PolicyInputs.NumberingOf(Snapshot, bundle), entryId);
    }

    // set normalisation

    /// <summary>The op a page or image redaction joins: the one its redaction set resolves
    /// to, or one drafted under the same set on the same page and version.</summary>
    Op? EnsureSet(JsonObject op)
    {
        string kind = MatterJson.Str(op, "kind")!;

        // Only page and image redactions with a target object join a set.
        if (kind is not ("redactPage" or "redactImage")
            || op["target"] is not JsonObject target)
        {
            return null;
        }

        var payload = op["payload"]!.AsObject();

        // Without a sourceVersion, the document's adopted version is used.
        int? source = MatterJson.Int(target, "sourceVersion")
            ?? (MatterJson.Doc(Snapshot, MatterJson.Str(target, "documentId")) is { } document
                    ? MatterJson.Int(document, "adoptedVersion")
                    : null);

        string? normaliser = MatterJson.Str(payload, "redactionSetId");
        // The set id is resolved to the recorded set's id. An id with no recorded set is kept as
        // given.
        normaliser = (Audiences.SetOf(Snapshot, normaliser) is { } recorded ? MatterJson.Str(recorded, "id") : null)
                     ?? normaliser;

        // The first op in log order wins. It is either the op whose id is the resolved set id, or
        // one that matches set, document, version and page. A null set id matches ops whose set
        // has a null normaliser.
        return _log.FirstOrDefault(
            o => ReferenceEquals(o, normaliser is not null ? _opsById.GetValueOrDefault(normaliser!) : null)
                 || (o.RedactionSet is { } set
                     && set.Normaliser == normaliser && o.DocumentId == MatterJson.Str(target, "documentId")
                     && o.SourceVersion == source && o.Page == MatterJson.Int(target, "page")));
    }
}
