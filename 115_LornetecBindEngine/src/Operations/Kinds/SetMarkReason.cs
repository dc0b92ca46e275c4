using System;
using System.Linq;
using System.Text.Json.Nodes;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Operations.Kinds;

/// <summary>
/// markOf gives the mark id, which is used both to find the mark and as the batch target. Changes
/// to one mark therefore share a target.
/// </summary>
internal abstract class MarkChange<TPayload>(Func<TPayload, string> markOf) : OperationKind<TPayload>
{
    public override RefusalDto? Check(OperationCheck check, TPayload payload)
    {
        // If no mark matches, this yields a default pair with a null Item1, which the next line
        // refuses.
        var mark = check.Engine.LiveMarks().FirstOrDefault(l => MatterJson.Str(l.Item1, "id") == markOf(payload));
        // A mark on another document or page is refused the same way as a missing one.
        if (mark.Item1 is not { } markEntry || MatterJson.Str(markEntry, "documentId") != MatterJson.Str(check.Target, "documentId") || OperationEngine.PageOf(markEntry, mark.Item2) != MatterJson.Int(check.Target, "page"))
        {
            return new RefusalDto { ReasonKey = "notFound" };
        }

        // Only an applied mark can be changed.
        if (check.Engine.State(mark.Item2) != "applied")
        {
            return new RefusalDto { ReasonKey = "markPending" };
        }

        return null;
    }

    public override string? BatchTarget(OperationEngine engine, Op op, TPayload payload) => markOf(payload);
}

/// <summary>
/// Set the reason clause of a reason-bearing mark.
/// </summary>
internal sealed class SetReason() : MarkChange<OperationPayloadsSetReason>(payload => payload.MarkId);

/// <summary>
/// Move a mark to another redaction set.
/// </summary>
internal sealed class SetRedactionSet() : MarkChange<OperationPayloadsSetRedactionSet>(payload => payload.MarkId)
{
    /// <summary>
    /// A missing set refuses before the mark is looked up.
    /// </summary>
    public override RefusalDto? Check(OperationCheck check, OperationPayloadsSetRedactionSet payload) =>

        RedactionSets.Check(check, payload.RedactionSetId) ?? base.Check(check, payload);
}

internal static class RedactionSets
{
    /// <summary>
    /// The set has to exist in the matter: choosing a set that is not there is
    /// the producer's mistake, and it is refused up front.
    /// </summary>
    public static RefusalDto? Check(OperationCheck check, string? redactionSetId) =>

        Audiences.SetOf(check.Matter, redactionSetId) != null ? null : new RefusalDto { ReasonKey = "notFound" };
}

/// <summary>
/// Replace a mark's rectangles wholesale.
/// </summary>
internal sealed class SetMarkRects() : MarkChange<OperationPayloadsSetMarkRects>(payload => payload.MarkId)
{
    /// <summary>
    /// Rectangles are checked before the mark lookup.
    /// </summary>
    public override RefusalDto? Check(OperationCheck check, OperationPayloadsSetMarkRects payload) =>

        MarkRects.Check(payload.Rects) ?? base.Check(check, payload);
}
