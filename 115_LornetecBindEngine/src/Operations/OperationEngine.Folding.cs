using System.Globalization;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using Lornetec.Bind.Engine.Matter;
using Lornetec.Bind.Engine.Operations.Kinds;
using Lornetec.Bind.Engine.Sources;
using Lornetec.Bind.Engine.Time;
using Lornetec.Bind.Engine.Views;
using Lornetec.Bind.Text;
using Lornetec.Bind.Types;
using Lornetec.Bind.Worker.Contracts;

namespace Lornetec.Bind.Engine.Operations;

/// <summary>
/// The tracked operations on one matter.
/// </summary>
internal sealed partial class OperationEngine : IUndoQuery, IViewLog
{
    /// <summary>
    /// The fold's operations for a group
    /// </summary>
    private IReadOnlyList<Op> GroupOps(Op of)
    {
        // A setRedactionSet or setReason operation folds with its whole group only when the
        // group's head operation has no reach and its payload's "of" names the same kind.
        if (of.Kind == "setRedactionSet" ||
            of.Kind == "setReason")
        {
            if (of.GroupId is { } g)
            {
                var head = _opsById.GetValueOrDefault(g);

                if (head != null && head.Reach == null &&
                    MatterJson.Str(head.Payload, "of") == of.Kind)
                {
                    return
                    [
                        ..from op in GroupOpsRaw(g)
                          where op.Kind == of.Kind
                          orderby op.Page
                          select op
                    ];
                }
            }
        }
        
        // Apart from those, only redactRects operations that carry both a group and a hitKey share
        // a fold. Every other operation folds alone.
        if (of.Kind is not "redactRects" ||
            of.GroupId is not { } group ||
            MatterJson.Str(of.Payload, "hitKey") is not { } key)
            return [of];

        // The lookup for a group is built on first use and reused by later calls for that group.
        // It keys redactRects operations by hitKey with ordinal comparison, and each key holds its
        // operations in ascending page order.
        if (!GroupOpsCache.TryGetValue(group, out var lookup))
            GroupOpsCache[group] = lookup = GroupOpsRaw(group)
                .Where(op => op.Kind == "redactRects")
                .OrderBy(op => op.Page)
                .ToLookup(op => MatterJson.Str(op.Payload, "hitKey"), StringComparer.Ordinal);

        return [.. lookup[key]];
    }

    /// <summary>
    /// Whether an operation will be found on further fold: one already folded
    /// whose outcome is the matter's content.
    /// </summary>
    private bool Projected(Op a)
    {
        if (a.Baked)
            return false;
        
        var kind = OperationRegistry.Find(a.Kind);
        // The pattern also catches a kind the registry can't find, so an unknown kind is never
        // projected.
        if (kind is not { Projects: true })
            return false;

        return State(a) == "applied";
    }

    /// <summary>
    /// An operation counts as followed when its Seq is at or below FollowedThrough.
    /// </summary>
    internal bool WhileEntriesFollowed(Op op) => op.Seq <= _session.FollowedThrough;

