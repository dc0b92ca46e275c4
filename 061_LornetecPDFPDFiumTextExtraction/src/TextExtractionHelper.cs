/*
 * Picks out a page's text characters that have a real box and overlap the visible page area, and
 * exposes the page's path geometry. The visible area is the crop box cut by the media box, and
 * callers get it through PageBounds.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.PDF.Common.Drawing;
using Lornetec.PDF.Common.Primitives;
using Lornetec.PDF.PDFium;
using Path = Lornetec.PDF.Common.Drawing.Path;
using static Lornetec.PDF.PDFium.PDFiumDocument;
using static Lornetec.PDF.PDFium.PDFiumDocument.Content;

using log4net;

namespace Lornetec.PDF.PDFiumTextExtraction
{
  public static class TextExtractionHelper
  {
    private static readonly ILog Log = LogManager.GetLogger(typeof(TextExtractionHelper));
    public const char NonUnicodePlaceholderCharacter = '\uFFFD';

    public static Rectangle PageBounds(PDFiumDocument.Page page)
    {
      // If crop box and media box do not overlap, Intersect returns null. The crop box alone then
      // serves as the bounds, and a warning is logged.
      var intersect = page.CropBox.Intersect(page.MediaBox);

      if (intersect == null)
      {
        Log.Warn($"No intersect between cropbox [{page.CropBox}] and mediabox [{page.MediaBox}], cropbox will be returned");
        return page.CropBox;
      }

      return intersect;
    }

    private static IEnumerable<TextCharacter> EnumerateTextCharactersForTextcharactersIntersecting(
      Rectangle pageBounds,
      IEnumerable<TextCharacter> textCharacters)
    {
      return textCharacters.Where(textCharacter =>
      {
        var r = textCharacter.UntransformedRectangle;
        // Width and height of the untransformed box must each exceed 1e-6, so zero-area or
        // inverted boxes drop out. For example, Left 10 and Right 10 is rejected. The overlap test
        // uses the transformed Rectangle against the page bounds.
        return( 
          r.Right  > r.Left + 1e-6 && 
          r.Bottom > r.Top + 1e-6  && 
          textCharacter.Rectangle.Intersects(pageBounds));
      });
    }

    public static TextCharacter[] GetTextCharactersForPageAccountingForPageRotation(PDFiumDocument.Page page)
    {
      return EnumerateTextCharactersForTextcharactersIntersecting(
        PageBounds(page),
        page.TextCharacters).ToArray();
    }

    public static IEnumerable<Path> GetPathsOnPageAccountingForPageRotation(PDFiumDocument.Page page)
    {
      // Paths are not clipped to the page bounds. The result yields one Path per path object,
      // evaluated lazily by Select.
      return page.Content.PathObjects.Select(pathObject => pathObject.Path);
    }
  }
}
