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
	/// <summary>
	/// Helper class for performing simple merges on PDFium highlight spans.  In particular, this
	/// class handles the passageway connecting a line to the next: the strategy is to extend one line
	/// part of the way toward the next, and vice-versa, so that the lines overlap neatly.
	/// </summary>
	static class HighlightMergeHelper
	{
		/// <summary>
		/// Separate the LabeledTextElements within a paragraph into lines of text, merge the
		/// highlights on each line, then join successive lines.
		/// </summary>
		public static IEnumerable<Subpath> SubpathsForSequentialHighlightsInParagraph(IEnumerable<LabeledTextElement> labeledTextElements)
		{
			// Elements are grouped only when adjacent and sharing a line, so a line interrupted by
			// another keeps separate groups; unhighlighted elements are dropped but their lines
			// are kept as empty groups for splitting below.
			var lineGroups = labeledTextElements.GroupAdjacentBy(e => e.Line).Select(group => group.Where(e => e.TextElement.HighlightRegion != null).ToList()).ToList();

			/*
			 * A single line is handled separately: its highlights are merged into rectangles
			 * directly, without joining any lines.
			 */
			if (lineGroups.Count == 1)
			{
				var labeledTextElementsInString = lineGroups.Single();

				// A single line with no highlights yields nothing.
				if (labeledTextElementsInString.Count == 0)
					return Enumerable.Empty<Subpath>();

				var rotatedRectanglesForHighlights = labeledTextElementsInString.Select(e => e.TextElement.HighlightRegion).Select(RotatedRectangle.FromHighlightRegion);
				return MergeHighlightsOnSameLine(rotatedRectanglesForHighlights).Select(rotatedRectangle => rotatedRectangle.ToSubpathForTransformedRectangle());
			}

			/*
			 * Lines without highlights split the paragraph into separate groups of lines, and are
			 * then removed.
			 */
			var lineGroupsWithoutEmpties = lineGroups.SplitOn(line => line.Count == 0).Select(group => group.Where(l => l.Count > 0).ToList()).Where(group => group.Count > 0);

			var subpaths = new List<Subpath>();

			foreach (var lineGroup in lineGroupsWithoutEmpties)
			{
				Assert.That(lineGroup.Count > 0, nameof(lineGroup) + "." + nameof(lineGroup.Count) + " > 0");

				var firstLabeledTextElement = lineGroup.First().AssertNotNull().First();
				// A line counts as complete at the start when its first highlighted element is the
				// first element of the line; such lines go with the middle lines instead of being
				// treated as a wrapped start.
				var firstLineIsComplete = ReferenceEquals(firstLabeledTextElement.Line.TextElements[0], firstLabeledTextElement.TextElement);

				var lastLabeledTextElement = lineGroup.Last().AssertNotNull().Last();
				var lastTextElement = lastLabeledTextElement.Line.TextElements;
				// Likewise the last line is complete only if its last highlighted element ends the
				// line.
				var lastLineIsComplete = ReferenceEquals(lastTextElement[lastTextElement.Count - 1], lastLabeledTextElement.TextElement);

				IEnumerable<LabeledTextElement> firstIncompleteLine = null;
				IEnumerable<LabeledTextElement> lastIncompleteLine = null;
				IEnumerable<IEnumerable<LabeledTextElement>> intermediateIncompleteLines;

				if (firstLineIsComplete && lastLineIsComplete)
				{
					intermediateIncompleteLines = lineGroup;
				}
				else if (firstLineIsComplete)
				{
					Assert.That(!lastLineIsComplete, "!" + nameof(lastLineIsComplete));

					lastIncompleteLine = lineGroup.Last();
					intermediateIncompleteLines = lineGroup.Take(lineGroup.Count - 1);
				}
				else if (lastLineIsComplete)
				{
					Assert.That(!firstLineIsComplete, "!" + nameof(firstLineIsComplete));

					firstIncompleteLine = lineGroup.First();
					intermediateIncompleteLines = lineGroup.Skip(1);
				}
				else
				{
					Assert.That(!firstLineIsComplete && !lastLineIsComplete, "!" + nameof(firstLineIsComplete) + " && !" + nameof(lastLineIsComplete));

					firstIncompleteLine = lineGroup.First();
					lastIncompleteLine = lineGroup.Last();
					// With both ends incomplete and only one line in the group, this leaves the
					// middle empty and passes the same line as both first and last.
					intermediateIncompleteLines = lineGroup.Take(lineGroup.Count - 1).Skip(1);
				}

				subpaths.AddRange(
					SubpathsForSequentialHighlightsInWrapLine(
						firstIncompleteLine?.Select(e => RotatedRectangle.FromHighlightRegion(e.TextElement.HighlightRegion.AssertNotNull())),
						lastIncompleteLine?.Select(e => RotatedRectangle.FromHighlightRegion(e.TextElement.HighlightRegion.AssertNotNull())),
						intermediateIncompleteLines.Select(line => line.Select(e => RotatedRectangle.FromHighlightRegion(e.TextElement.HighlightRegion.AssertNotNull())))
					)
				);
			}

			return subpaths;
		}

		private struct RotatedRectangle
		{
			public readonly double TransformationAngle;
			public readonly Rectangle UnrotatedRectangle;

			public RotatedRectangle(double transformationAngle, Rectangle unrotatedRectangle)
			{
				TransformationAngle = transformationAngle;
				UnrotatedRectangle = unrotatedRectangle;
			}

			public Subpath ToSubpathForTransformedRectangle()
			{
				Subpath basicSubpath;

				if (Math.Abs(TransformationAngle) < 0.001)
				{
					basicSubpath = SubpathBuilder.CreateRectangle(UnrotatedRectangle);
				}
				else
				{
					var rotation = AffineTransform.RotationBy(TransformationAngle);
					basicSubpath = rotation * SubpathBuilder.CreateRectangle(UnrotatedRectangle);
				}

				return basicSubpath;
			}

			public static RotatedRectangle FromHighlightRegion(HighlightRegion highlightRegion)
			{
				return new RotatedRectangle(highlightRegion.TransformationAngle, highlightRegion.UnrotatedRectangle);
			}
		}

		private static double GetConsensusTransformAngle(List<double> rotations)
		{
			const double angleTolerance = 0.003;

			// When the angles agree within 0.003 the plain mean is used; it goes wrong across the
			// wrap-around at a half turn, hence the folding below.
			var mean = rotations.Average();
			var allWithinMean = rotations.TrueForAll(rotation => Math.Abs(rotation - mean) < angleTolerance);

			if (allWithinMean)
				return mean;

			// Fold all the angles into an eighth of a turn.
			var rotationSlop = rotations.ConvertAll(rotation => (rotation * 8.0).CanonicalizeAngle() / 8.0);

			// Shift the negative folded angles up by a quarter turn, giving a second set of candidates.
			var shiftedAngles = rotationSlop.ConvertAll(rotation => rotation >= 0.0 ? rotation : rotation + Math.PI / 2.0);

			var firstHalf = rotationSlop.MiddleHalf(2);
			var secondHalf = shiftedAngles.MiddleHalf(2);

			/*
			 * Candidates are the average of the middle half and the median of both sets.  The best
			 * one modulo an eighth of a turn is picked first, then the best of its quarter-turn
			 * offsets against the original angles.
			 */
			var candidate0 = firstHalf.Average();
			var candidate1 = secondHalf.Average();

			var candidate2 = rotationSlop.Median();
			var candidate3 = shiftedAngles.Median();

			var initialCandidateList = new[] { candidate0, candidate1, candidate2, candidate3 };
			// Distances are measured after scaling by eight, so this picks the best candidate
			// regardless of which quarter turn each angle sits in.
			var argminCandidate = initialCandidateList.ArgMin(candidate => rotations.Sum(rotation => Math.Abs(((rotation - candidate) * 8.0).CanonicalizeAngle())));

			// The quarter-turn offsets are then scored against the unscaled angles to recover the
			// actual orientation.
			var consensus = (new[] { argminCandidate, argminCandidate + Math.PI / 2, argminCandidate + Math.PI, argminCandidate - Math.PI / 2 }).ArgMin(candidate => rotations.Sum(rotation => Math.Abs((rotation - candidate).CanonicalizeAngle())));
			return consensus.CanonicalizeAngle();
		}

		/// <summary>
		/// Splits the highlights wherever their angle changes and merges each run into a single
		/// rectangle bounding it, rotated by the run's consensus angle.
		/// </summary>
		private static IEnumerable<RotatedRectangle> MergeHighlightsOnSameLine(IEnumerable<RotatedRectangle> highlights)
		{
			// Angles are compared after scaling by four, so highlights a quarter turn apart count
			// as the same angle and stay in one run.
			foreach (var narrowBandsForLine in highlights.Split((previous, next) => Math.Abs(((previous.TransformationAngle - next.TransformationAngle) * 4.0).CanonicalizeAngle()) > 0.003))
			{
				// The consensus angle is taken per run, and every piece is rotated into that frame
				// before the bounding rectangle is taken.
				var lineRotation = GetConsensusTransformAngle(narrowBandsForLine.ConvertAll(highlight => highlight.TransformationAngle));

				yield return new RotatedRectangle(
					lineRotation,
					Rectangle.BoundingRectangle(
						narrowBandsForLine.Select(
							highlight =>
							{
								// Pieces already within 0.001 of the consensus angle skip the
								// rotation.
								if (Math.Abs(highlight.TransformationAngle - lineRotation) < 0.001)
								{
									return highlight.UnrotatedRectangle;
								}
								else
								{
									var rotation = AffineTransform.RotationBy(highlight.TransformationAngle - lineRotation);
									return rotation * highlight.UnrotatedRectangle;
								}
							}
						)
					)
				);
			}
		}

		/// <summary>
		/// Extends a highlight and the highlight on the following line toward each other, meeting
		/// at a point weighted by their areas.  If their angles differ, they don't overlap
		/// horizontally or they are too far apart, both are returned unchanged.
		/// </summary>
		private static Tuple<RotatedRectangle, RotatedRectangle> ExtendTowardFollowing(RotatedRectangle highlight, RotatedRectangle nextHighlight)
		{
			// The angle difference is canonicalized but not made absolute, so only a positive
			// difference above 0.003 rejects the pair; the remaining tests require the two to
			// overlap horizontally by at least 16 units and the gap between them to be at most 16
			// units.
			if ((highlight.TransformationAngle - nextHighlight.TransformationAngle).CanonicalizeAngle() > 0.003)
				return Tuple.Create(highlight, nextHighlight);

			if (highlight.UnrotatedRectangle.Bottom < nextHighlight.UnrotatedRectangle.Top - 16.0)
				return Tuple.Create(highlight, nextHighlight);

			if (highlight.UnrotatedRectangle.Left > nextHighlight.UnrotatedRectangle.Right - 16.0)
				return Tuple.Create(highlight, nextHighlight);

			if (highlight.UnrotatedRectangle.Right < nextHighlight.UnrotatedRectangle.Left + 16.0)
				return Tuple.Create(highlight, nextHighlight);

			if (highlight.UnrotatedRectangle.Bottom > nextHighlight.UnrotatedRectangle.Top)
				return Tuple.Create(highlight, nextHighlight);

			// Adding 60 to each area keeps tiny highlights from collapsing the fraction toward 0
			// or 1.  For example, areas 100 and 20 give (20 + 60) / (100 + 20 + 120) = 1/3, so the
			// meeting edge lies a third of the way from this highlight's bottom to the next
			// highlight's top.
			var weightedAreaFraction = (nextHighlight.UnrotatedRectangle.Area + 60.0) / (highlight.UnrotatedRectangle.Area + nextHighlight.UnrotatedRectangle.Area + 120.0);

			var newBottom = highlight.UnrotatedRectangle.Bottom + weightedAreaFraction * (nextHighlight.UnrotatedRectangle.Top - highlight.UnrotatedRectangle.Bottom);

			// The 1e-6 nudges make the two extended rectangles overlap slightly instead of meeting
			// exactly on an edge.
			var basicExtendedRectangle = new RotatedRectangle(highlight.TransformationAngle, Rectangle.FromEdges(
				highlight.UnrotatedRectangle.Left,
				highlight.UnrotatedRectangle.Right,
				highlight.UnrotatedRectangle.Top,
				newBottom + 1e-6
			));

			var basicExtendedRectangleNext = new RotatedRectangle(nextHighlight.TransformationAngle, Rectangle.FromEdges(
				nextHighlight.UnrotatedRectangle.Left,
				nextHighlight.UnrotatedRectangle.Right,
				newBottom - 1e-6,
				nextHighlight.UnrotatedRectangle.Bottom
			));

			return Tuple.Create(basicExtendedRectangle, basicExtendedRectangleNext);
		}

		/// <summary>
		/// Extends a highlight and the highlight on the preceding line toward each other, meeting
		/// at a point weighted by their areas.  If their angles differ, they don't overlap
		/// horizontally or they are too far apart, both are returned unchanged.
		/// </summary>
		private static Tuple<RotatedRectangle, RotatedRectangle> ExtendTowardPreceding(RotatedRectangle highlight, RotatedRectangle previousHighlight)
		{
			if ((highlight.TransformationAngle - previousHighlight.TransformationAngle).CanonicalizeAngle() > 0.003)
				return Tuple.Create(highlight, previousHighlight);

			if (highlight.UnrotatedRectangle.Top > previousHighlight.UnrotatedRectangle.Bottom + 16.0)
				return Tuple.Create(highlight, previousHighlight);

			if (highlight.UnrotatedRectangle.Right < previousHighlight.UnrotatedRectangle.Left + 16.0)
				return Tuple.Create(highlight, previousHighlight);

			if (highlight.UnrotatedRectangle.Left > previousHighlight.UnrotatedRectangle.Right - 16.0)
				return Tuple.Create(highlight, previousHighlight);

			if (highlight.UnrotatedRectangle.Top < previousHighlight.UnrotatedRectangle.Bottom)
				return Tuple.Create(highlight, previousHighlight);

			// Same weighting as ExtendTowardFollowing, with the preceding highlight's area on top,
			// so the larger highlight moves less.
			var weightedAreaFraction = (previousHighlight.UnrotatedRectangle.Area + 60.0) / (highlight.UnrotatedRectangle.Area + previousHighlight.UnrotatedRectangle.Area + 120.0);

			var newTop = highlight.UnrotatedRectangle.Top + weightedAreaFraction * (previousHighlight.UnrotatedRectangle.Bottom - highlight.UnrotatedRectangle.Top);

			var basicExtendedRectangle = new RotatedRectangle(highlight.TransformationAngle, Rectangle.FromEdges(
				highlight.UnrotatedRectangle.Left,
				highlight.UnrotatedRectangle.Right,
				newTop - 1e-6,
				highlight.UnrotatedRectangle.Bottom
			));

			var basicExtendedRectanglePrevious = new RotatedRectangle(previousHighlight.TransformationAngle, Rectangle.FromEdges(
				previousHighlight.UnrotatedRectangle.Left,
				previousHighlight.UnrotatedRectangle.Right,
				previousHighlight.UnrotatedRectangle.Top,
				newTop + 1e-6
			));

			return Tuple.Create(basicExtendedRectangle, basicExtendedRectanglePrevious);
		}

		/// <summary>
		/// Yields the highlight ending the preceding line, the highlights in between merged by
		/// angle, and the highlight starting the following line, with the outer two extended
		/// toward the highlights in between.
		/// </summary>
		private static IEnumerable<RotatedRectangle> JoinLines(RotatedRectangle? initial, RotatedRectangle? final, IEnumerable<RotatedRectangle> middle)
		{
			// Copied to a list so the first and last entries can be replaced by their extended
			// versions.
			var middleHighlights = middle.ToList();

			if (initial.HasValue && middleHighlights.Count > 0)
			{
				// Only the first middle highlight is extended toward the preceding line and only
				// the last toward the following one.
				var extended = ExtendTowardFollowing(initial.Value, middleHighlights.First());
				initial = extended.Item1;
				middleHighlights[0] = extended.Item2;
			}

			if (final.HasValue && middleHighlights.Count > 0)
			{
				var extended = ExtendTowardPreceding(final.Value, middleHighlights.Last());
				final = extended.Item1;
				middleHighlights[middleHighlights.Count - 1] = extended.Item2;
			}

			if (initial.HasValue)
				yield return initial.Value;

			// The middle highlights are merged by angle after extension, so same-angle lines here
			// become one bounding rectangle.
			foreach (var highlight in MergeHighlightsOnSameLine(middleHighlights))
				yield return highlight;

			if (final.HasValue)
				yield return final.Value;
		}

		/// <summary>
		/// Produces the subpaths for a group of successive lines.  The highlights on each line are
		/// merged first; runs of lines left with a single highlight are then joined to the last
		/// highlight of the line before them and the first highlight of the line after them.
		/// </summary>
		private static IEnumerable<Subpath> SubpathsForSequentialHighlightsInWrapLine(IEnumerable<RotatedRectangle> initial, IEnumerable<RotatedRectangle> final, IEnumerable<IEnumerable<RotatedRectangle>> middle)
		{
			// Holds the last highlight of the most recent line with several highlights, which is
			// joined to the following run of single-highlight lines.
			RotatedRectangle? previous = null;

			if (initial != null)
			{
				var initialHighlights = MergeHighlightsOnSameLine(initial).ToList();
				Assert.That(initialHighlights.Count > 0, nameof(initialHighlights) + "." + nameof(initialHighlights.Count) + " > 0");

				// All but the last merged highlight of the first line are emitted as they are; the
				// last is kept for joining.
				foreach (var highlight in initialHighlights.Take(initialHighlights.Count - 1))
					yield return highlight.ToSubpathForTransformedRectangle();

				previous = initialHighlights.Last();
			}

			var singleHighlightLines = new List<RotatedRectangle>();

			foreach (var lineHighlights in middle.Select(highlights => MergeHighlightsOnSameLine(highlights).ToList()))
			{
				// Lines left with a single highlight are collected so consecutive ones can be
				// joined as one run.
				if (lineHighlights.Count == 1)
				{
					singleHighlightLines.Add(lineHighlights.Single());
					continue;
				}

				// A line with several highlights ends the current run; its first highlight is
				// joined to the run and its last becomes the start of the next one.
				foreach (var highlight in JoinLines(previous, lineHighlights.First(), singleHighlightLines))
					yield return highlight.ToSubpathForTransformedRectangle();

				singleHighlightLines.Clear();

				// The inner highlights of such a line are not joined to anything.
				foreach (var highlight in lineHighlights.Skip(1).Take(lineHighlights.Count - 2))
					yield return highlight.ToSubpathForTransformedRectangle();

				previous = lineHighlights.Last();
			}

			RotatedRectangle? next = null;

			if (final != null)
			{
				var finalHighlights = MergeHighlightsOnSameLine(final).ToList();
				Assert.That(finalHighlights.Count > 0, nameof(finalHighlights) + "." + nameof(finalHighlights.Count) + " > 0");

				// A final line with a single highlight is joined whole; otherwise only its first
				// highlight is joined and the rest are emitted afterwards.
				if (finalHighlights.Count == 1)
				{
					next = finalHighlights.Single();
					final = null;
				}
				else
				{
					next = finalHighlights.First();
					final = finalHighlights.Skip(1);
				}
			}

			// This also emits any pending run and the held previous highlight even when there is
			// no final line.
			foreach (var highlight in JoinLines(previous, next, singleHighlightLines))
				yield return highlight.ToSubpathForTransformedRectangle();

			if (final != null)
			{
				foreach (var highlight in final)
					yield return highlight.ToSubpathForTransformedRectangle();
			}
		}
	}
}