    /// <summary>
    /// Folds the operations not yet in the fold onto <see cref="Snapshot"/>, or folds
    /// the whole matter again where that cannot be done in place.
    /// </summary>
    private void Fold()
    {
        // The closed sets in NewRedactionSets only enter the snapshot in FoldFromBase, so while any
        // exist, or while RefoldNeeded is set, an in-place fold is never attempted.
        if (RefoldNeeded || NewRedactionSets.Count > 0)
        {
            FoldFully();
            return;
        }

        var fresh = DirtyOps
            .Where(Unfolded)
            .OrderBy(op => op.Seq)
            .ToList();
        if (fresh.Count == 0)
            return;

        // A group operation, or a fresh operation whose Seq is at or below the last folded Seq in
        // FoldedThroughSeq, can't be laid onto the current Snapshot in order, so the whole matter is
        // folded again. For example, if the fold is through 40 and the fresh operations start at
        // 38, the matter is refolded from its base.
        if (fresh.Any(op => op.IsGroup) || fresh[0].Seq <= FoldedThroughSeq)
        {
            FoldFully();
            return;
        }

        // A new set starts only when SnapshotDirty is false. Otherwise the existing set is kept and
        // extended, even when it is null.
        if (!SnapshotDirty)
            DirtyBundles = new HashSet<string>();
        SnapshotDirty = true;

        foreach (var op in fresh)
        {
            Project(Snapshot, op);
            op.InFold = true;

            // DirtyBundles collects bundle ids only while every fresh operation is a bundle-scoped
            // edit other than the rule-pack kinds. One other operation sets it to null, and the
            // null-conditional Add keeps it null for the rest of the loop.
            var touchesBundle = op.Scope == "bundle" && op.BundleId != null &&
                                op.Kind is not ("setRulePack" or "customiseRulePack");
            if (touchesBundle)
                DirtyBundles?.Add(op.BundleId);
            else
                DirtyBundles = null;
        }

        FoldedThroughSeq = fresh[^1].Seq;
        // If a bundle was pruned, the set of touched bundles no longer covers every change, so it
        // is dropped.
        if (BundleRefers(Snapshot) > 0)
            DirtyBundles = null;
    }

    /// <summary>Folds the whole matter again from its base.</summary>
    private void FoldFully()
    {
        Snapshot = FoldFromBase();
        FoldedThroughSeq = 0L;
        // After this loop FoldedThroughSeq holds the Seq of the last projected operation in _log's
        // order, or 0 if no operation is projected.
        foreach (var op in _log)
        {
            op.InFold = Projected(op);
            if (op.InFold)
                FoldedThroughSeq = op.Seq;
        }

        RefoldNeeded = false;
        SnapshotDirty = true;
        DirtyBundles = null;
    }

    /// <summary>The matter's base with the closed sets and every projected operation on it.</summary>
    internal JsonObject FoldFromBase()
    {
        if (_session.Snapshot.BaseRows(SnapshotEntities.Matter).Count == 0)
            throw new InvalidOperationException(
                "matter " + _session.MatterId +
                " has no base to fold from: a new matter is made by MatterStore.CreateAsync, " +
                "and an edit that isn't an operation goes through ISnapshotStore.Bake");

        var snapshot = DumpLoad.Assemble(entity => _session.Snapshot.BaseRows(entity));
        foreach (var folded in NewRedactionSets)
            MatterJson.Items(snapshot, "redactionSets").Add(folded.DeepClone());

        foreach (var one in _log)
        {
            if (Projected(one))
                Project(snapshot, one);
            else if (one.IsGroup)
                MakeVoid(snapshot, one);
        }

        BundleRefers(snapshot);

        return snapshot;
    }

    private void Project(JsonObject snapshot, Op one)
    {
        var kind = OperationRegistry.Find(one.Kind);
        // Operations on a finalised bundle are skipped, unless their kind owns the bundle's state.
        if (one.Scope == "bundle" && !kind.OwnsState &&
            MatterJson.Str(MatterJson.Bundle(snapshot, one.BundleId), "state") ==
            "finalised")
            return;

        kind.Project(new Projection(this, snapshot, one));
    }

    /// <summary>
    /// The matter's fold, when this one is it and it is still current.
    /// </summary>
    internal static OperationEngine Folded(MatterSession session) =>
        Registry.TryGetValue(session, out var one) &&
        one.AppliedRevision == session.Revision &&
        !one.RefoldNeeded
            ? one
            : null;

    /// <summary>
    /// Every operation's ids, in the order the fold holds them.
    /// </summary>
    internal IReadOnlyList<string[]> MadeIds() =>
        _log.Select(op => new[] { op.Id, op.Id }).ToList();

