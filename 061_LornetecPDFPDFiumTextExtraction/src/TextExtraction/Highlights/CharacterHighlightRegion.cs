/*
 * A highlight region for one PDFium text character, taking its rectangle and rotation from that
 * character through Highlighting.
 */
using Lornetec.PDF.Common.Primitives;
using Lornetec.PDF.PDFium;

namespace Lornetec.PDF.PDFiumTextExtraction.TextExtraction.Highlights;

public sealed class CharacterHighlightRegion : HighlightRegion
{
    public readonly PDFiumDocument.TextCharacter TextCharacter;

    public CharacterHighlightRegion(PDFiumDocument.TextCharacter textCharacter)
    {
        TextCharacter = textCharacter;
    }

    public override Rectangle UnrotatedRectangle => Highlighting.UnrotatedRectangle(TextCharacter);

    public override float TransformationAngle => Highlighting.TransformationAngle(TextCharacter);
}
