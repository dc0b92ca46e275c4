/*
 * A highlight covering a run of characters inside a word region: the run's horizontal extent
 * combined with the word's height and rotation.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.PDF.Common.Primitives;

namespace Lornetec.PDF.PDFiumTextExtraction.TextExtraction.Highlights;

public sealed class SubWordHighlightRegion : HighlightRegion
{
    public readonly WordHighlightRegion WordHighlightRegion;
    public readonly int Offset;
    public readonly int CharacterCount;

    public SubWordHighlightRegion(WordHighlightRegion wordHighlightRegion, int offset, int characterCount)
    {
        WordHighlightRegion = wordHighlightRegion;
        Offset = offset;
        CharacterCount = characterCount;
    }

    /// <summary>
    /// Skip and Take clamp, so an offset or count past the word's end yields fewer rectangles
    /// rather than an error; offset 2 with count 3 gives the third to fifth.
    /// </summary>
    public IEnumerable<Rectangle> CharacterRectangles =>
        WordHighlightRegion.CharacterRectangles
            .Skip(Offset)
            .Take(CharacterCount);

    public override Rectangle UnrotatedRectangle => WordHighlightRegion.GetUnrotatedRectangleForSubRange(Offset, CharacterCount);

    public override float TransformationAngle => WordHighlightRegion.TransformationAngle;
}