    /// <summary>
    /// Removes the bundles no live record carries and returns how many went.
    /// </summary>
    private int BundleRefers(JsonObject snapshot)
    {
        // A bundle survives only if a record in the applied, reviewing or finalised state names it
        // by groupId. With no such records, every bundle is removed.
        var have = RecordPayloads
            .Where(k => MatterJson.Str(k, "state") is
                "applied" or "reviewing" or "finalised")
            .Select(k => MatterJson.Str(k, "groupId"))
            .ToHashSet();

        var bundles = MatterJson.Items(snapshot, "bundles");
        // The stale bundles are collected into a list first, because removing items from a
        // JsonArray while enumerating it throws.
        var stale = bundles
            .OfType<JsonObject>()
            .Where(b => !have.Contains(MatterJson.Str(b, "id"))).ToList();
        foreach (var bundle in stale)
            bundles.Remove(bundle);
        
        return stale.Count;
    }

    /// <summary>
    /// The matter as it was folded at transaction <paramref name="txId"/>, leaving
    /// this engine's own fold as it was.
    /// </summary>
    internal JsonObject FoldAt(long txId)
    {
        // FoldAt rebinds the engine's live state to the past one. Each value saved here is put
        // back in the finally block, including the contents of DirtyOps.
        var ops = _log;
        var byId = _opsById;
        var snapshot = Snapshot;
        var folds = DirtyOps.ToList();
        var nextOp = IdCounter;
        try
        {
            var upTo = ops.Select(op => OpAt(op, txId)).OfType<Op>().ToList();
            var groups = upTo
                .Where(op => op.IsGroup)
                .Select(op => op.Id)
                .ToHashSet();
            // Operations whose group didn't yet exist at txId are dropped along with the missing
            // group.
            _log = upTo.Where(op => op.GroupId is null || groups.Contains(op.GroupId)).ToList();
            _opsById = _log.ToDictionary(op => op.Id, StringComparer.Ordinal);

            Snapshot = DumpLoad.Assemble(entity => BaseRowsAt(entity, txId));
            Snapshot = FoldFromBase();
            Snapshot = FoldFromBase();
            // Published works on a deep clone, so the returned object shares no nodes with the
            // Snapshot that the finally block restores.
            return Published(Snapshot);
        }
        finally
        {
            _log = ops;
            _opsById = byId;
            Snapshot = snapshot;
            IdCounter = nextOp;
            DirtyOps.Clear();
            DirtyOps.UnionWith(folds);
        }
    }

    /// <summary>Folds a session's matter afresh and stores the result.</summary>
    internal static void Rebuild(MatterSession session)
    {
        var engine = new OperationEngine(session, new OperationsOptions(SystemClock.Instance, ""));
        engine.Refresh();
        engine.FoldFully();
        engine.FoldFully();
        session.TransactUnrevised(() => engine.StoreFold(session));
    }

    /// <summary>The matter as stored, without its operation tables.</summary>
    internal JsonObject Stored() =>
        Published(DumpLoad.Assemble(StoredRows));

    private static JsonObject Published(JsonObject snapshot)
    {
        // The removals happen on a deep clone, so the snapshot passed in keeps its operation
        // tables.
        var published = snapshot.DeepClone().AsObject();
        foreach (var table in new[] { "operations", "marks", "records" })
            published.Remove(table);

        return published;
    }

    // -- Queries ------------------------------------------------------------

    /// <summary>
    /// The operation a request would make, when the policy accepts it.
    /// </summary>
    public JsonObject Accepted(JsonObject request)
    {
        var mutationDescriptor = PolicyCheck(request);
        // Returns null when either the policy check or AsOp refuses the request.
        if (mutationDescriptor is null) return null;
        
        var (refusal, operation) = AsOp(mutationDescriptor);
        return refusal is null ? operation : null;
    }

