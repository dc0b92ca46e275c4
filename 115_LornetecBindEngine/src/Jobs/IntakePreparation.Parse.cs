/*
 * Expands each Document row of the session snapshot into (document, version) pairs: its adopted
 * version plus every sourceVersion recorded on Node rows that name it by documentId.
 */
namespace Lornetec.Bind.Engine.Jobs;

using Lornetec.Bind.Engine.Matter;
using Lornetec.Bind.Engine.Operations;
using Lornetec.Bind.Types;
using System.Text.Json.Nodes;

partial class IntakePreparation {
    private static List<(JsonObject doc, int version)> Documents(MatterSession session) {
        System.Func<SnapshotRow, JsonObject> node = SnapshotJson.Node;
        // Node rows without a sourceVersion are dropped here, so key can read .Value without
        // throwing.
        System.Func<JsonObject, bool> none = document => MatterJson.Int(document, "sourceVersion") != null;
        System.Func<JsonObject, string> group = e => MatterJson.Str(e, "documentId");
        System.Func<JsonObject, int> key = e => MatterJson.Int(e, "sourceVersion").Value;
        var nested = session.Snapshot.Rows(SnapshotEntities.Node)
            .Select(node)
            .Where(none);
        var downloaded = nested.ToLookup(group, key, StringComparer.Ordinal);
        System.Func<SnapshotRow, JsonObject> parse = r => JsonNode.Parse(r.Json).AsObject();
        // A document with adoptedVersion 2 whose nodes carry versions 2 and 3 yields (d, 2) and
        // (d, 3); an id with no nodes gives an empty group, leaving only the adopted version, or 1
        // when that is absent.
        System.Func<JsonObject, IEnumerable<(JsonObject doc, int version)>> versions = d =>
            downloaded[MatterJson.Str(d, "id")]
                .Prepend(MatterJson.Int(d, "adoptedVersion") ?? 1)
                .Distinct()
                .Select(v => (d, v));
        return session.Snapshot.Rows(SnapshotEntities.Document)
            .Select(parse)
            .SelectMany(versions)
            .ToList();
    }
}
