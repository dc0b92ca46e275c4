using System.Collections.Generic;
using System.Linq;
using Lornetec.PDF.PDFium;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.PDF.PDFiumTextExtraction.Metrics
{
  /// <summary>
  ///   Represents the <see cref="LineMetric" /> of a line.
  /// </summary>
  public class LineMetric
  {
    public readonly int LineIndex;
    public readonly double Ascent;
    public readonly double Descent;
    public readonly double Baseline;
    public readonly double Left;
    public readonly double Right;
    public readonly double ParentLineLeft;
    public readonly double ParentLineRight;
    public readonly double[] IntraCharWhitespaces;
    public readonly string TextAsString;
    public readonly double AvgCharWidth;

    /// <remarks>
    ///   Lower <seealso cref="Top" /> coords are at the top of page.
    /// </remarks>
    public double Top => Baseline - Ascent;
    /// <remarks>
    ///   Higher <seealso cref="Bottom" /> coords are at the bottom of page.
    /// </remarks>
    public double Bottom => Baseline + Descent;

    public double LineHeight => Ascent + Descent;

    public string IntraCharWhitespacesSummary => string.Join(",", IntraCharWhitespaces);

    public string Summary => $"[{TextAsString}] Origin: {Baseline}, Ascent: {Ascent}, Descent: {Descent}, Height: {LineHeight}]";

    /// <summary>
    /// The characters must be non-empty and in reading order. Max, Average and characters[0] throw
    /// on an empty list, and Left/Right are taken from the first and last items.
    /// </summary>
    public LineMetric(int lineIndex, IReadOnlyList<PDFiumDocument.TextCharacter> characters, double parentLineLeft, double parentLineRight)
    {
      ParentLineLeft = parentLineLeft;
      ParentLineRight = parentLineRight;
      LineIndex = lineIndex;
      // Ascent and Descent take the largest extent over all characters rather than the median, so
      // one tall glyph raises the whole line's Top.
      Ascent = characters.Max(ch => ch.Origin.Y - ch.Rectangle.Top);
      Descent = characters.Max(ch => ch.Rectangle.Bottom - ch.Origin.Y);
      // The median keeps a single raised or lowered glyph from shifting the baseline. For example,
      // origins 10, 10, 12 give 10.
      Baseline = Median(characters.Select(ch => ch.Origin.Y));

      var whitespaces = new List<double>();

      // There is one gap per adjacent pair, so n characters give n-1 entries and a single
      // character gives none. Overlapping glyphs produce negative gaps.
      for (int i = 1; i < characters.Count; i++)
      {
        var prev = characters[i - 1].Rectangle.Right;
        var cur = characters[i].Rectangle.Left;

        whitespaces.Add(cur - prev);
      }

      IntraCharWhitespaces = whitespaces.ToArray();
      // The width comes from the untransformed box, so rotation does not change the average.
      AvgCharWidth = characters.Average(x => x.UntransformedRectangle.Width);

      Left = characters[0].Rectangle.Left;
      Right = characters.LastItem().Rectangle.Right;
      TextAsString = new string(characters.Select(ch => ch.Character).ToArray());
    }

    /// <summary>
    ///   Calculate the median of a series of values.
    ///   If there are an even number of values, returns the average of the two centermost values.
    /// </summary>
    /// <param name="items">The items to find the median of.</param>
    /// <returns>The median of items.</returns>
    private static double Median(IEnumerable<float> items)
    {
      float[] sorted = items.ToArray();
      System.Array.Sort(sorted);
      int count = sorted.Length;

      // With 4 values (1, 2, 3, 9) the median is (2+3)/2 = 2.5. With 3 values it is the middle
      // one.
      if (count % 2 == 1)
        return sorted[count / 2];

      return (sorted[count / 2] + sorted[count / 2 - 1]) / 2.0f;
    }
  }
}
