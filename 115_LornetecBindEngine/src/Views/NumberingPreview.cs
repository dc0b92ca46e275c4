using System.Text.Json.Nodes;

using Lornetec.Bind.Engine.Operations;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Views;

using static MatterJson;

/* The `bundle.numberingPreview` evaluation: replay the pending requests onto a copy of the snapshot as
 * hypothetical additions, build the hypothetical bundle view, and report the numbering rows that differ from
 * the current ones (keyed by EntryId).  The first staged add or move also yields a placement hint. */
internal static class NumberingPreview
{
    public static NumberingDto Preview(ViewMatter now, OperationEngine ops, BundleNumberingPreviewRequest request)
    {
        var baseBundle = now.Bundle(request.BundleId);
        // This is the baseline label and status per EntryId. `ToDictionary` throws if the current
        // numbering repeats an EntryId.
        var baseStatus = now.NumberingOf(baseBundle).Rows.ToDictionary(r => r.EntryId);
        // Pending edits are projected onto this copy only. `ops.Snapshot` stays the committed tree
        // that `MoveHint` places moves against.
        var preview = ops.Snapshot.DeepClone().AsObject();
        PlacementDto? placement = null;
        var pending = request.Pending ?? Array.Empty<OperationRequestDto>();
        for (var i = 0; i < pending.Count; i++)
        {
            var body = ops.Accepted(pending[i].Node().AsObject());
            // A request that `Accepted` rejects is skipped but still uses up its index, so preview
            // ids follow request positions.
            if (body is null) continue;
            var kind = Str(body, "kind");
            var payload = body["payload"]!.AsObject();
            // The bundle is read from the copy, so it already carries earlier pending edits. When
            // it is null the request is still projected but gives no placement hint.
            var targetBundle = Bundle(preview, Str(body["target"], "bundleId"));
            // An add is placed against the tree before it is projected.
            if (targetBundle is not null && placement is null && kind == "addEntries")
                placement = AddHint(preview, targetBundle, payload);
            ops.ProjectHypothetical(preview, body, $"preview-{i}");
            // A move is placed against the committed tree after it is projected.
            if (targetBundle is not null && placement is null && kind == "moveEntry")
                placement = MoveHint(ops.Snapshot, Bundle(ops.Snapshot, Str(targetBundle, "id"))!, targetBundle, Str(payload, "nodeId"));
        }
        var view = now.As(preview);
        var bundle = view.Bundle(request.BundleId);
        var numbering = view.NumberingOf(bundle);
        // Only rows that are new or whose label or status changed are kept. Entries that the
        // pending edits remove have no row here, so removals are not reported.
        return numbering with
        {
            Rows = numbering.Rows
                .Where(r => !baseStatus.TryGetValue(r.EntryId, out var b) || b.Label != r.Label || b.Status != r.Status).ToList(),
            Placement = placement,
            Sections = ViewTree.SectionNumbers(bundle.Root, view.PackOf(bundle).ChangePolicy)
                .Select(s => new SectionNumberDto { SectionId = s.Key, Number = s.Value }).ToList(),
            // A bundle without finals, or a final one, reports the current revision.
            Revision = bundle.Finals.Count == 0 || bundle.State == BundleState.Final ? now.Revision : numbering.Revision
        };
    }

    /* Where a staged add lands, and which hint the editor shows for it under the pack's change policy. */
    private static PlacementDto AddHint(JsonObject snapshot, JsonObject bundle, JsonObject payload)
    {
        var root = bundle["root"]!.AsObject();
        var pack = PackOf(snapshot, bundle);
        var drop = Tree.DropTargetAt(root, Str(payload, "parentId"), Int(payload, "index"));
        var target = Tree.PlacementFor(bundle, root, pack, drop);
        var policy = pack["changePolicy"];
        // Without continuation the hint follows only the drop: before an entry, otherwise into a
        // section, including an end drop. With continuation, the pack's `additions` policy
        // decides.
        var hintKey = !Tree.Continuation(bundle)
            ? (drop.Kind == DropKind.Entry ? "before" : "intoSection")
            : Str(policy, "additions") switch
            {
                "end" => "atEnd",
                "endOfSection" => target.Kind == DropKind.Section ? "atSectionEnd" : "atEnd",
                _ => Bool(policy, "renumberOnContinuation") ? "anywhereRenumber" : "before"
            };
        var anchor = target.Kind switch
        {
            DropKind.Entry => Tree.FindEntry(root, target.Id),
            DropKind.Section => Tree.FindSection(root, target.Id),
            _ => null
        };
        var title = anchor is null ? "" : Tree.IsSection(anchor) ? Str(anchor, "title") ?? "" : TitleOf(snapshot, anchor);
        // An entry target lands at that entry's own index, ahead of it. A section target appends
        // after the section's last child, and an end target appends in `s-supp`, with index 0 if
        // that section is absent. An entry that cannot be found falls back to the start of the
        // root.
        var (parentId, index) = target.Kind switch
        {
            DropKind.Section => (target.Id, Tree.FindSection(root, target.Id) is { } section ? Tree.Children(section).Count : 0),
            DropKind.End => ("s-supp", Tree.FindSection(root, "s-supp") is { } supplement ? Tree.Children(supplement).Count : 0),
            _ => Tree.FindNode(root, target.Id) is { } found ? (Str(found.Item2, "id"), found.Item3) : (Str(root, "id"), 0)
        };
        return new PlacementDto
        {
            ParentId = parentId,
            Index = index,
            HintKey = hintKey,
            Params = new Dictionary<string, object> { ["title"] = title, ["pack"] = Str(pack, "name") ?? "" }
        };
    }

    /* Where a staged move lands in the committed tree: before its new next sibling, or at the end of its new parent. */
    private static PlacementDto? MoveHint(JsonObject snapshot, JsonObject committed, JsonObject staged, string? nodeId)
    {
        if (Tree.FindNode(staged["root"]!.AsObject(), nodeId) is not { } moved) return null;
        var root = committed["root"]!.AsObject();
        var siblings = Tree.Children(moved.Item2);
        // The next sibling is read in the staged tree. The last child has no next sibling and gets
        // an end-of-parent hint.
        var next = moved.Item3 + 1 < siblings.Count ? siblings[moved.Item3 + 1]!.AsObject() : null;
        if (next is not null && Tree.FindNode(root, Str(next, "id")) is { } anchor)
            return new PlacementDto
            {
                ParentId = Str(anchor.Item2, "id"),
                Index = anchor.Item3,
                HintKey = "moveBefore",
                Params = new Dictionary<string, object>
                {
                    ["title"] = Tree.IsSection(anchor.Item1) ? Str(anchor.Item1, "title") ?? "" : TitleOf(snapshot, anchor.Item1)
                }
            };
        // The staged parent is matched by id in the committed tree. If no committed section has
        // that id, the root stands in and the hint becomes `moveToEnd`.
        var parent = Tree.FindSection(root, Str(moved.Item2, "id")) ?? root;
        return new PlacementDto
        {
            ParentId = Str(parent, "id"),
            Index = Tree.Children(parent).Count,
            HintKey = ReferenceEquals(parent, root) ? "moveToEnd" : "moveInto",
            Params = new Dictionary<string, object> { ["title"] = Str(parent, "title") ?? "" }
        };
    }

    /* An entry's own title, else its document's title. */
    private static string TitleOf(JsonObject snapshot, JsonObject entry) =>
        Str(entry, "title") ?? Str(Doc(snapshot, Str(entry, "documentId")), "title") ?? "";
}
