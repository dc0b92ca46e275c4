/*
 * Builds synthetic space geometry for whitespace reconstruction: boxes for the gap between two
 * fragments or after one fragment, and a space TextCharacter after a line's last fragment. Each
 * size is the character height times a base factor times a fixed fraction. IsATrailingSeparator
 * reports whether a character already acts as a separator, so no extra space is needed.
 */
using System;
using Lornetec.PDF.Common.Primitives;
using static Lornetec.PDF.PDFium.PDFiumDocument;
using Lornetec.PDF.PDFiumTextExtraction.Fragments;
using Lornetec.PDF.PDFiumTextExtraction.Obstacles;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.PDF.PDFiumTextExtraction
{
  public static class WhitespaceReconstructionUtils
  {
    /// <summary>
    /// Base factor that turns character height into space width, used by BuildTrailingSpace.
    /// </summary>
    public const float BaseSpaceSize = 0.4f;
    /// <summary>
    /// Places a space after the fragment using WhitespaceRectangleAfter with BaseSpaceSize. It
    /// takes the last character's font settings and anchors at the fragment's bottom-right corner,
    /// with identity transform, zero stroke, tctOrder -1 and charCode 1.
    /// </summary>
    public static TextCharacter BuildTrailingSpace(Fragment lastLineFragment)
    {
      var whitespaceBefore = WhitespaceRectangleAfter(lastLineFragment, BaseSpaceSize);
      var spacePositionBefore = lastLineFragment.Rectangle.BottomRightCorner;

      var textCharacter = new TextCharacter(
        character: ' ',
        fontSettings: lastLineFragment.TextCharacters.LastItem().FontSettings,
        locationBeforeTransformation: spacePositionBefore,
        rectangle: whitespaceBefore,
        transformation: AffineTransform.Identity,
        strokeWidth: 0,
        tctOrder: -1,
        charCode: 1);

      return textCharacter;
    }

    public static Rectangle WhitespaceRectangleBetween(Fragment prev, Fragment next, float baseSize)
    {
      return WhitespaceRectangleBetween(prev.TextCharacters.LastItem(), next.TextCharacters[0], prev.Rectangle, next.Rectangle, baseSize);
    }

    public static Rectangle WhitespaceRectangleBetween(
      TextCharacter prevFragmentLastTch,
      TextCharacter nextFragFirstTch,
      Rectangle prevFragRct,
      Rectangle nextFragRct,
      float baseSize)
    {
      var prevHeight = prevFragmentLastTch.Rectangle.Height;
      var nextHeight = nextFragFirstTch.Rectangle.Height;
      // Falls back to a fixed-size box when heights differ too much or the gap-to-height ratio is
      // out of range. Heights 10 and 20 give 22 > 1.5 * 12 = 18, so the fallback is used. With
      // prevHeight 10 and base 0.4, the gap must lie between 0.8 and 32.
      if ((Math.Max(prevHeight, nextHeight) + 2f) > 1.5f * (Math.Min(prevHeight, nextHeight) + 2f) ||
        !((nextFragRct.Left - prevFragRct.Right)/prevHeight).IsBetween(
          min: 0.2f * baseSize,
          max: 8f * baseSize)) //Larger distance should not exist, so return small whitespace
      {
      // The fallback box runs from 0.05 to 0.9 of baseSize times the mean of prevHeight and the
      // larger height, at the previous character's vertical extent. Heights 10 and 20 with base
      // 0.4 give a mean of 15, so the box spans Right + 0.3 to Right + 5.4.
      return Rectangle.FromEdges(
        left: prevFragRct.Right + 0.05f * baseSize * ((.5f * prevHeight + .5f * Math.Max(prevHeight, nextHeight))),
        right: prevFragRct.Right + 0.9 * baseSize * ((.5f * prevHeight + .5f * Math.Max(prevHeight, nextHeight))),
        top: prevFragmentLastTch.Rectangle.Top,
        bottom: prevFragmentLastTch.Rectangle.Bottom);
      }

      // In the normal case both gap ends are inset by 0.05 * baseSize * the larger height. Heights
      // 10 and 12 with base 0.4 give an inset of 0.24 on each side.
      var left = prevFragRct.Right + 0.05 * baseSize * Math.Max(prevHeight, nextHeight);
      var right = nextFragRct.Left - 0.05 * baseSize * Math.Max(prevHeight, nextHeight);
      // When the gap is narrower than the two insets together, it collapses to a zero-width box at
      // the midpoint, so left never exceeds right.
      if (left > right)
      {
        left = (left + right)/2;
        right = left;
      }

      var topDiff = prevFragmentLastTch.Rectangle.Top;
      var bottomDiff = prevFragmentLastTch.Rectangle.Bottom;
      var topNext = nextFragFirstTch.Rectangle.Top;
      var bottomNext = nextFragFirstTch.Rectangle.Bottom;

      // The vertical span is weighted 90/10 toward the outer edges, close to the union of both
      // characters' spans. Tops 0 and 2 with bottoms 10 and 12 give top 0.2 and bottom 11.8.
      return Rectangle.FromEdges(
        left: left,
        right: right,
        top: 0.9 * Math.Min(topDiff, topNext) + 0.1 * Math.Max(topDiff, topNext),
        bottom: 0.9 * Math.Max(bottomDiff, bottomNext) + 0.1 * Math.Min(bottomDiff, bottomNext));
    }

    /// <summary>
    /// Spans 0.05 to 0.9 of baseSize times the last character's height, at that character's
    /// vertical extent. Base 0.4 with height 10 gives Right + 0.2 to Right + 3.6.
    /// </summary>
    public static Rectangle WhitespaceRectangleAfter(Fragment fragment, double baseSize)
    {
      var lastTc = fragment.TextCharacters.LastItem();
      return Rectangle.FromEdges(
        left: fragment.Rectangle.Right + 0.05 * baseSize * lastTc.Rectangle.Height,
        right: fragment.Rectangle.Right + 0.9 * baseSize * lastTc.Rectangle.Height,
        top: lastTc.Rectangle.Top,
        bottom: lastTc.Rectangle.Bottom);
    }

    /// <summary>
    /// Checks whether <paramref name="previousCharacter"/> should be considered a
    /// trailing separator. We do not use unicode character categories
    /// here because PDFs has  have a large number of additional
    /// "tab" and "spaces", including several varieties of "newlines".
    /// </summary>
    /// <param name="previousCharacter">Last character part of the previous fragment.</param>
    public static bool IsATrailingSeparator(char previousCharacter)
    {
      // Space and tab count as separators, as does every character in
      // CharComparisonChecks.HyphenVariants.
      return previousCharacter.IsAnyOf(' ', '\t')
        || previousCharacter.IsAnyOf(CharComparisonChecks.HyphenVariants);
    }
  }
}