    /// <summary>
    /// Runs one operation against <paramref name="matter"/> as a fold, without
    /// keeping it among the tracked operations.
    /// </summary>
    public void ProjectHypothetical(JsonObject matter, JsonObject request, string id)
    {
        var scope = MatterJson.Str(request, "scope");
        var target = request["target"] as JsonObject ?? new JsonObject();
        
        // Only page scope fills SourceVersion and Page. Page and document scopes fill DocumentId,
        // and only bundle scope fills BundleId.
        var op = new Op
        {
            Id = id,
            Scope = scope,
            BundleId = scope == "bundle" ? MatterJson.Str(target, "bundleId") : null,
            DocumentId =
                (scope == "page" || scope == "document")
                    ? MatterJson.Str(target, "documentId")
                    : null,
            SourceVersion = scope == "page" ? MatterJson.Int(target, "sourceVersion") : null,
            Page = scope == "page" ? MatterJson.Int(target, "page") : null,
            Kind = MatterJson.Str(request, "kind"),
            Payload = request["payload"].DeepClone().AsObject(),
            Origin = MatterJson.Str(request, "origin"),
        };

        try
        {
            var kind = OperationRegistry.Find(op.Kind);
            // An unknown kind projects nothing.
            if (kind == null)
                return;

            kind.Project(new Projection(this, matter, op));
        }
        finally
        {
            // The operation is taken out of DirtyOps even when the projection throws, so a
            // hypothetical operation is never left tracked.
            DirtyOps.Remove(op);
        }
    }

    /// <inheritdoc cref="IUndoQuery.AddSources"/>
    public (string SetId, IReadOnlyList<string> Ids) AddSources(
        IReadOnlyList<AddedSource> sources,
        AddSourcesPlaceDto place)
    {
        return Write(() =>
        {
            MatterJson.Json? placed = null;
        
            AddEntriesKind.Mutate(
                new AddEntries(
                    Scope: "bundle",
                    AddEntries: sources,
                    Bundle: place.BundleId,
                    Parent: place.ParentId,
                    At: place.Index),
                new MutationContext(this, requestTimestamp: "unused"),
                Respond,
                Made,
                Stage);
        
            // This also throws when Respond was never called, because placed is still null.
            if (placed?.Continuation != "apply")
                throw new InvalidOperationException(
                    "add sources was not placed: " + placed?.Reason);
        
            return (ResolveShapeText(placed.Descriptor), placed.CreatedIds);

            bool Respond(MatterJson.Json mutationDescriptor)
            {
                AppendOperation(mutationDescriptor);
                placed = mutationDescriptor;
                return false;
            }
        });
    }

    /// <inheritdoc cref="IUndoQuery.Learned"/>
    public MatterChangedDto Learned(string documentId, int sourceVersion, int pageCount) =>
        Write(() =>
        {
            LearnFacetsKind.Mutate(
                new LearnFacets(
                    Source: new SourceFacetsDto(
                        Id: documentId,
                        PageCount: pageCount),
                    SourceVersion: sourceVersion),
                new MutationContext(this, requestTimestamp: "unused"),
                Respond,
                Stage);
        
            return MatterChangedFrom(documentId);

            bool Respond(MatterJson.Json descriptor)
            {
                AppendOperation(descriptor);
                return false;
            }
        });
    
    /// <summary>
    /// For matter "m1" and document "d2", the key is "unhashed:m1/d2@1". ShaOf reads the document
    /// id back out of that same shape.
    /// </summary>
    string KeyAfterSha(string documentId) =>
        $"unhashed:{MatterJson.Str(Snapshot, "id")}/{documentId}@1";

    string ShaOf(string key)
    {
        var prefix = "unhashed:" +
                     MatterJson.Str(Snapshot, "id") + "/";
        if (!key.StartsWith(prefix, StringComparison.Ordinal) ||
            !key.EndsWith("@1", StringComparison.Ordinal))
            return null;

        // The range strips the prefix and the trailing "@1", so "unhashed:m1/d2@1" gives "d2".
        var documentId = key[prefix.Length..^2];
        
        return _log
                .Where(op => op.Payload != null)
                .SelectMany(op => MatterJson.SourceShas(op.Payload))
                .Select(json => JsonNode.Parse(json).AsObject())
                .Where(fetch => MatterJson.Str(fetch, "documentId") == documentId &&
                                MatterJson.Str(fetch, "state") == "succeeded")
                .Select(fetch => MatterJson.Str(fetch, "sha256"))
                .FirstOrDefault(Sha256Hex.IsValid);
    }

