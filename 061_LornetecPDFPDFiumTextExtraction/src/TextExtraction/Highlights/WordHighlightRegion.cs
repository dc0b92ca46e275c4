/*
 * A highlight for a whole word whose bounding rectangle and shared rotation are computed once at
 * construction from its characters.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.PDF.Common.Primitives;
using Lornetec.PDF.PDFium;

namespace Lornetec.PDF.PDFiumTextExtraction.TextExtraction.Highlights;

public sealed class WordHighlightRegion : HighlightRegion
{
    /// <summary>
    /// The caller's list is kept by reference; later changes to it alter CharacterRectangles but
    /// not the cached rectangle and angle.
    /// </summary>
    private readonly IReadOnlyList<PDFiumDocument.TextCharacter> textCharacters;
    private readonly Rectangle unrotatedRectangle;
    private readonly float transformationAngle;

    public IEnumerable<Rectangle> CharacterRectangles => textCharacters.Select(Highlighting.UnrotatedRectangle);

    public WordHighlightRegion(IReadOnlyList<PDFiumDocument.TextCharacter> textCharacters)
    {
        this.textCharacters = textCharacters;
        var rotationAngle = Highlighting.TransformationAngle(textCharacters);

        unrotatedRectangle = Rectangle.BoundingRectangle(CharacterRectangles);
        transformationAngle = rotationAngle;
    }

    public override Rectangle UnrotatedRectangle => unrotatedRectangle;
    public override float TransformationAngle => transformationAngle;

    public Rectangle GetUnrotatedRectangleForSubRange(int offset, int characterCount)
    {
        var boundingBox = Rectangle.BoundingRectangle(CharacterRectangles.Skip(offset).Take(characterCount));
        // Left and right come from the sub-range, top and bottom from the whole word, so all
        // sub-highlights of a word share one height.
        return Rectangle.FromEdges(boundingBox.Left, boundingBox.Right, UnrotatedRectangle.Top, UnrotatedRectangle.Bottom);
    }
}
