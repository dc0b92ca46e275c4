/*
 * Computes the outline of the union of rectangles as closed paths made of horizontal and vertical
 * edges. Coordinates are scaled to integers, then a sweep over X applies the start and end events
 * at each X, keeps the active lines in a skip list, and diffs them against the lines active at the
 * previous X. Each difference line extends the end of an open path, open paths that touch are
 * joined, and leftover lines start new paths. Paths whose ends meet are moved to the closed list,
 * and the points are scaled back to floats.
 */
using Lornetec.PDF.Common.Primitives;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Collections;

namespace Lornetec.PDF.Compare;

public static class RectangleToOutlineConverter
{
	public static IEnumerable<Point[]> FindOutlineFromUnionOfRectangle(
		ICollection<Rectangle> rectangles,
		float scaling = 100f
		)
	{
		if (!rectangles.Any())
			return [];

		// A single rectangle skips the integer round trip, so its corners keep their exact float
		// values.
		if (rectangles.Count == 1)
			return [RectangleToPath(rectangles.First())];

		// Coordinates are multiplied by scale before conversion to int and divided by it
		// afterwards, so with the default 100 an edge at 1.25 is swept as 125 and returned as
		// 1.25. Detail finer than 1/scale does not survive the conversion.
		float scale = scaling;
		return
			FindOutlineFromUnionOfRectangleImpl(
				rectangles
					.Select(
						r => Rectangle<int>.FloatToInt(scale * AffineTransform.Identity * r)
					)
					.ToReadOnlyCollection()
			)
			.Select(
				path => path
					.Select(p => new Point(p.X / scale, p.Y / scale))
					.ToArray()
			);
	}

	static IEnumerable<LinkedList<Point<int>>> FindOutlineFromUnionOfRectangleImpl(
		ICollection<Rectangle<int>> rectangles
		)
	{
		var events = SweepeLineAlgorithm
			.GenerateEventsFromReactanglesOfSingleLayer(rectangles);

		var closedPaths = new List<LinkedList<Point<int>>>();
		var openPaths = new LinkedList<LinkedList<Point<int>>>();

		var skipListLines = new SkipList<SkipListLine>();
		List<SkipListLine> previousLines = new();
		// All events sharing an X are applied before the active lines are compared, so the outline
		// only sees the net change at that X.
		foreach(var eventsAtX in events.GroupBy(e => e.GetX()))
		{
			foreach(var sweepeEvent in eventsAtX)
			{
				sweepeEvent.Match(out var type, out var x, out var sweepeLine);
				switch (type) {
					case SweepeEventType.Start:
						skipListLines.Insert(sweepeLine);
						break;
					case SweepeEventType.End:
						skipListLines.Delete(sweepeLine);
						break;
					default:
						throw new InvalidOperationException($"unknown event type: {type}");
				}
			}
			var activeLines = SkipListLine
				.Traverse(skipListLines)
				.ToList();
			// Each difference line is stored twice: its first value maps to its second, and the
			// negated second maps back to the first. For a line (2, 5) the entries are 2→5 and
			// −5→2, so a path end at Y can find a line that either starts or ends at Y.
			var previousToCurrentLines = new Dictionary<int, int>();
			foreach (var sweepLine in SkipListLine.GetDifferenceLines(activeLines, previousLines))
			{
				var (x, y) = sweepLine;
				previousToCurrentLines[x] = y;
				previousToCurrentLines[-y] = x;
			}
			// Order matters: open paths consume matching entries first, then paths that now touch
			// are joined, and only the entries left over start new paths at this X.
			UpdateOpenPathsWithNewPreviousToCurrentLines(
				eventsAtX.Key,
				openPaths,
				closedPaths,
				previousToCurrentLines
			);
			MergeOpenPaths(openPaths, closedPaths);
			InsertNewPathsFromPrevoiousLines(eventsAtX.Key, openPaths, previousToCurrentLines);
			previousLines = activeLines;
		}

		// After the last X every path must be closed, and every closed path may contain only
		// horizontal or vertical edges, including the edge from its last point back to its first.
		Assert.That(
			!openPaths.Any(),
			$"some paths remain open!"
		);

		Assert.That(
			() => closedPaths.All(PathIsValid),
			$"path is not valid!"
		);

		return closedPaths;
	}

	public static Point[] RectangleToPath(Rectangle rectangle)
	{
		var (x0, y0, x1, y1) = rectangle;
		return [
			new Point(x1, y1),
			new Point(x0, y1),
			new Point(x0, y0),
			new Point(x1, y0)
		];
	}