    public bool StillDownloading(string documentId)
    {
        var key =  KeyAfterSha(documentId);
        
        return _log.Any(match);

        bool match(Op op)
            => op.Payload is not null &&
               MatterJson.SourceShas(op.Payload).Any(key.Equals);
    }

    public bool Downloaded(string documentId, string sha256) =>
        Write(() =>
        {
            var key = KeyAfterSha(documentId);
            
            Opfetch.RecordSettled(
                new SettleFetch(
                    Key: key,
                    Sha256: sha256, 
                    Bytes: 0,
                    PageCount: 0),
                new Galley(page => new MutationContext(
                    this,
                    requestTimestamp: page.GivenAt.ToString("g", CultureInfo.InvariantCulture))),
                Respond);
            
            // Returns true only if a succeeded fetch for the document recorded a valid sha256 that
            // matches ordinally.
            var downloaded = string.Equals(ShaOf(key), sha256, StringComparison.Ordinal);
        
            return downloaded;

            bool Respond(MatterJson.Json mutationDescriptor)
            {
                AppendOperation(mutationDescriptor);
                return false;
            }
        });
    

    /// <inheritdoc cref="IOperationEdit.CheckPlace"/>
    public void CheckPlace(AddSourcesPlaceDto place)
    {
        var payload = new JsonObject
        {
            ["documentIds"] = new JsonArray(),
        };

        MatterJson.Put(payload, "parentId", place.ParentId);
        MatterJson.Put(payload, "index", place.Index);

        var policyCheck = CanApply(new JsonObject
        {
            ["scope"] = "bundle", 
            ["target"] = new JsonObject
            {
                ["bundleId"] = place.BundleId
            },
            ["kind"] = "addEntries",
            ["payload"] = payload,
            ["origin"] = "manual"
        });
        if (policyCheck.Allowed)
            return;
        
        // When the policy gives no reason key, the error falls back to "notFound".
        throw new BindQueryException(
            policyCheck.ReasonKey ?? "notFound",
            policyCheck.Params);
    }

    /// <summary>The ops a composite mutation carries.</summary>
    private static List<JsonObject> OpsFromRawish(JsonObject rawish)
    {
        // A missing payload or ops array gives an empty list.
        var ops = rawish["payload"]?["ops"] as JsonArray ?? new JsonArray();

        return ops.OfType<JsonObject>().Select(row => new JsonObject
        {
            ["documentId"] = MatterJson.Str(row, "documentId"),
            ["page"] = MatterJson.Int(row, "page"),

            ["kind"] = MatterJson.Str(row, "kind") == "dataCall"
                ? MatterJson.Mode(row, "mode") == "dataAi"
                    ? "dataAi"
                    : "dataCall"
                : MatterJson.Str(row, "kind")
        }).ToList();
    }
    
