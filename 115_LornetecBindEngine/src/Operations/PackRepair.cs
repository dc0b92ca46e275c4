using System.Text.Json.Nodes;
using Lornetec.Bind.Engine.Matter;
using Lornetec.Bind.Engine.Operations.Kinds;
using log4net;

namespace Lornetec.Bind.Engine.Operations;

/// <summary>
/// Restores the rule packs a crashed op left off. <see cref="BundleBuilder"/>
/// registers a bundle's pack on its snapshot before logging the op, in one
/// transaction; the two are separate transactions, so a crash between them
/// drops the pack from the snapshot while the op still names it.
///
/// The registry already counts a bundle that names an unregisterable pack as a
/// comparison failure, so nothing was wedged — but the only route back was the
/// log, and every doing-route after the crash answers through the snapshot:
/// cached compares read it, the OPC result tree's on-miss walk answered from
/// the log and sent the full rows to the snapshot's full cell, and the PDF
/// rendering under the same key fails instead. <see cref="Put"/> is the
/// write side: <see cref="BundleBuilder"/> rebakes through it, so the matter's
/// last word on a version is the latest write and a crashed write leaves
/// nothing for an open to reconcile. <see cref="Restore"/> is the
/// matter-load half, for matters that crashed before that write existed.
///
/// Derived state only: the pack is present in full in every covering op's
/// captured context. It is re-derived wherever missing, over what is already
/// there, so it is safe to run on any open and to interrupt.
/// </summary>
internal static class PackRepair
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(PackRepair));

    /// <summary>
    /// Bakes <paramref name="pack"/> onto a build cell's snapshot as its last
    /// word on its version (<see cref="BundleBuilder"/>). The one write
    /// `BakeIncludingUnrevised` rebaking a row missing from the snapshot undoes:
    /// a rebake appends a write only when the row differs, so re-putting an
    /// unchanged customised version over a registration that never reached the
    /// cell took no effect and left the log naming it. Read-modify-write
    /// where the revising one is a replacement: the rest of the version's rows
    /// are the order pack beside it and the input documents padding the order.
    /// </summary>
    public static void Put(JsonObject m, JsonObject pack)
    {
        var packs = m.Items("rulePacks");
        var i = packs.OfType<JsonObject>().ToList().FindIndex(p => p.Str("id") == pack.Str("id"));
        if (i < 0)
        {
            // DeepClone gives a parentless node: a JsonNode can have only one parent, and adding
            // the caller's pack directly would throw if it already sits in a tree.
            packs.Add(pack.DeepClone());
        }
        else
        {
            packs[i] = pack.DeepClone();
        }
    }

    public static void Restore(MatterSession session)
    {
        var snapshot = session.Snapshot;
        // Ids match ordinally, so case differences count as different packs.
        var registered = snapshot.Ids(SnapshotEntities.RulePack).ToHashSet(StringComparer.Ordinal);
        var baked = snapshot
            .BaseRows(SnapshotEntities.RulePack)
            .Select(r => r.Id)
            .ToHashSet(StringComparer.Ordinal);

        // Both referrers: a crashed *re*version leaves the bundle holding a pack
        // its batch never registered — which vanishes with a bundle made under
        // it, so the log can say nothing about it.
        var missing = snapshot
            .Rows(SnapshotEntities.Bundle)
            .Select(r => (Row: r, Known: registered))
            .Concat(snapshot.BaseRows(SnapshotEntities.Bundle).Select(r => (Row: r, Known: baked)))
            .Select(x => (Bundle: JsonNode.Parse(x.Row.Json)!.AsObject(), Known: x.Known))
            .Where(x =>
            {
                var pid = x.Bundle.Str("rulePackId");
                return pid is not null && !x.Known.Contains(pid);
            })
            .Select(x => x.Bundle)
            .DistinctBy(b => b.Str("rulePackId")!)
            .ToList();

        // When nothing is missing, no log is read and no transaction is opened.
        if (missing.Count == 0)
        {
            return;
        }

        // The snapshot is tried before replaying the log. A current bundle whose pack exists only
        // in the base rows is resolved there without reading any op.
        var logged = missing.Select(b => (Bundle: b, Pack: LoggedPack(snapshot, b.Str("rulePackId")!) ??
            LoggedPack(session.Log, b))).ToList();

        // With every pack found, FirstOrDefault returns a default tuple whose Bundle is null, so
        // this only matches a real gap. It throws before any write, so one unresolvable pack
        // leaves all the others unrestored too.
        if (logged.FirstOrDefault(p => p.Pack is null).Bundle is { } unresolved)
        {
            Log.Error($"{session.MatterId}: bundle {unresolved.Str("id")} is on rule pack {unresolved.Str("rulePackId")}, " +
                "which neither the matter nor its ops hold");
            throw new BindQueryException("unreadableFile", null);
        }

        // All restores share one transaction. The returned 0 only fills the required result.
        session.TransactUnrevised(() =>
        {
            foreach (var (bundle, pack) in logged)
            {
                snapshot.Bake(SnapshotEntities.RulePack, pack!.Str("id")!,
                    row => row ?? pack.DeepClone().AsObject());
                Log.Warn($"{session.MatterId}: rule pack {pack.Str("id")}@{pack.Str("version")} of bundle {bundle.Str("id")} restored");
            }
            return 0;
        });
    }

    private static JsonObject? LoggedPack(ISnapshotStore snapshot, string id)
    {
        var found = snapshot.Get(SnapshotEntities.RulePack, id)
            ?? snapshot.BaseRows(SnapshotEntities.RulePack).FirstOrDefault(r => r.Id == id);
        return found is null ? null : JsonNode.Parse(found.Json)!.AsObject();
    }

    // A pack that was customised mid-revision never reached the matter's order
    // snapshot (ReviseBundle copies the order's rulePacks), so no fork is logged
    // for it — but its fork ops are, and `CustomiseRulePack` writes the fork's
    // source pack from the base snapshot it forked, which holds the stock pack
    // it superseded. Mirrors `putPackName`'s resolution.
    private static JsonObject? LoggedPack(IOpLog log, JsonObject bundle)
    {
        var id = bundle.Str("id")!;
        JsonObject? base_ = null;

        // Apply order resolves a composition the way `CompositionResolver` does
        // — the matter's last fork of version+code wins.
        foreach (var op in log.Ops().Where(o => o.State == "applied" && WasMadeFor(o, id)))
        {
            var payload = JsonNode.Parse(op.PayloadJson) as JsonObject;
            // Ops run in log order and the last matching one wins. A customiseRulePack that comes
            // before any pack is known is skipped.
            base_ = op.Kind switch
            {
                "createBundle" when payload?["rulePack"] is JsonObject created && payload["numbering"] is JsonObject nb =>
                    CustomiseRulePack.Fork(created, id, nb),
                "createBundle" or "setRulePack" => payload?["rulePack"] as JsonObject ?? base_,
                // `rulePack` is the source version; the stored pack is the fork
                // it produced.
                "duplicateBundle" when payload?["rulePack"]?.DeepClone() is JsonObject dup =>
                    WithId(dup, CustomiseRulePack.ForkId(dup["customisedFrom"].Str("id")!, id)),
                "customiseRulePack" when base_ is not null && payload?["patch"] is JsonObject patch =>
                    CustomiseRulePack.Fork(base_, id, patch),
                _ => base_,
            };
        }

        var last = MatterJson.LatestFinal(bundle);
        var fork = base_?.Str("id");
        // A replayed pack is only accepted when its id equals the bundle's rulePackId; any other
        // result returns null, which Restore reports as unreadable.
        var superseded = fork == bundle.Str("rulePackId")
            && (last?["rulePack"].Str("id") != fork
                || last?.Str("rulePackVersion") == base_!.Str("version"));
        return superseded ? base_ : null;
    }

    private static JsonObject WithId(JsonObject pack, string id)
    {
        pack["id"] = id;
        return pack;
    }

    private static bool WasMadeFor(OpRow op, string bundleId) => op.Scope == "bundle"
        ? op.BundleId == bundleId && op.Kind is "setRulePack" or "customiseRulePack"
        : op.Kind is "createBundle" or "duplicateBundle" && op.Made is { } made
            && JsonNode.Parse(made) is JsonArray items && items.Any(i => (string?)i == bundleId);
}
