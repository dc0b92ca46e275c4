using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Matter;

/// <summary>
/// Reads and writes snapshot rows as JSON, and joins a bundle row and its node rows into one
/// bundle document or splits such a document back into rows.
/// </summary>
public static class SnapshotJson
{
    /// <summary>
    /// <see cref="BindJson"/>'s settings with relaxed escaping, so that non-ASCII characters and
    /// characters such as <c>/</c> and <c>&#38;</c> are written as they are.
    /// </summary>
    public static JsonSerializerOptions Options { get; } = new(BindJson.Options)
    {
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
    };

    public static T Read<T>(SnapshotRow row)
        => JsonSerializer.Deserialize<T>(row.Json, Options)
           ?? throw new InvalidOperationException("row " + row.Id + " is null");


    public static string Write<T>(T value)
        => JsonSerializer.Serialize(value, Options);

    /// <summary>
    /// (<paramref name="bundle"/>, <paramref name="nodes"/>) to a <see cref="Types.Bundle"/>. <paramref name="nodes"/>
    /// is the whole tree: each node's <see cref="SnapshotRow.Parent"/> puts it back in place, and
    /// <see cref="SnapshotRow.Idx"/> orders the children under it.
    /// </summary>
    public static Bundle ReadBundle(SnapshotRow bundle, IEnumerable<SnapshotRow> nodes)
        => JsonSerializer.Deserialize<Bundle>(Bundle(bundle, nodes), Options)
            ?? throw new InvalidOperationException("bundle " + bundle.Id + " is null");

    /// <inheritdoc cref="ReadBundle"/>
    public static JsonObject Bundle(SnapshotRow bundle, IEnumerable<SnapshotRow> nodes)
    {
        // Rows without a parent are keyed by the empty string, and Single throws unless exactly
        // one such root row exists.
        var byParent = nodes.ToLookup(n => n.Parent ?? "");

        var root = JsonNode.Parse(bundle.Json)!.AsObject();
        root["root"] = Node(byParent[""].Single(), byParent);

        return root;
    }

    /// <summary>A single node's JSON without its children.</summary>
    public static JsonObject Node(SnapshotRow node)
        => Node(node, null);

    static JsonObject Node(SnapshotRow node, ILookup<string, SnapshotRow>? byParent)
    {
        var value = JsonNode.Parse(node.Json)!.AsObject();

        if (byParent == null)
        {
            value.Remove("children");
        }
        else if (value.ContainsKey("children"))
        {
            // Child rows are attached, ordered by Idx, only when the node's JSON keeps a children
            // key.
            value["children"] = new JsonArray(
                byParent[node.Id]
                    .OrderBy(c => c.Idx)
                    .Select(c => (JsonNode)Node(c, byParent))
                    .ToArray());
        }

        return value;
    }

    /// <summary>
    /// The <see cref="Types.Bundle"/> JSON to rows: one row per node, written with its parent and its
    /// position under that parent, and finally the bundle row itself with its root taken out.
    /// </summary>
    public static void PutBundle(SnapshotRowWriter put, JsonObject bundle, int idx)
    {
        var id = (string)bundle["id"]!;
        // Walk and the root removal both change the JSON, so they work on a copy and the caller's
        // object is left as it was.
        var root = bundle.DeepClone().AsObject();

        Walk(put, id, root["root"]!.AsObject(), parent: null, index: 0);

        root["root"] = null;

        // The bundle row is written after every node row. Its root stays JSON null until
        // ReadBundle puts the tree back.
        put(SnapshotEntities.Bundle, id, parent: null, index: idx, root.ToJsonString(Options), scope: "");
    }

    /// <summary>
    /// Writes the children of <paramref name="node"/> first, then the node itself with its children
    /// cleared, scoped to its bundle.
    /// </summary>
    static void Walk(SnapshotRowWriter put, string scope, JsonObject node, string? parent, int index)
    {
        var id = (string)node["id"]!;
        var children = node["children"] as JsonArray;

        if (children != null)
        {

            for (var i = 0; i < children.Count; i++)
            {
                Walk(put, scope, children[i]!.AsObject(), parent: id, index: i);
            }

            // Setting children to null rather than removing it keeps the key, so reading back
            // rebuilds the children. An empty array comes back as an empty array.
            node["children"] = null;
        }

        // Children are written before their parent, each with its position under it, which is read
        // back as Idx.
        put(SnapshotEntities.Node, id, parent, index, node.ToJsonString(Options), scope);
    }
}