    #region MUTATE
    private ValueTuple<RefusalDto,JsonObject> Mutate(JsonObject mutationDescriptor)
    {
        var ops = OpsFromRawish(mutationDescriptor);
        // A descriptor outside bundle scope, one with a reach or groupId, or one with no ops is
        // refused as unknownKind.
        if (MatterJson.Str(mutationDescriptor, "scope") != "bundle" ||
            mutationDescriptor["reach"] is not null||
            mutationDescriptor["groupId"] is not null ||
            ops.Count == 0 ||
            ops.Any(op => op["kind"]?.GetValue< string >() is null))
            return (
                Rejected("unknownKind", null), 
                mutationDescriptor);

        var snapshot = Snapshot;
        // The policy projections run against a clone. The live Snapshot is put back in the finally
        // block whether the method returns normally or early.
        Snapshot = snapshot.DeepClone().AsObject();
        try
        {
            var projected = new JsonArray();
            foreach (var (op,i) in ops.Select((op, i) => (op, i)))
            {
                var (refusal,request) = AsOp(op);
                // The first refusal ends the whole mutation, and the descriptor is returned
                // unchanged.
                if (refusal is not null)
                    return (refusal, mutationDescriptor);
        
                // All ops project onto the same clone, in order, with ids many-0, many-1 and so
                // on. Each op therefore sees the effect of the ones before it.
                ProjectHypothetical(Snapshot, request, $"many-{i}");
                projected.Add(new JsonObject
                {
                    ["kind"] = MatterJson.Str(request, "kind"),
                    ["payload"] = request["payload"].DeepClone(),
                });
            }
        
            return (null,MutationWith(
                mutationDescriptor,
                new JsonObject { ["ops"] = projected }));
        }
        finally
        {
            Snapshot = snapshot;
        }
    }
    #endregion
    
    /// <inheritdoc cref="IOperationEdit.Regroup"/>
    public MatterChangedDto Regroup(IReadOnlyList<(IReadOnlySet<string> Ids, string Label)> persons) =>
        Write(() =>
        {
            PersonMergeKind.Mutate(
                new PersonMerge(persons.Select(person => new PersonInput(
                    person.Ids, person.Label)).ToList()),
                new MutationContext(this, requestTimestamp: "unused"),
                Respond,
                Mutation,
                Stage);

            return Changed();

            bool Respond(MatterJson.Json mutationDescriptor)
            {
                AppendOperation(mutationDescriptor);
                return false;
            }
        });

    /// <inheritdoc cref="IOperationEdit.AppendRecord"/>
    public MatterRecord AppendRecord(Func<string, MatterRecord> make)
    {
        Refresh();
        var record = make(Mint("rec"));

        var row = JsonSerializer.Serialize(record, BindJson.Options);
        // The row is written inside the transaction before the in-memory lists change, so a failed
        // write leaves them untouched.
        _session.Transact(() =>
            _session.Records.Add(new MatterRecordRow(_session.MatterId, record.Id, row)));

        RecordPayloads.Add(JsonNode.Parse(row).AsObject());
        RecordIds.Add(record.Id);
        // AppliedRevision takes _session's revision after the write.
        AppliedRevision = _session.Revision;
        
        Options.Changed?.Invoke(_session, MatterChanges.Of((int)_session.Revision, [],
            [MatterChangeKind.RedactionSetProjected], [record.Id]));
        
        return record;
    }

    // -- Shared -------------------------------------------------------------
    private List<Op> NewShortTaskAsync(string documentId, int sourceVersion, int page, string replaces, long at, bool crop)
    {
        // Document ids with source version 0 are collected in UnversionedDocumentIds.
        if (sourceVersion == 0)
            UnversionedDocumentIds.Add(documentId);

        var mutationShortTask = MutationShortTask(
            documentId, sourceVersion, page) with { Crop = crop };

        var valueTask = OpTextAsync
        (
          Options.Text,
          Options.Aligner,
          mutationShortTask
        );

        // A text task that finished synchronously is placed straight away, and nothing is queued.
        if (valueTask.IsCompletedSuccessfully)
            return PlaceUntracked(mutationShortTask, replaces, valueTask.Result, at, false, false);

        var owed = OwedTasks();
        var shortTask = Owed.Of(mutationShortTask);

        // OwedTasks holds each task only once, and OwedChanged is set only when a new one is added.
        if (!owed.Contains(shortTask))
        {
            owed.Add(shortTask);
            OwedChanged = true;
        }

        // The pending task is queued even when it was already owed. The empty result means nothing
        // was placed yet.
        PendingTextTasks.Add((mutationShortTask, replaces, valueTask.AsTask()));
        return [];
    }
}
