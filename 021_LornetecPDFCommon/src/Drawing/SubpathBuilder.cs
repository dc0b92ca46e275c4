/*
 * Builds subpaths step by step: each Line or Bezier call returns a new builder whose segment
 * starts at the current point and whose sequence is the previous one with that segment added.
 * Finish turns the accumulated segments into a Subpath, and static helpers create rectangles,
 * single lines, polylines and polygons directly.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Lornetec.PDF.Common.Primitives;
using Lornetec.Utilities.NetStandard.DataStructures;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.PDF.Common.Drawing
{
	public class SubpathBuilder
	{
		private readonly Point _subpathStart;
		private readonly Point _currentPoint;
		/// <summary>
		/// Takes its value from ImmutableSequence.Add on the previous builder's sequence. It is
		/// passed to Subpath in Finish, which copies it into an array.
		/// </summary>
		private readonly ImmutableSequence<Segment> _segments;

		public Point StartPoint => _subpathStart;
		public Point CurrentPoint => _currentPoint;

		public IReadOnlyList<Segment> Segments => _segments;

		private SubpathBuilder(Point startPoint)
		{
			_subpathStart = startPoint;
			_currentPoint = startPoint;
			_segments = new ImmutableSequence<Segment>();
		}

		/// <summary>
		/// The new builder keeps the original start and moves the current point to the segment's
		/// end.
		/// </summary>
		private SubpathBuilder(SubpathBuilder previousSubpathBuilder, Segment nextSegment)
		{
			_subpathStart = previousSubpathBuilder.StartPoint;
			_currentPoint = nextSegment.End;

			// Line and Bezier always build the segment from CurrentPoint, so this holds for every
			// builder made through them.
			Assert.That(nextSegment.Start == previousSubpathBuilder.CurrentPoint, $"{nameof(nextSegment)}.Start == {nameof(previousSubpathBuilder)}.{nameof(CurrentPoint)}");

			_segments = previousSubpathBuilder._segments.Add(nextSegment);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static SubpathBuilder StartAt(Point startPoint) => new SubpathBuilder(startPoint);

		/// <summary>
		/// Goes counter-clockwise from the bottom-left corner with four explicit sides, the last
		/// returning to the start.
		/// </summary>
		public static Subpath CreateRectangle(Rectangle rectangle)
		{
			return new Subpath(rectangle.BottomLeftCorner, new[]
			{
				new Segment.Line(rectangle.BottomLeftCorner, rectangle.BottomRightCorner),
				new Segment.Line(rectangle.BottomRightCorner, rectangle.TopRightCorner),
				new Segment.Line(rectangle.TopRightCorner, rectangle.TopLeftCorner),
				new Segment.Line(rectangle.TopLeftCorner, rectangle.BottomLeftCorner),
			}, isClosed: true);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static Subpath CreateLine(Point start, Point end)
		{
			return new Subpath(start, new[]
			{
				new Segment.Line(start, end),
			}, isClosed: false);
		}

		/// <summary>
		/// The start point comes from ExtractFirstOrDefault, and SelectWithPrevious pairs the
		/// points into line segments.
		/// </summary>
		public static Subpath CreateLineThroughPoints(IEnumerable<Point> points)
		{
			var segments = points
				.ExtractFirstOrDefault(out var start)
				.SelectWithPrevious((previous, current) => new Segment.Line(previous, current));
			return new Subpath(start, segments, false);
		}

		/// <summary>
		/// Identical segments to CreateLineThroughPoints, but marked closed; no explicit closing
		/// segment is added.
		/// </summary>
		public static Subpath CreatePolygonThroughPoints(IEnumerable<Point> points)
		{
			var segments = points
				.ExtractFirstOrDefault(out var start)
				.SelectWithPrevious((previous, current) => new Segment.Line(previous, current));
			return new Subpath(start, segments, true);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public SubpathBuilder Line(Point moveTo) => new SubpathBuilder(this, new Segment.Line(CurrentPoint, moveTo));

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public SubpathBuilder Line(Vector moveBy) => Line(CurrentPoint + moveBy);

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public SubpathBuilder Bezier(Point startControlPoint, Point endControlPoint, Point moveTo) => new SubpathBuilder(this, new Segment.Bezier(CurrentPoint, startControlPoint, endControlPoint, moveTo));

		/// <summary>
		/// The closeSubpath flag only marks the result closed; no segment back to StartPoint is
		/// appended.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Subpath Finish(bool closeSubpath) => new Subpath(StartPoint, _segments, closeSubpath);
	}
}
