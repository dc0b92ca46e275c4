namespace Lornetec.Docx.Layout.Model;

/// <summary>
/// Wraps <see cref="Base"/> in a box (<c>m:box</c>).
/// <para/>
/// <c>OperatorEmulator</c> (<c>«opEmu»</c>) marks the box as emulating an operator, e.g. for linebreaking.
/// <c>NoBreak</c> (<c>«noBreak»</c>) tells a broken-equation formatter not to break the contents.
/// <c>Differential</c> (<c>«diff»</c>) marks the contents as a differential. <c>Break</c> (<c>«brk»</c>)
/// names where to break the contents. All four are formatting hints, not layout modifications.
/// <para/>
/// <c>AlignmentPoint</c> (<c>«aln»</c>) marks this argument as a point of horizontal alignment: the
/// alignment points of the equations in the same block are lined up with each other.
/// </summary>
internal sealed record MathBox(
    MathArgument Base,
    bool OperatorEmulator,
    bool NoBreak,
    bool Differential,
    MathBreak Break,
    bool AlignmentPoint
) : MathNode;
