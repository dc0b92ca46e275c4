using Lornetec.PDF.Common.Primitives;
using Lornetec.Utilities.NetStandard.Collections;

namespace Lornetec.PDF.Compare;

/// <summary>
/// Whether a sweep event adds a rectangle's vertical line to the active set or removes it.
/// </summary>
internal enum SweepeEventType
{
	Start,
	End
}

/// <summary>
/// A vertical line at one x: the rectangle's left edge (Start) or right edge (End).
/// </summary>
internal readonly struct SweepeEvent
{
	private readonly SweepeEventType _type;
	private readonly int _x;
	private readonly SkipListLine _line;

	public SweepeEvent(SweepeEventType type, int x, SkipListLine line)
	{
		_type = type;
		_x = x;
		_line = line;
	}

	public int GetX() => _x;

	public void Match(out SweepeEventType type, out int x, out SkipListLine line)
	{
		type = _type;
		x = _x;
		line = _line;
	}
}

/// <summary>
/// The y-interval of one rectangle's vertical edge, kept in the sweep's active set. The rectangle's
/// ordinal keeps two rectangles with the same y-interval apart in the set, so ending one of them
/// leaves the other active.
/// </summary>
internal readonly struct SkipListLine : IComparable<SkipListLine>
{
	public int Start { get; }

	public int End { get; }

	private readonly int _ordinal;

	public SkipListLine(int start, int end, int ordinal = 0)
	{
		Start = start;
		End = end;
		_ordinal = ordinal;
	}

	public void Deconstruct(out int start, out int end)
	{
		start = Start;
		end = End;
	}

	/// <summary>
	/// Orders by Start, then End, then the rectangle's ordinal.
	/// </summary>
	public int CompareTo(SkipListLine other)
	{
		var result = Start.CompareTo(other.Start);
		if (result != 0) return result;
		result = End.CompareTo(other.End);
		return result != 0 ? result : _ordinal.CompareTo(other._ordinal);
	}

	/// <summary>
	/// The union of the active lines, in ascending order; lines that overlap or touch merge into
	/// one, so [0,3] and [3,5] give [0,5].
	/// </summary>
	public static IEnumerable<SkipListLine> Traverse(SkipList<SkipListLine> lines)
	{
		using var enumerator = lines.Keys.GetEnumerator();
		if (!enumerator.MoveNext()) yield break;

		var (start, end) = enumerator.Current;
		while (enumerator.MoveNext())
		{
			var (nextStart, nextEnd) = enumerator.Current;
			if (nextStart <= end)
			{
				end = Math.Max(end, nextEnd);
			}
			else
			{
				yield return new SkipListLine(start, end);
				(start, end) = (nextStart, nextEnd);
			}
		}

		yield return new SkipListLine(start, end);
	}

	/// <summary>
	/// The parts of y covered by exactly one of the two unions: where the outline crosses this x.
	/// </summary>
	public static IEnumerable<SkipListLine> GetDifferenceLines(
		ICollection<SkipListLine> current,
		ICollection<SkipListLine> previous)
	{
		return Interval
			.SymmetricDifference(
				current.Select(line => new Interval(line.Start, line.End)).ToList(),
				previous.Select(line => new Interval(line.Start, line.End)).ToList())
			.Select(interval => new SkipListLine(interval.Start, interval.End));
	}
}

/// <summary>
/// Turns rectangles into the sweep events of a left-to-right sweep over x.
/// </summary>
internal static class SweepeLineAlgorithm
{
	/// <summary>
	/// Two events per rectangle, a Start at its left and an End at its right, both carrying the
	/// rectangle's y-interval; sorted by x. Negative left and top are clamped to 0, and rectangles
	/// left with no area give no events.
	/// </summary>
	public static IEnumerable<SweepeEvent> GenerateEventsFromReactanglesOfSingleLayer(
		ICollection<Rectangle<int>> rectangles)
	{
		var events = new List<SweepeEvent>(rectangles.Count * 2);
		var ordinal = 0;
		foreach (var (left, right, top, bottom) in rectangles)
		{
			var clampedLeft = Math.Max(left, 0);
			var clampedTop = Math.Max(top, 0);
			if (clampedLeft >= right || clampedTop >= bottom) continue;

			var line = new SkipListLine(clampedTop, bottom, ordinal++);
			events.Add(new SweepeEvent(SweepeEventType.Start, clampedLeft, line));
			events.Add(new SweepeEvent(SweepeEventType.End, right, line));
		}

		return events.OrderBy(e => e.GetX()).ToList();
	}
}
