/*
 * Defines four redaction kinds, each reporting Redaction as true and refusing when the named
 * redaction set is not in the matter; RedactRects also checks its rectangles.
 */
using System.Text.Json.Nodes;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Operations.Kinds;

/// <summary>
/// A redaction over rectangles; the rectangles and the redaction set are checked.
/// </summary>
internal sealed class RedactRects : OperationKind<OperationPayloadsRedactRects>
{
    public override bool Redaction => true;

    /// <summary>
    /// The rectangle check runs first, and if it refuses, the set is not checked at all.
    /// </summary>
    public override RefusalDto? Check(OperationCheck check, OperationPayloadsRedactRects payload) =>

        MarkRects.Check(payload.Rects) ?? RedactionSets.Check(check, payload.RedactionSetId);
}

/// <summary>
/// Page, image and object redactions carry no rectangles here, so the set is their only check.
/// </summary>
internal sealed class RedactPage : OperationKind<OperationPayloadsRedactPage>
{
    public override bool Redaction => true;

    public override RefusalDto? Check(OperationCheck check, OperationPayloadsRedactPage payload) =>

        RedactionSets.Check(check, payload.RedactionSetId);
}

internal sealed class RedactImage : OperationKind<OperationPayloadsRedactImage>
{
    public override bool Redaction => true;

    public override RefusalDto? Check(OperationCheck check, OperationPayloadsRedactImage payload) =>

        RedactionSets.Check(check, payload.RedactionSetId);
}

internal sealed class RedactObject : OperationKind<OperationPayloadsRedactObject>
{
    public override bool Redaction => true;

    public override RefusalDto? Check(OperationCheck check, OperationPayloadsRedactObject payload) =>

        RedactionSets.Check(check, payload.RedactionSetId);
}
