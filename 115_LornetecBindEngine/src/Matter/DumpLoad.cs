using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Lornetec.Bind.Engine.Matter;

using Lornetec.Bind.Types;

/// <summary>
/// The structural dump and the clean import. A dump is the current matter
/// document with its operations and records, beside the base rows and the ids
/// of the baked operations. Split and Assemble read one table of children, so
/// the document's shape and the rows' shape are declared once.
/// </summary>
public static class DumpLoad
{
    public const string Format = "bind-dump";
    public const int Version = 1;

    /// <summary>
    /// A copy of the row options with indentation only. Rows themselves stay compact.
    /// </summary>
    static readonly JsonSerializerOptions PrettyOptions = new(SnapshotJson.Options) { WriteIndented = true };

    /// <summary>
    /// A null Entity marks a scalar kept in the matter row's json. IdKey names the property that
    /// gives each row its id.
    /// </summary>
    internal readonly record struct Child(string Key, SnapshotEntity? Entity, string? IdKey);

    static readonly Child[] Children =
    [
        new("id", null, null), new("name", null, null), new("reference", null, null),
        new("case", null, null), new("sources", SnapshotEntities.Source, "id"), new("library", SnapshotEntities.Document, "id"),
        new("bundles", SnapshotEntities.Bundle, "id"), new("rulePacks", SnapshotEntities.RulePack, "id"),
        new("assignedIdentifiers", SnapshotEntities.AssignedIdentifier, "id"), new("audienceList", null, null),
        new("customAudiences", SnapshotEntities.Audience, "id"), new("redactionSets", SnapshotEntities.RedactionSet, "id"),
        new("defaultRedactionSetId", null, null), new("terms", SnapshotEntities.Term, "text"), new("marks", SnapshotEntities.Mark, "id"),
    ];

    public static string Dump(MatterSession session)
    {
        var log = session.Log;
        // A lookup gives an operation with no history an empty sequence rather than a missing key.
        var history = log.History().ToLookup(h => h.OpId);
        var matter = Assemble(e => session.Snapshot.Rows(e));
        matter["operations"] = new JsonArray([.. log.Ops().Select(o => Operation(o, history[o.Id]))]);
        // Records are parsed so they nest as objects rather than as quoted strings.
        matter["records"] = new JsonArray([.. log.MatterRecords().Select(r => (JsonNode)JsonNode.Parse(r.Json)!)]);

        var baseMatter = Assemble(e => session.Snapshot.BaseRows(e));
        // Empty arrays give the base the same shape as the matter, so both load through Split.
        baseMatter["operations"] = new JsonArray();
        baseMatter["records"] = new JsonArray();

        // Pretty, so a diff of two dumps is one field changed rather than one
        // line replaced.
        return new JsonObject
        {
            ["format"] = Format,
            ["version"] = Version,
            ["revision"] = session.Revision,
            ["matter"] = matter,
            ["base"] = baseMatter,
            ["baked"] = new JsonArray([.. log.Ops().Where(o => o.Baked).Select(o => (JsonNode)o.Id)]),
        }.ToJsonString(PrettyOptions) + "\n";
    }

