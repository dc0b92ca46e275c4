/*
 * Turns the labeled text elements of one paragraph into highlight rectangles. Convert has Foobar
 * drop phantom-text separators and split the elements into one block per paragraph line. It then
 * reads each block's transformation angles to choose a shape: one padded box for quarter-turned
 * lines, per-letter rectangles for other rotated lines, and an edge-based box for the rest. The
 * edge-based boxes then go together through Fixup, which snaps nearly aligned left and right edges
 * to the shared extremes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.PDF.Common.Primitives;
using Lornetec.PDF.PDFium;
using Lornetec.PDF.PDFiumTextExtraction;
using Lornetec.PDF.PDFiumTextExtraction.TextExtraction.Highlights;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.PDF.Compare
{
    public class ElementsToRectanglesConverter
    {
        public static Rectangle[] Convert(IReadOnlyCollection<LabeledTextElement> elements)
        {
            var rectangles = new List<Rectangle>();
            var rotatedOrSkewedRectangles = new List<Rectangle>();
            var extremeRectangles = new List<Rectangle>();

            // ToArray runs the grouping and its assertions once, before any block is classified.
            // An empty or all-separator input gives no blocks and so an empty result.
            foreach (var block in Foobar(elements).ToArray())
            {
                // An element without a highlight region counts as angle 0.
                var angles = block
                    .Select(x => x.TextElement.HighlightRegion?.TransformationAngle ?? 0)
                    .ToList();

                var sameRotation = angles.Any(x => TextCharacterCoreExtensions.IsRotationAngle(x));
                // Matches when every angle is within 0.01 radians of π/2 in magnitude, so both
                // +π/2 and −π/2 qualify. For example, 1.5703 passes and 1.55 does not.
                if (angles.All(x => Math.Abs(Math.Abs(x) - Math.PI / 2) < 0.01))
                {
                    var rotatedBounds = BoundingRect(block);
                    rectangles.Add(rotatedBounds);
                }
                else if (sameRotation)
                {
                    // Reached when at least one angle counts as a rotation angle but not all are
                    // quarter turns, so each letter keeps its own rectangle.
                    var rotatedRects = LetterPolygons(block);

                    rotatedOrSkewedRectangles.AddRange(rotatedRects);
                }
                else
                {
                    // Each of these lines gets one box, and the boxes are collected so Fixup can
                    // align them against each other.
                    var bounds = BoundingRectangleWithOscar(block);

                    extremeRectangles.Add(bounds);
                }
            }

            // Output order is snapped edge boxes, then per-letter rectangles, then quarter-turn
            // boxes.
            var resultRects = Fixup(extremeRectangles)
                .Concat(rotatedOrSkewedRectangles)
                .Concat(rectangles)
                .ToArray();

            return resultRects;
        }

        /// <summary>
        /// The edges come from four minimum and maximum values: the smallest and largest unrotated
        /// highlight Left and Right, and the smallest line Top and largest line Bottom. Any value
        /// set with no entries falls back to 0.
        /// </summary>
        private static Rectangle BoundingRectangleWithOscar(LabeledTextElement[] block)
        {
            var maxRightEdge = block
                .Select(lte => lte.Line?.Bottom)
                .WhereNotNull()
                .Cast<float>()
                .MaxOrDefault() ?? 0f;

            var minLeftEdge = block
                .Select(lte => lte.Line?.Top)
                .WhereNotNull()
                .Cast<float>()
                .MinOrDefault() ?? 0f;

            var minTopEdge = block
                .Select(x => x.TextElement.HighlightRegion?.UnrotatedRectangle.Left)
                .WhereNotNull()
                .Cast<float>()
                .MinOrDefault() ?? 0f;

            var maxBottomEdge = block
                .Select(x => x.TextElement.HighlightRegion?.UnrotatedRectangle.Right)
                .WhereNotNull()
                .Cast<float>()
                .MaxOrDefault() ?? 0f;

            // Arguments go in the same left, right, top, bottom order that Fixup uses.
            var bounds = Rectangle.FromEdges(
                minTopEdge,
                maxBottomEdge,
                minLeftEdge,
                maxRightEdge);

            return bounds;
        }

        /// <summary>
        /// Yields one array per paragraph line, in the order GroupBy first meets each line index.
        /// The assertions require every kept element to share the first element's non-null
        /// paragraph and to have a line.
        /// </summary>
        private static IEnumerable<LabeledTextElement[]> Foobar(IEnumerable<LabeledTextElement> inputElements)
        {
            var filteredElements = FilterPaddding(inputElements).ToArray();

            if (!filteredElements.Any())
            {
                yield break;
            }

            var firstParagraph = filteredElements.First().Paragraph;
            Assert.That(firstParagraph is not null, "first paragraph is null!");

            Assert.That(filteredElements.All(el => el.Paragraph == firstParagraph), "not all elements belong to the same paragraph!");
            Assert.That(filteredElements.All(el => el.Line is not null), "element is missing line number");

            var lineGroups = filteredElements.GroupBy(el => el.Line?.ParagraphLineIndex);
            foreach (var lineElements in lineGroups)
            {
                yield return lineElements.ToArray();
            }
        }

        private static IEnumerable<LabeledTextElement> FilterPaddding(IEnumerable<LabeledTextElement> labeledTextElements)
        {
            return labeledTextElements.Where(e =>
                e.TextElement is not SeparatorFromPhantomText);
        }

        /// <summary>
        /// Covers all letter rectangles of the block with one rectangle, then expands it by the
        /// padding, 2 by default.
        /// </summary>
        private static Rectangle BoundingRect(IEnumerable<LabeledTextElement> labeledTextElements, float padding = 2f)
        {
            return Rectangle.BoundingRectangle(LetterPolygons(labeledTextElements)).Expand(padding);
        }

        /// <summary>
        /// Word and sub-word regions contribute each character rectangle, and a character region
        /// contributes its unrotated rectangle. Other region types and missing regions contribute
        /// nothing.
        /// </summary>
        private static IEnumerable<Rectangle> LetterPolygons(IEnumerable<LabeledTextElement> textElementsBlock)
        {
            foreach (var labeledTextElement in textElementsBlock)
            {
                if (labeledTextElement.TextElement.HighlightRegion is WordHighlightRegion wordHighlightRegion)
                {
                    foreach (var characterRectangle in wordHighlightRegion.CharacterRectangles)
                    {
                        yield return characterRectangle;
                    }
                }

                if (labeledTextElement.TextElement.HighlightRegion is SubWordHighlightRegion subWordHighlightRegion)
                {
                    foreach (var characterRectangle in subWordHighlightRegion.CharacterRectangles)
                    {
                        yield return characterRectangle;
                    }
                }

                if (labeledTextElement.TextElement.HighlightRegion is CharacterHighlightRegion characterHighlightRegion)
                {
                    yield return characterHighlightRegion.UnrotatedRectangle;
                }
            }
        }

        /// <summary>
        /// Moves a left edge lying strictly between the group's minimum left and that minimum plus
        /// 7 onto the minimum. Right edges mirror this against the maximum right. With lefts 50, 54
        /// and 57, the 54 becomes 50 while 57 stays, since 57 is not below 57. Top and bottom are
        /// kept.
        /// </summary>
        private static IEnumerable<Rectangle> Fixup(IEnumerable<Rectangle> input)
        {
            // Empty input yields nothing, which also keeps Max and Min from running on an empty
            // sequence.
            if (!input.Any()) { yield break; }

            var max = input.Max(x => x.Right);
            var min = input.Min(x => x.Left);

            const int snapTargetPoints = 7;

            foreach (var rect in input)
            {
                var left = rect.Left;
                var right = rect.Right;

                bool leftUpdated = false, rightUpdated = false;

                if (rect.Left > min && rect.Left < (min + snapTargetPoints)) {
                    left = min;
                    leftUpdated = true;
                }
                if (rect.Right < max && rect.Right > (max - snapTargetPoints))
                {
                    right = max;
                    rightUpdated = true;
                }
                if (leftUpdated || rightUpdated)
                {
                    yield return Rectangle.FromEdges(left, right, rect.Top, rect.Bottom);
                }
                else
                {
                    yield return rect;
                }
            }
        }
    }
}
