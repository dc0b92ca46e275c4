/*
 * Turns the highlight regions of a paragraph's text elements into path shapes, merging
 * neighbouring highlights so that a run of highlighted text is drawn as a few rectangles rather
 * than one per element. SubpathsForSequentialHighlightsInParagraph groups elements by line, splits
 * the paragraph at lines without highlights, and sorts each run of lines into an incomplete first
 * line, middle lines and an incomplete last line. SubpathsForSequentialHighlightsAcrossLines
 * merges each line with JoinSequentialHighlights, which bounds rectangles of matching rotation,
 * and closes the gap between incomplete lines and the block next to them. Rectangles are carried
 * unrotated together with an angle and are rotated only in ToSubpath.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.PDF.Common.Drawing;
using Lornetec.PDF.Common.Primitives;
using Lornetec.PDF.PDFiumTextExtraction;
using Lornetec.PDF.PDFiumTextExtraction.TextExtraction.Highlights;
using Lornetec.Utilities.NetStandard.Algorithms;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.PDF.Compare.Internal
{
    internal static class HighlightMergeHelper
    {
        /// <summary>
        /// Radians; rotations closer than this count as the same, both when grouping neighbours
        /// after folding by quarter turns and when accepting the plain mean in
        /// ChooseAggregateHighlightRotation.
        /// </summary>
        private const double RotationTolerance = 0.003;
        /// <summary>
        /// Below this angle a rectangle is used as it is instead of being rotated, both in
        /// ToSubpath and when mapping rectangles into an aggregate rotation.
        /// </summary>
        private const double RotationToleranceSmall = 0.001;
        /// <summary>
        /// Largest gap bridged between an incomplete line and its full neighbour, and also the
        /// least horizontal reach each must have past the other's edge before they are joined.
        /// </summary>
        private const double SubLineSpacingTolerance = 16;
        /// <summary>
        /// Added to each area when weighting where the gap between joined lines is split, so that
        /// tiny areas do not push the boundary all the way to one side.
        /// </summary>
        private const double HighlightParagraphMiddleProportionOffset = 60;
        /// <summary>
        /// Joined rectangles are stretched this far past their shared boundary, so the two shapes
        /// overlap slightly instead of leaving a hairline gap.
        /// </summary>
        private const double MaxPointDeviationForAlmostFlatSubshapeCurves = 1e-06;

        public static IEnumerable<Subpath> SubpathsForSequentialHighlightsInParagraph(
            IEnumerable<PDFiumTextExtraction.LabeledTextElement> labeledTextElements)
        {
            // Adjacent elements on the same line form one group, and unhighlighted elements are
            // then dropped. The line keeps its slot even when its list ends up empty, and that
            // empty list later marks a break between highlighted runs.
            var labeledElementsByLine = labeledTextElements.GroupAdjacentBy(elem => elem.Line)
                .Select(group => group.Where(elem => elem.TextElement.HighlightRegion != null).ToList())
                .ToList();

            // A single line needs no joining across lines, so its highlights are only merged along
            // the line.
            if (labeledElementsByLine.Count == 1)
            {
                var labeledElements = labeledElementsByLine.Single();
                Assert.That(labeledElements != null, "elements != null");
                if (labeledElements.Count == 0)
                {
                    return Enumerable.Empty<Subpath>();
                }
                return JoinSequentialHighlights(
                        labeledElements.Select(e => e.TextElement.HighlightRegion)
                            .Select(RotatedHighlightRectangle.FromHighlightRegion))
                    .Select(rotatedRectangle => rotatedRectangle.ToSubpath());
            }

            // Lines with no highlight split the paragraph into independent runs of consecutive
            // highlighted lines; e.g. lines with counts 2,0,3,1 give runs [2] and [3,1].
            var lineGroups = labeledElementsByLine.SplitOn(line => line.Count == 0)
                .Select(group => group.Where(l => l.Count > 0).ToList())
                .Where(group => group.Count > 0);

            var ret = new List<Subpath>();
            foreach (var lineGroup in lineGroups)
            {
                Assert.That(lineGroup.Count > 0, "lineGroup.Count > 0");
                var firstElementOnFirstLine = lineGroup.First().AssertNotNull().First();
                // The first line counts as complete when its highlight starts at the line's first
                // text element, and the last line counts as complete when its highlight ends at
                // the line's last element; only these two ends are checked.
                var firstLineIsComplete = firstElementOnFirstLine.Line.TextElements[0] == firstElementOnFirstLine.TextElement;
                var lastElementOnLastLine = lineGroup.Last().AssertNotNull().Last();
                var tmp = lastElementOnLastLine.Line.TextElements;
                var lastLineIsComplete = tmp[tmp.Count - 1] == lastElementOnLastLine.TextElement;
                IEnumerable<LabeledTextElement> initialLineHighlights = null;
                IEnumerable<LabeledTextElement> finalLineHighlights = null;
                IEnumerable<IEnumerable<LabeledTextElement>> middleLinesHighlights;

                // Incomplete edge lines are pulled out as initial or final so they are drawn apart
                // and only joined to the line next to them; complete ones stay in the middle
                // block.
                if (firstLineIsComplete && lastLineIsComplete)
                {
                    middleLinesHighlights = lineGroup;
                } else if (firstLineIsComplete)
                {
                    Assert.That(!lastLineIsComplete, "!lastLineIsComplete");
                    finalLineHighlights = lineGroup.Last();
                    middleLinesHighlights = lineGroup.Take(lineGroup.Count - 1);
                } else if (lastLineIsComplete)
                {
                    Assert.That(!firstLineIsComplete, "!firstLineIsComplete");
                    initialLineHighlights = lineGroup.First();
                    middleLinesHighlights = lineGroup.Skip(1);
                } else  // !firstLineIsComplete && !lastLineIsComplete
                {
                    Assert.That(!firstLineIsComplete && !lastLineIsComplete,
                        "!firstLineIsComplete && !lastLineIsComplete");
                    initialLineHighlights = lineGroup.First();
                    finalLineHighlights = lineGroup.Count > 1 ? lineGroup.Last() : null;
                    // With a single incomplete line, that line becomes initial only, and Take(-1)
                    // leaves the middle empty.
                    middleLinesHighlights = lineGroup.Skip(1).Take(lineGroup.Count - 2);
                }

                // Initial and final may be null, while middle holds one inner sequence of
                // rectangles per line.
                ret.AddRange(SubpathsForSequentialHighlightsAcrossLines(
                    initialLineHighlights?.Select(e => RotatedHighlightRectangle.FromHighlightRegion(e.TextElement.HighlightRegion.AssertNotNull())),
                    finalLineHighlights?.Select(e => RotatedHighlightRectangle.FromHighlightRegion(e.TextElement.HighlightRegion.AssertNotNull())),
                    middleLinesHighlights.Select(line => line.Select(e => RotatedHighlightRectangle.FromHighlightRegion(e.TextElement.HighlightRegion.AssertNotNull())))
                ));
            }
            return ret;
        }

        /// <summary>
        /// Picks one angle to stand for a group of rotations. When every rotation lies within
        /// RotationTolerance of the mean, the mean is used. Otherwise a base angle is chosen on
        /// values folded by quarter turns. The quarter-turn shift of that base with the least total
        /// wrapped distance to the original rotations is then returned.
        /// </summary>
        private static double ChooseAggregateHighlightRotation(List<double> highlightRotations)
        {
            var naiveAverageRotation = highlightRotations.Average();
            if (highlightRotations.TrueForAll(rotation => Math.Abs(rotation - naiveAverageRotation) < RotationTolerance))
            {
                return naiveAverageRotation;
            }

            // Rotations are folded modulo pi/2 so that boxes rotated by quarter turns relative to
            // each other vote for the same base angle.
            var halfPiRotations = highlightRotations.ConvertAll(rotation => (rotation*4).CanonicalizeAngle()/4);
            // Negative folded values are shifted up by pi/2, so values straddling the fold edge,
            // e.g. 0.78 and -0.78, become 0.78 and 0.79 and average near 0.785 rather than 0.
            var mirroredHalfPiRotations = halfPiRotations.ConvertAll(rotation => rotation >= 0 ? rotation : rotation + Math.PI/2);
            // Four estimates are tried: MiddleHalf averages and medians of the folded and shifted
            // values. The one with the least summed distance to all rotations, measured modulo
            // pi/2 through the factor of four, wins.
            var halfPiCandidate = new[]
            {
                halfPiRotations.MiddleHalf(2).Average(),
                mirroredHalfPiRotations.MiddleHalf(2).Average(),
                halfPiRotations.Median(),
                mirroredHalfPiRotations.Median()
            }.ArgMin(candidate => highlightRotations.Sum(rotation => Math.Abs(((rotation - candidate) * 4).CanonicalizeAngle())));

            // The folded base angle has lost which quarter turn the boxes were in. Comparing its
            // four quarter-turn shifts against the unfolded rotations recovers that turn.
            return new[] {halfPiCandidate, halfPiCandidate + Math.PI/2, halfPiCandidate + Math.PI, halfPiCandidate - Math.PI/2}.ArgMin(candidate => highlightRotations.Sum(rotation => Math.Abs((rotation - candidate).CanonicalizeAngle()))).CanonicalizeAngle();
        }

        /// <summary>
        /// Cuts the sequence wherever neighbouring rotations differ by more than RotationTolerance
        /// modulo pi/2. Each piece is replaced by one rectangle, at the piece's aggregate rotation,
        /// that bounds all of its members.
        /// </summary>
        private static IEnumerable<RotatedHighlightRectangle> JoinSequentialHighlights(IEnumerable<RotatedHighlightRectangle> highlights)
        {
            var splitByRotation = highlights.Split((prev, next) =>
            {
                // Multiplying by four before wrapping makes angles a quarter turn apart compare as
                // equal; e.g. 0 and pi/2 differ by 2*pi after scaling, which wraps to 0.
                if (Math.Abs(((prev.Rotation - next.Rotation)*4).CanonicalizeAngle()) > RotationTolerance) { return true; }
                return false;
            });
            foreach (var group in splitByRotation)
            {
                var rotations = group.ConvertAll(e => e.Rotation);
                var aggregateRotation = ChooseAggregateHighlightRotation(rotations);

                // Each rectangle is stored unrotated, so rotating it by its own angle minus the
                // aggregate expresses it in the aggregate's frame; the bounding rectangle then
                // covers it once the aggregate rotation is applied.
                yield return new RotatedHighlightRectangle(aggregateRotation, Rectangle.BoundingRectangle(
                    group.Select(highlight => Math.Abs(highlight.Rotation - aggregateRotation) < RotationToleranceSmall ? highlight.Rectangle : AffineTransform.RotationBy(highlight.Rotation - aggregateRotation)*highlight.Rectangle)));
            }
        }

        /// <summary>
        /// Joins only when the rotations match and partialLine's bottom edge lies between
        /// fullLine's top and SubLineSpacingTolerance short of it, with enough horizontal overlap.
        /// When they join, both rectangles are stretched to meet at a boundary inside the gap;
        /// otherwise both are returned unchanged.
        /// </summary>
        private static Tuple<RotatedHighlightRectangle, RotatedHighlightRectangle> JoinInitialWithFollowingLineHighlightIfAppropriate(
            RotatedHighlightRectangle partialLine, RotatedHighlightRectangle fullLine)
        {
            if (Math.Abs((partialLine.Rotation - fullLine.Rotation).CanonicalizeAngle()) > RotationTolerance || 
                partialLine.Rectangle.Bottom < (fullLine.Rectangle.Top - SubLineSpacingTolerance) ||
                partialLine.Rectangle.Left > (fullLine.Rectangle.Right - SubLineSpacingTolerance) ||
                partialLine.Rectangle.Right < (fullLine.Rectangle.Left + SubLineSpacingTolerance) ||
                partialLine.Rectangle.Bottom > fullLine.Rectangle.Top)
            {
                return Tuple.Create(partialLine, fullLine);
            }
            // The boundary moves toward fullLine's top in proportion to fullLine's share of the
            // area; e.g. areas 100 and 400 give (400+60)/(500+120)=0.742, so a gap from 100 to 110
            // is split at 107.42.
            var fullLineWeight = ((fullLine.Rectangle.Area + HighlightParagraphMiddleProportionOffset)/(partialLine.Rectangle.Area + fullLine.Rectangle.Area + 2 * HighlightParagraphMiddleProportionOffset));
            var boundaryHeight = partialLine.Rectangle.Bottom + fullLineWeight*(fullLine.Rectangle.Top - partialLine.Rectangle.Bottom);

            // The partial rectangle's bottom edge moves to just past the boundary and the full
            // rectangle's top edge to just before it, so the two overlap by twice
            // MaxPointDeviationForAlmostFlatSubshapeCurves.
            var adjustedPartialLine = new RotatedHighlightRectangle(partialLine.Rotation,
                Rectangle.FromEdges(partialLine.Rectangle.Left, partialLine.Rectangle.Right, partialLine.Rectangle.Top, boundaryHeight + MaxPointDeviationForAlmostFlatSubshapeCurves));
            var adjustedFullLine = new RotatedHighlightRectangle(fullLine.Rotation,
                Rectangle.FromEdges(fullLine.Rectangle.Left, fullLine.Rectangle.Right, boundaryHeight - MaxPointDeviationForAlmostFlatSubshapeCurves, fullLine.Rectangle.Bottom));

            return Tuple.Create(adjustedPartialLine, adjustedFullLine);
        }

        /// <summary>
        /// Mirrors the initial join: partialLine's top edge must lie between fullLine's bottom and
        /// SubLineSpacingTolerance past it, and the weighted boundary is measured from
        /// partialLine's top toward fullLine's bottom.
        /// </summary>
        private static Tuple<RotatedHighlightRectangle, RotatedHighlightRectangle> JoinFinalWithPreviousLineHighlightIfAppropriate(
            RotatedHighlightRectangle partialLine, RotatedHighlightRectangle fullLine)
        {
            if (Math.Abs((partialLine.Rotation - fullLine.Rotation).CanonicalizeAngle()) > RotationTolerance || 
                partialLine.Rectangle.Top > (fullLine.Rectangle.Bottom + SubLineSpacingTolerance) ||
                partialLine.Rectangle.Right < (fullLine.Rectangle.Left + SubLineSpacingTolerance) ||
                partialLine.Rectangle.Left > (fullLine.Rectangle.Right - SubLineSpacingTolerance) ||
                partialLine.Rectangle.Top < fullLine.Rectangle.Bottom)
            {
                return Tuple.Create(partialLine, fullLine);
            }
            var fullLineWeight =
                (fullLine.Rectangle.Area + HighlightParagraphMiddleProportionOffset)/(partialLine.Rectangle.Area +
                                                                                      fullLine.Rectangle.Area + 2 *
                                                                                      HighlightParagraphMiddleProportionOffset);
            var boundaryHeight = partialLine.Rectangle.Top + fullLineWeight*(fullLine.Rectangle.Bottom - partialLine.Rectangle.Top);

            var adjustedPartialLine = new RotatedHighlightRectangle(partialLine.Rotation,
                Rectangle.FromEdges(partialLine.Rectangle.Left, partialLine.Rectangle.Right, boundaryHeight - MaxPointDeviationForAlmostFlatSubshapeCurves, partialLine.Rectangle.Bottom));
            var adjustedFullLine = new RotatedHighlightRectangle(fullLine.Rotation,
                Rectangle.FromEdges(fullLine.Rectangle.Left, fullLine.Rectangle.Right, fullLine.Rectangle.Top, boundaryHeight + MaxPointDeviationForAlmostFlatSubshapeCurves));

            return Tuple.Create(adjustedPartialLine, adjustedFullLine);

        }

        /// <summary>
        /// Joins an optional initial rectangle to the first middle rectangle and an optional final
        /// rectangle to the last one. It then yields initial, the middle merged by rotation, and
        /// final, in that order. With a single middle rectangle both joins act on it, and the
        /// second sees the result of the first.
        /// </summary>
        private static IEnumerable<RotatedHighlightRectangle> HighlightsForInitialMiddleAndEnd(RotatedHighlightRectangle? initial,
            RotatedHighlightRectangle? final, IEnumerable<RotatedHighlightRectangle> middle)
        {
            var middleList = middle.ToList();
            if (initial != null && middleList.Count > 0)
            {
                var orphanedInitialMerged = JoinInitialWithFollowingLineHighlightIfAppropriate(initial.Value, middleList.First());
                initial = orphanedInitialMerged.Item1;
                middleList[0] = orphanedInitialMerged.Item2;
            }

            if (final != null && middleList.Count > 0)
            {
                var orphanedFinalMerged = JoinFinalWithPreviousLineHighlightIfAppropriate(final.Value, middleList.Last());
                final = orphanedFinalMerged.Item1;
                middleList[middleList.Count-1] = orphanedFinalMerged.Item2; 
            }

            if (initial != null)
            {
                yield return initial.Value;
            }
            // The middle is merged only after its edges were adjusted, so the bounding rectangles
            // include the stretched parts.
            foreach (var highlight in JoinSequentialHighlights(middleList))
            {
                yield return highlight;
            }
            if (final != null)
            {
                yield return final.Value;
            }
        }

        /// <summary>
        /// An axis-aligned rectangle paired with the angle it is to be turned by. Merging works on
        /// the unrotated rectangle, and the rotation is applied only in ToSubpath.
        /// </summary>
        private struct RotatedHighlightRectangle
        {
            public readonly double Rotation;
            public readonly Rectangle Rectangle;

            public RotatedHighlightRectangle(double rotation, Rectangle rectangle)
            {
                Rotation = rotation;
                Rectangle = rectangle;
            }

            public Subpath ToSubpath()
            {
                if (Math.Abs(Rotation) < RotationToleranceSmall) { return SubpathBuilder.CreateRectangle(Rectangle); }
                return AffineTransform.RotationBy(Rotation)*SubpathBuilder.CreateRectangle(Rectangle);
            }

            public static RotatedHighlightRectangle FromHighlightRegion(HighlightRegion highlightRegion)
            {
                return new RotatedHighlightRectangle(highlightRegion.TransformationAngle, highlightRegion.UnrotatedRectangle);
            }
        }

        /// <summary>
        /// Joins the highlight rectangles of sequential text elements and yields paths for the shapes of the joined
        /// rectangles, the boundaries of which include all original highlight boundaries.
        /// </summary>
        private static IEnumerable<Subpath> SubpathsForSequentialHighlightsAcrossLines(
            IEnumerable<RotatedHighlightRectangle> initial, IEnumerable<RotatedHighlightRectangle> final,
            IEnumerable<IEnumerable<RotatedHighlightRectangle>> middle)
        {
            // The last rectangle of the preceding line, held back so it can be joined to whatever
            // follows.
            RotatedHighlightRectangle? previousLineEnd = null;
            if (initial != null)
            {
                // Rectangles of the incomplete first line other than its last are emitted
                // unchanged, since only the last can border the next line.
                var initialHighlights = JoinSequentialHighlights(initial).ToList();
                Assert.That(initialHighlights.Count > 0, "initialHighlights.Count > 0");

                // Handle partial first line independently

                foreach (var highlight in initialHighlights.Take(initialHighlights.Count - 1))
                {
                    yield return highlight.ToSubpath();
                }
                previousLineEnd = initialHighlights.Last();
            }

            var orphanedDecorationFinal = new List<RotatedHighlightRectangle>();
            // A line with several rectangles closes the held block: the previous line's end is
            // joined to the block's first rectangle and this line's first rectangle to the block's
            // last. Its inner rectangles are then emitted, and its last is kept as
            // previousLineEnd.
            foreach (var highlights in middle.Select(highlights => JoinSequentialHighlights(highlights).ToList()))
            {
                // A line that merges into one rectangle is held back so that consecutive such
                // lines are merged into one block; e.g. three fully highlighted lines with one
                // rotation become a single bounding rectangle.
                if(highlights.Count == 1) { orphanedDecorationFinal.Add(highlights.Single()); continue; }

                // Merge partial lines independently of each other and join with
                // complete lines if appropriate
                foreach (var highlight in HighlightsForInitialMiddleAndEnd(
                    previousLineEnd, highlights.First(), orphanedDecorationFinal))
                { yield return highlight.ToSubpath(); }
                // The held lines were just emitted as part of the block, so the list restarts for
                // the next run.
                orphanedDecorationFinal.Clear();
                foreach (var highlight in highlights.Skip(1).Take(highlights.Count - 2))
                {
                    yield return highlight.ToSubpath();
                }
                previousLineEnd = highlights.Last();
            }

            // The last line has potentially had its minimum bounding rectangles suitably enlarged for any preceding
            // partial-row highlight, so we should join it with any sequential orphaned decorations
            RotatedHighlightRectangle? initialFinal = null;
            // Only the first rectangle of the final line can border the block above it; any later
            // ones are emitted afterwards unchanged.
            if (final != null)
            {
                var finalHighlights = JoinSequentialHighlights(final).ToList();
                Assert.That(finalHighlights.Count > 0, "finalHighlights.Count > 0");
                if(finalHighlights.Count == 1) {initialFinal = finalHighlights.Single(); final = null; }
                else { initialFinal = finalHighlights.First(); final = finalHighlights.Skip(1); }
            }
            // Flushes the held block, joined to the previous line's end and to the final line's
            // first rectangle. Without a final line, initialFinal stays null and only the join
            // with the previous end applies.
            foreach (var subpath in HighlightsForInitialMiddleAndEnd(previousLineEnd, initialFinal, orphanedDecorationFinal)
                .Select(highlight => highlight.ToSubpath()))
            {
                yield return subpath;
            }


            if (final != null)
            {
                foreach (var rectangle in final)
                {
                    yield return rectangle.ToSubpath();
                }
            }
        }
    }
}
