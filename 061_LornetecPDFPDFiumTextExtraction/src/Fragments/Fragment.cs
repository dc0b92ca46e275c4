/*
 * Groups a run of text characters into one immutable fragment and works out its bounding boxes.
 * The public constructor copies the characters into an array, then builds the untransformed box.
 * It builds a separate transformed box only when some character has a nonzero rotation group;
 * otherwise both boxes are the same object. Both boxes come from rectangleFromCharacters. The
 * protected constructor takes precomputed boxes instead and skips the checks.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.PDF.Common.Primitives;
using Lornetec.PDF.PDFium;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.PDF.PDFiumTextExtraction.Fragments
{
  public class Fragment
  {
    /// <summary>
    /// Index of the first character; the public constructor asserts it is not negative.
    /// </summary>
    private readonly int _firstCharacterIndex;
    private readonly IReadOnlyList<PDFiumDocument.TextCharacter> _textCharacters;
    private readonly Rectangle _rectangle;
    private readonly Rectangle _untransformedRectangle;
    private readonly bool _isFannedText;

    public int FirstCharacterIndex => _firstCharacterIndex;
    public IReadOnlyList<PDFiumDocument.TextCharacter> TextCharacters => _textCharacters;

    public Rectangle Rectangle => _rectangle;
    public Rectangle UntransformedRectangle => _untransformedRectangle;

    public bool IsFannedText => _isFannedText;
    public string Text => TextCharacters.Select(textCharacter => textCharacter.Character).StringConcat();

    /// <summary>
    /// Takes ready-made rectangles as given, runs no assertions, and always marks the fragment as
    /// not fanned.
    /// </summary>
    protected Fragment(int firstCharacterIndex, IReadOnlyList<PDFiumDocument.TextCharacter> textCharacters, Rectangle rectangle, Rectangle untransformedRectangle)
    {
      _firstCharacterIndex = firstCharacterIndex;
      _textCharacters = textCharacters;
      _rectangle = rectangle;
      _untransformedRectangle = untransformedRectangle;
      _isFannedText = false;
    }

    public Fragment(int firstCharacterIndex, IEnumerable<PDFiumDocument.TextCharacter> textCharacters, bool isFannedText = false)
    {
      _firstCharacterIndex = firstCharacterIndex;

      Assert.That(FirstCharacterIndex >= 0, "Fragment created with invalid FirstCharacterIndex.");

      _isFannedText = isFannedText;

      // ToArray gives the fragment its own array, so later changes to the caller's collection do
      // not reach it.
      _textCharacters = textCharacters is List<PDFiumDocument.TextCharacter> list ? list.ToArray() : textCharacters.ToArray();

      Assert.That(TextCharacters.Count > 0, "Fragment created with empty list of TextCharacters.");

      // This whitespace-free subset is used only to set the vertical extent of both rectangles.
      var wsRemovedCharacters = TextCharacters.Where(tc => !tc.IsWhitespace()).ToList();

      _untransformedRectangle = rectangleFromCharacters(TextCharacters, wsRemovedCharacters, tc => tc.UntransformedRectangle);

      // An unrotated fragment reuses the untransformed box instead of computing a second one.
      if (TextCharacters.All(tc => tc.RotationGroup == 0))
      {
        _rectangle = UntransformedRectangle;
      }
      else
      {
        _rectangle = rectangleFromCharacters(TextCharacters, wsRemovedCharacters, tc => tc.Rectangle);
      }
    }

    /// <summary>
    /// Horizontal edges come from all characters and vertical edges only from non-whitespace ones.
    /// A trailing space with a tall glyph box therefore widens the result but cannot make it
    /// taller. If every character is whitespace, the plain bounding box of all of them is returned.
    /// </summary>
    private static Rectangle rectangleFromCharacters(IEnumerable<PDFiumDocument.TextCharacter> characters, IReadOnlyList<PDFiumDocument.TextCharacter> wsRemovedCharacters, System.Func<PDFiumDocument.TextCharacter, Rectangle> getRect)
    {
      var rectangle = Rectangle.BoundingRectangle(characters.Select(getRect));

      if (!wsRemovedCharacters.Any())
        return rectangle;

      var nonWhitespaceRectangle = Rectangle.BoundingRectangle(wsRemovedCharacters.Select(getRect));

      return Rectangle.FromEdges(rectangle.Left, rectangle.Right, nonWhitespaceRectangle.Top, nonWhitespaceRectangle.Bottom, false);
    }

    public override string ToString()
    {
      return "Fragment {\"" + Text + "\"}";
    }
  }
}
