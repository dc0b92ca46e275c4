namespace Lornetec.Docx.Layout.Model;

/// <summary>
/// Char-group decoration above or below its <see cref="Base"/> (<c>m:groupChr</c>).
/// <para/>
/// <see cref="Under"/> places the character below the base instead of above it.
/// <see cref="VertJc"/> is the vertical justification of the construct (<c>m:vertJc</c>):
/// <c>"bot"</c> justifies at the bottom, <c>"top"</c> at the top.
/// </summary>
internal sealed record MathGroupChar(
    string Char,
    bool Under,
    VerticalJustification VertJc,
    MathArgument Base
) : MathNode;