    /// <summary>
    /// A dump into an empty matter as one transaction at the dump's revision.
    /// A matter that already holds operations or rows, or a dump of another
    /// matter, is refused.
    /// </summary>
    public static void Load(MatterSession session, MatterDump dump)
            => session.Transact(() =>
            {
                var snapshot = session.Snapshot;
                var log = session.Log;
                // NextSeq of 1 means the log holds no operations; together with no matter row this
                // is what counts as an empty matter.
                if (log.NextSeq() != 1 || snapshot.Rows(SnapshotEntities.Matter).Count > 0)
                    throw new InvalidOperationException("load needs an empty matter");
                if (dump.Matter.Id != session.MatterId)
                    throw new InvalidOperationException(
                        $"dump of {dump.Matter.Id} into matter {session.MatterId}");

                JsonObject split;
                split = Split(dump.Matter, snapshot.Put);

                // The base rows are replaced outright, never merged with any already present.
                snapshot.ClearBase();
                Split(dump.Base, snapshot.PutBase);

                var baked = dump.Baked.ToHashSet();
                var ops = split["operations"]!.AsArray();
                // Sorted, so tx rows are written in ascending txId order.
                var txs = new SortedDictionary<long, (string TxKind, string At)>();
                for (var i = 0; i < ops.Count; i++)
                {
                    var o = ops[i]!.AsObject();
                    var id = (string)o["id"]!;
                    // Operations take their sequence from their position in the dump, starting at
                    // 1, so the log keeps the dump's order. Index i lines up with
                    // dump.Matter.Operations because the split document was serialized from that
                    // same matter.
                    var row = Op(o, i + 1, baked.Contains(id), OperationStates.Column(OperationStates.Of(dump.Matter.Operations[i], dump.Matter.Operations)));
                    log.PutOp(row);
                    var hs = o["history"]!.AsArray();
                    for (var j = 0; j < hs.Count; j++)
                    {
                        var h = Tx(row.Id, j, hs[j]!.AsObject());
                        log.AppendHistory(h);
                        // TryAdd keeps the kind and time from the first history record seen for a
                        // transaction; later records with the same txId don't overwrite them.
                        txs.TryAdd(h.TxId, (h.TxKind, h.At));
                    }
                }
                // One tx row per transaction, not per operation.
                foreach (var (txId, (txKind, at)) in txs)
                    log.PutTx(txId, txKind, at);
                var records = split["records"]!.AsArray();
                for (var i = 0; i < records.Count; i++)
                    log.AppendMatterRecord(new MatterRecordRow((string)records[i]!["id"]!, i, records[i]!.ToJsonString(SnapshotJson.Options)));
                return 0;
            }, dump.Revision);

    /// <summary>
    /// The matter serialized to its wire document and split into rows.
    /// </summary>
    internal static JsonObject Split(Lornetec.Bind.Types.Matter value, SnapshotRowWriter put)
        => Split(JsonSerializer.SerializeToNode(value, SnapshotJson.Options)!.AsObject(), put);

    /// <summary>
    /// The wire document split apart: each child collection as rows, the rest
    /// as the matter row's json. The document itself is returned whole, so
    /// Load reads its operations and records from it.
    /// </summary>
    internal static JsonObject Split(JsonObject matter, SnapshotRowWriter put)
    {
        var rest = new JsonObject();
        foreach (var (key, entity, idKey) in Children)
        {
            if (entity is null)
            {
                // DeepClone is needed because a JsonNode can belong to only one parent. A missing
                // scalar is kept in the row as an explicit null.
                rest[key] = matter[key]?.DeepClone();
                continue;
            }
            // Every collection child must be present in the document; a missing one fails here.
            var items = matter[key]!.AsArray();
            for (var i = 0; i < items.Count; i++)
                if (entity == SnapshotEntities.Bundle)
                    SnapshotJson.PutBundle(put, items[i]!.AsObject(), i);
                else
                    put(entity, (string)items[i]![idKey!]!, null, i, items[i]!.ToJsonString(SnapshotJson.Options), "");
        }
        put(SnapshotEntities.Matter, (string)matter["id"]!, null, 0, rest.ToJsonString(SnapshotJson.Options), "");
        // The input is returned as is. Operations and records are not among Children, so they
        // reach the caller here and are never written as rows.
        return matter;
    }

    /// <summary>
    /// Split, reversed: the rows back into one wire document. The matter row's
    /// json is the rest verbatim; each child collection comes back in row
    /// order. Bundle rows are rebuilt together with their node rows
    /// (SnapshotJson.Bundle).
    /// </summary>
    internal static JsonObject Assemble(System.Func<SnapshotEntity, IReadOnlyList<SnapshotRow>> rows)
    {
        // Exactly one matter row is required; none or several throws.
        var matter = JsonNode.Parse(rows(SnapshotEntities.Matter).Single().Json)!.AsObject();
        // Node rows are grouped by owner, so each bundle row gets its own nodes. A bundle with no
        // nodes gets an empty group.
        var bundlePage = rows(SnapshotEntities.Node).ToLookup(n => n.Owner);
        var doc = new JsonObject();
        foreach (var (key, entity, _) in Children)
            doc[key] = entity is null
                ? matter[key]?.DeepClone()
                : new JsonArray([.. rows(entity).OrderBy(r => r.Idx).Select(r => entity == SnapshotEntities.Bundle
                    ? SnapshotJson.Bundle(r, bundlePage[r.Id])
                    : JsonNode.Parse(r.Json))]);
        return doc;
    }

