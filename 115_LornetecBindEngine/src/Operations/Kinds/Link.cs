using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Operations.Kinds;

/// <summary>
/// A click rectangle on the source page, pointing at a target document that
/// has to exist in the matter.
/// </summary>
internal sealed class Link : OperationKind<OperationPayloadsLink>
{
    /// <summary>
    /// The rectangle check runs first, so its refusal wins over a missing target.
    /// </summary>
    public override RefusalDto? Check(OperationCheck check, OperationPayloadsLink payload) =>

        MarkRects.Check([payload.Rect]) ?? (MatterJson.Doc(check.Matter, payload.TargetDocumentId) is not null ? null : new RefusalDto { ReasonKey = "notFound" });
}
