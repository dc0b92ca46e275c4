using System.Text.Json.Nodes;

using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Operations.Kinds;

/// <summary>Removes a node; with keepContents a section is dissolved and
/// its contents stay. keepContents on a non-section is refused as
/// keepContentsNotSection.</summary>
internal sealed class RemoveNode : OperationKind<OperationPayloadsRemoveNode>
{
    public override string EntryId(OperationPayloadsRemoveNode payload) => payload.NodeId;

    public override RefusalDto? CheckNode(OperationCheck check, JsonObject node, OperationPayloadsRemoveNode payload)
    {
        // Only keepContents on a non-section is refused; null lets the node pass.
        if (payload.KeepContents != true || Tree.IsSection(node)) return null;
        return new RefusalDto { ReasonKey = "keepContentsNotSection" };
    }

    /// <summary>With keepContents, echoes the payload with the number of
    /// entries kept and the title of the section before the node, if any.</summary>
    public override Checked CheckBundle(OperationCheck check, JsonObject bundle, OperationPayloadsRemoveNode payload)
    {
        // Without keepContents, or when the node is missing, the payload passes unchanged.
        if (payload.KeepContents != true
            || Tree.FindNode(bundle["root"]!.AsObject(), payload.NodeId) is not (var node, var parent, var at)
        ) return Checked.Ok;
        var echo = check.Payload.DeepClone().AsObject();
        // Clears any client-supplied values, so a stale "into" cannot survive when no titled
        // section precedes the node.
        echo.Remove("count");
        echo.Remove("into");
        // Counts entries anywhere under the node, including nested ones.
        echo["count"] = Tree.EntriesOf(node).Count();
        if (Tree.SectionBefore(parent, at) is { } before && MatterJson.Str(before, "title") is { } into)
            echo["into"] = into;
        return new Checked(null, echo);
    }

    public override void Project(Projection p, OperationPayloadsRemoveNode payload)
    {
        var bundle = p.Bundle;
        if (bundle == null) return;
        if (payload.KeepContents == true)
            Tree.DissolveSection(bundle["root"]!.AsObject(), payload.NodeId);
        else
            Tree.RemoveNode(bundle["root"]!.AsObject(), payload.NodeId);
    }
}