    static OpRow Op(JsonObject o, long seq, bool baked, string? rejection)
    {
        // A key with no column would be silently lost, so it is refused. History records instead
        // keep unknown keys in their json.
        var extra = o.Select(p => p.Key).FirstOrDefault(k => !OpColumns.Contains(k));
        if (extra is not null)
            throw new InvalidOperationException($"operation property '{extra}' has no column");
        var scope = (string)o["scope"]!;
        var documentId = (string?)o["documentId"];
        var sourceVersion = (int?)o["sourceVersion"];
        var page = (int?)o["page"];
        var bundleId = (string?)o["bundleId"];
        return new OpRow(
            (string)o["id"]!, seq,
            scope,
            OpRow.ScopeKeyOf(scope, documentId, sourceVersion, page, bundleId),
            documentId,
            sourceVersion,
            page,
            bundleId,
            (string)o["kind"]!,
            o["payload"]!.ToJsonString(SnapshotJson.Options),
            (string)o["summary"]!,
            (string?)o["origin"],
            (string?)o["groupId"],
            o["reach"]?.ToJsonString(SnapshotJson.Options),
            (string?)o["batchId"],
            (string?)o["markId"],
            (string?)o["note"],
            baked,
            rejection,
            null);
    }

    static readonly HashSet<string> OpColumns =
    [
        "kind", "id", "scope", "documentId", "page", "sourceVersion", "bundleId", "summary",
        "origin", "groupId", "reach", "batchId", "markId", "note", "history", "payload",
    ]; // the keys a dumped operation is rebuilt from; any other key is refused

    static readonly string[] TxKeys =
    [
        "transition", "actor", "at", "txId", "txKind",
    ]; // the history keys the columns hold; any other key is kept as the row's json

    /// <summary>
    /// The operation rebuilt from its columns. Optional columns that hold no
    /// value are left out rather than written as null.
    /// </summary>
    static JsonObject Operation(OpRow o, IEnumerable<HistoryRow> history)
    {
        var n = new JsonObject
        {
            ["kind"] = o.Kind,
            ["id"] = o.Id,
            ["scope"] = o.Scope,
        };
        PutIfSet(n, "documentId", o.DocumentId);
        PutIfSet(n, "page", o.Page);
        PutIfSet(n, "sourceVersion", o.SourceVersion);
        PutIfSet(n, "bundleId", o.BundleId);
        n["summary"] = o.Summary;
        // Summary and origin are always written, origin as null when unset. The other optional
        // columns are left out.
        n["origin"] = o.Origin;
        PutIfSet(n, "groupId", o.GroupId);
        if (o.ReachJson is not null) n["reach"] = JsonNode.Parse(o.ReachJson);
        PutIfSet(n, "batchId", o.BatchId);
        PutIfSet(n, "markId", o.MarkId);
        PutIfSet(n, "note", o.Note);
        n["history"] = new JsonArray([.. history.OrderBy(h => h.Idx).Select(History)]);
        n["payload"] = JsonNode.Parse(o.PayloadJson);
        return n;
    }

    static HistoryRow Tx(string op, int idx, JsonObject node)
    {
        // A missing txId is reported with the operation id and the record index, e.g. "op1#2".
        var txId = (long?)node["txId"] ?? throw new InvalidOperationException(
            $"history record {op}#{idx} has no txId");
        var rest = new JsonObject();
        foreach (var (k, v) in node)
            if (!TxKeys.Contains(k)) rest[k] = v?.DeepClone();
        return new HistoryRow(op, idx, txId, (string?)node["txKind"],
            (string)node["transition"]!, (string?)node["actor"], (string)node["at"]!,
            rest.Count == 0 ? null : rest.ToJsonString(SnapshotJson.Options));
    }

    static JsonObject History(HistoryRow h)
    {
        var n = new JsonObject
        {
            ["transition"] = h.Transition,
            ["actor"] = h.Actor,
            ["at"] = h.At,
            ["txId"] = h.TxId,
        };
        PutIfSet(n, "txKind", h.TxKind);
        // Keys kept in the row's json are merged after the column keys, which keeps their values
        // on rebuild. The list is a copy, so the source object isn't enumerated while its nodes
        // are cloned.
        if (h.Json is not null)
            foreach (var (k, v) in JsonNode.Parse(h.Json)!.AsObject().ToList())
                n[k] = v?.DeepClone();
        return n;
    }

    static void PutIfSet(JsonObject node, string key, string? value)
    {
        if (value is not null) node[key] = value;
    }

    static void PutIfSet(JsonObject node, string key, int? value)
    {
        if (value.HasValue) node[key] = value.Value;
    }
}
