using System.Linq;
using System.Text.Json.Nodes;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Operations.Kinds;

/// Which saved version an entry's content comes from. An entry that selected
/// every page keeps every page when the new version has more.
internal sealed class SetEntryVersion : OperationKind<OperationPayloadsSetEntryVersion> {
    public override string? EntryId(OperationPayloadsSetEntryVersion payload) => payload.EntryId;

    public override void Project(Projection p, OperationPayloadsSetEntryVersion payload) {
        if (p.Bundle is not { } b || Tree.FindEntry(b["root"]!.AsObject(), payload.EntryId) is not { } e) return;
        // Without a document record, the selection stays as it is but the version still changes.
        JsonObject? doc = MatterJson.Doc(p.Matter, MatterJson.Str(e, "documentId"));
        if (doc is not null)
            // A selection of all pages of the old version grows to all pages
            // of the new one.
            ExtendAllPages(e, PageCountOf(doc, MatterJson.VersionOf(p.Matter, e)), PageCountOf(doc, payload.SourceVersion));
        e["sourceVersion"] = payload.SourceVersion;
    }

    /// <summary>
    /// Pages of version v, or of the adopted version when v is null. Falls back to the document's
    /// pageCount, then 0.
    /// </summary>
    static int PageCountOf(JsonObject doc, int? v) => (MatterJson.Objects(doc, "versions")
            .FirstOrDefault(a => MatterJson.Int(a, "version") == (v ?? MatterJson.Int(doc, "adoptedVersion")))
            is { } row ? MatterJson.Int(row, "pageCount") : null) ?? MatterJson.Int(doc, "pageCount") ?? 0;

    internal static void ExtendAllPages(JsonObject entry, int left, int now) {
        // Only growth applies: an unknown old count of 0, or a new version with the same or fewer
        // pages, leaves the selection alone.
        if (left <= 0 || now <= left) return;
        if (entry["pageSelection"] is not JsonArray a) return;
        // Only exactly 1..left in order counts as all pages. For example, [1,2,3] with left 3 and
        // now 5 becomes [1,2,3,4,5], while [1,3] or [3,2,1] is kept.
        if (a.Select(n => (int?)n).SequenceEqual(Enumerable.Range(1, left).Select(n => (int?)n)))
            entry["pageSelection"] = new JsonArray(Enumerable.Range(1, now).Select(n => (JsonNode)n).ToArray());
    }
}

/// Add a saved version of an entry's document as a pinned, included entry
/// placed after it. The id comes from the entry and the version.
internal sealed class AddVersionEntry : OperationKind<OperationPayloadsAddVersionEntry> {
    public override string? EntryId(OperationPayloadsAddVersionEntry payload) => payload.EntryId;

    public override void Project(Projection p, OperationPayloadsAddVersionEntry payload) {
        if (p.Bundle is not { } b || Tree.FindEntry(b["root"]!.AsObject(), payload.EntryId) is not { } request
            || MatterJson.Str(request, "documentId") is not { } documentId) return;
        // For example, entry r1 with version 2 gives r1-v2.
        string id = p.IdsFor(() => [$"{MatterJson.Str(request, "id")}-v{payload.SourceVersion}"])[0];
        // addedForFinal is one past the latest final, or 1 when there is none.
        JsonObject entry = new() {
            ["id"] = id,
            ["documentId"] = documentId,
            ["state"] = "included",
            ["sourceVersion"] = payload.SourceVersion,
            ["pinned"] = true,
            ["addedForFinal"] = ((MatterJson.LatestFinal(b) is { } final ? MatterJson.Int(final, "number") : null) ?? 0) + 1,
        };
        (JsonObject Node, JsonObject Parent, int At)? at = Tree.FindNode(b["root"]!.AsObject(), MatterJson.Str(request, "id"));
        // If the request's node is not found, Place gets a null parent and index 1.
        OperationEngine.Place(p.Matter, b, entry, at is { } found ? MatterJson.Str(found.Parent, "id") : null, (at?.At ?? 0) + 1);
    }
}
