/*
 * Cuts a header story's frame list where it runs past the page. Truncate keeps each frame that
 * ends within pageHeight minus top, trims the first in-flow frame that overflows by way of
 * KeptPrefix, drops every frame after it, and rewrites the caller's height from the last kept
 * frame.
 */
using System;
using System.Collections.Generic;
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

internal static class LegacyHeaderStoryLimit
{
	internal static IReadOnlyList<BlockFrame> Truncate(
		IReadOnlyList<BlockFrame> frames,
		double top,
		double pageHeight,
		ref double height)
	{
		// With pageHeight 792 and top 36 the limit is 756, so a frame ending at 760 overflows.
		var limit = pageHeight - top;
		List<BlockFrame>? kept = null;
		var changed = false;
		for (var i = 0; i < frames.Count; i++)
		{
			var frame = frames[i];
			if (IsOutOfFlow(frame))
			{
				continue;
			}
			if (Bottom(frame.Bounds) <= limit)
			{
				continue;
			}
			// The list is copied only when the first overflow is found; earlier frames,
			// out-of-flow ones included, are kept unchanged.
			if (!changed)
			{
				kept = new List<BlockFrame>(frames.Count == 0 ? 1 : frames.Count - 1);
				for (var j = 0; j < i; j++)
				{
					kept.Add(frames[j]);
				}
				changed = true;
			}
			if (frame.Bounds.Y > limit + 1e-6 || frame.Bounds.Height <= 1e-6)
			{
				break;
			}
			var clipped = KeptPrefix(frame, limit);
			if (clipped is not null)
			{
				kept!.Add(clipped);
			}
			break;
		}
		// When nothing overflows, the input list comes back as it was and height is left
		// untouched.
		if (!changed)
		{
			return frames;
		}
		height = kept!.Count == 0 ? 0 : Bottom(kept[^1].Bounds) - top;
		return kept;
	}

	private static bool IsOutOfFlow(BlockFrame frame)
		=> frame is FloatingTableFrame { Placement.FlowParticipation: TableFlowParticipation.OutOfFlowNonOverlap };

	private static BlockFrame? KeptPrefix(BlockFrame frame, double limit)
	{
		var keptHeight = Math.Max(0.0, limit - frame.Bounds.Y);
		const double epsilon = 1e-6;
		if (keptHeight <= epsilon)
		{
			return null;
		}
		if (!frame.PaginationStarts[^1])
		{
			throw new InvalidOperationException("Invariant violated: a frame's final pagination unit does not end at its bounds.");
		}
		var retainedCount = 0;
		for (var unit = 0; unit < frame.Units.Count; unit++)
		{
			if (frame.PaginationStarts[unit])
			{
				retainedCount++;
			}
			if (Bottom(frame.Units[unit].Bounds) > limit + epsilon)
			{
				break;
			}
			if (unit + 1 == frame.Units.Count)
			{
				return frame;
			}
		}
		// The overflowing unit lies in the first pagination group, so no whole group fits and
		// nothing is kept.
		if (retainedCount <= 1)
		{
			return null;
		}
		var clipped = frame.Split(keptHeight).FirstFragment;
		for (var unit = 0; unit < clipped.Units.Count - 1; unit++)
		{
			// The fragment takes on LinesBetween when a kept unit just before a group start
			// carries it.
			if (clipped.PaginationStarts[unit + 1] && clipped.Units[unit].PaginatedSeparator == EditSeparator.LinesBetween)
			{
				clipped = clipped with { PaginatedSeparator = EditSeparator.LinesBetween };
				break;
			}
		}
		return clipped;
	}

	private static double Bottom(LayoutRect rect) => rect.Y + rect.Height;
}