	static void MergeOpenPaths(
		LinkedList<LinkedList<Point<int>>> openPaths,
		ICollection<LinkedList<Point<int>>> closedPaths
	)
	{
		if (openPaths.Count <= 1) return;

		// Maps an endpoint Y to the open-path node registered for it; a second path with an end at
		// the same Y is joined onto that node.
		var firstPointToPath = new Dictionary<int, LinkedListNode<LinkedList<Point<int>>>>();
		LinkedListNode<LinkedList<Point<int>>> next;
		for (var currentToLog = openPaths.First; currentToLog != null; currentToLog = next )
		{
			next = currentToLog.Next;
			var logToPath = currentToLog.Value;
			var y0 = logToPath.First().Y;
			var y1 = logToPath.Last().Y;

			if (firstPointToPath.TryGetValue(y0, out var pathToMerge))
			{
				Assert.That(
					currentToLog != pathToMerge,
					$"path should have been closed previously"
				);

				var pathToMergeToLog = pathToMerge.Value;

				// Both paths start at y0, so the other path's points go in front of the current
				// one. The merged path takes over the earlier node, and the current node is
				// dropped.
				if (pathToMergeToLog.First().Y == y0)
				{
					logToPath.AddRangeFirst(pathToMergeToLog);
					Assert.That(logToPath.Last().Y == y1, $"path.Last().Y == y1");
					if (!firstPointToPath.ContainsKey(y1))
					{
						firstPointToPath[y1] = pathToMerge;
					}
					openPaths.Remove(currentToLog);
					pathToMerge.Value = logToPath;
					currentToLog = pathToMerge;
				}
				else
				{
					// push logToPath to the end of pathToMergeToLog
					Assert.That(pathToMergeToLog.Last().Y == y0, $"problem merging path");
					pathToMergeToLog.AddRangeLast(logToPath);
					Assert.That(pathToMergeToLog.Last().Y == y1, $"pathToMerge.Last().Y == y1");
					if (!firstPointToPath.ContainsKey(y1))
					{
						firstPointToPath[y1] = pathToMerge;
					}

					openPaths.Remove(currentToLog);
					logToPath = pathToMergeToLog;
					currentToLog = pathToMerge;
				}
			}
			else
			{
				firstPointToPath[y0] = currentToLog;
			}

			// The current path's other end is checked as well. It is attached reversed so that the
			// ends sharing y1 meet, and the dictionary entry moves to the merged path's new outer
			// end.
			if (firstPointToPath.TryGetValue(y1, out pathToMerge) && currentToLog != pathToMerge)
			{
				var pathToMergeToLog = pathToMerge.Value;

				if (pathToMergeToLog.First().Y == y1)
				{
					pathToMergeToLog.AddRangeFirst(logToPath.Reverse());
					firstPointToPath[pathToMergeToLog.First().Y] = pathToMerge;
				}
				else
				{
					// push logToPath to the end of pathToMergeToLog
					Assert.That(pathToMergeToLog.Last().Y == y1, $"problem merging path");
					pathToMergeToLog.AddRangeLast(logToPath.Reverse());
					firstPointToPath[pathToMergeToLog.Last().Y] = pathToMerge;
				}

				openPaths.Remove(currentToLog);
				logToPath = pathToMergeToLog;
				currentToLog = pathToMerge;
			}
			else
			{
				firstPointToPath[y1] = currentToLog;
			}

			// A closed path needs at least four points; when its first and last Y match, the
			// remaining edge back to the start is horizontal.
			if (logToPath.Count >= 4)
			{
				if (logToPath.First().Y == logToPath.Last().Y)
				{
					// this path is closed
					closedPaths.Add(logToPath);
					openPaths.Remove(currentToLog);
				}
			}
		}
	}

	static void InsertNewPathsFromPrevoiousLines(
		int x,
		LinkedList<LinkedList<Point<int>>> openPaths,
		Dictionary<int, int> previousToCurrentLines
	)
	{
		// Negative keys are the mirrored copies of the same lines. Skipping them gives one
		// two-point vertical path per unmatched line at this X.
		foreach (var (start, end) in previousToCurrentLines)
		{
			if (start < 0) continue;
			LinkedList<Point<int>> newPath = new();
			newPath.AddLast(new Point<int>(x, start));
			newPath.AddLast(new Point<int>(x, end));
			openPaths.AddLast(newPath);
		}
	}

	static bool VOrH(Point<int> p0, Point<int> p1) => p0.X == p1.X || p0.Y == p1.Y;

	static bool PathIsValid(LinkedList<Point<int>> path)
	{
		if (!path.Any())
			return true;

		return path.SelectWithPrevious(VOrH).All() && VOrH(path.First(), path.Last());
	}

	static void UpdateOpenPathsWithNewPreviousToCurrentLines(
		int x,
		LinkedList<LinkedList<Point<int>>> openPaths,
		ICollection<LinkedList<Point<int>>> closedPaths,
		Dictionary<int, int> previousToCurrentLines
	)
	{
		var node = openPaths.First;
		while (node is not null)
		{
			var next = node.Next;
			var path = node.Value;

			var lastY = path.Last().Y;
			// The line is looked up first by the negated key, meaning it ends at lastY, and then
			// by the plain key. Appending (x, lastY) and then (x, endY) draws the horizontal run
			// to this X followed by the vertical line.
			var matchedY = previousToCurrentLines.GetValueOrNull(-lastY)
				?? previousToCurrentLines.GetValueOrNull(lastY);
			if (matchedY.HasValue)
			{
				var endY = matchedY.Value;
				path.AddLast(new Point<int>(x, lastY));
				path.AddLast(new Point<int>(x, endY));
				// For a line stored low-to-high, this removes both of its copies. For the line (2,
				// 5) matched from lastY = 5, keys 2 and −5 are removed, so that line can neither
				// extend another path nor start a new one.
				previousToCurrentLines.Remove(Math.Min(lastY, endY));
				previousToCurrentLines.Remove(-Math.Max(lastY, endY));

				if (path.First().Y == endY)
				{
					closedPaths.Add(path);
					openPaths.Remove(node);
					node = next;
					continue;
				}
			}

			var firstY = path.First().Y;
			// The front of the path is matched in the same way with the lookup order swapped, and
			// the points are prepended so that the path starts at (x, startY).
			matchedY = previousToCurrentLines.GetValueOrNull(firstY)
				?? previousToCurrentLines.GetValueOrNull(-firstY);
			if (matchedY.HasValue)
			{
				var startY = matchedY.Value;
				path.AddFirst(new Point<int>(x, firstY));
				path.AddFirst(new Point<int>(x, startY));
				previousToCurrentLines.Remove(Math.Min(firstY, startY));
				previousToCurrentLines.Remove(-Math.Max(firstY, startY));
			}

			node = next;
		}
	}
}
