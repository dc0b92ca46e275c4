/*
 * Holds a start point, a fixed array of connected line or Bezier segments copied at construction,
 * and a closed flag, and answers geometric questions about them. The questions are horizontal
 * line, vertical line, straight line, axis-aligned rectangle and arbitrary rectangle. Each answer
 * is computed on first access and remembered as a True/False bit pair in one of two flag fields,
 * the only fields here that change after construction. Transforms and translations build new
 * instances, which start with empty caches. Equality and hashing use the closed flag and the
 * segment sequence, and enumeration yields the segments in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Lornetec.PDF.Common.Primitives;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.PDF.Common.Drawing
{
	public partial class Subpath : IEquatable<Subpath>, IEnumerable<Segment>
	{
		/// <summary>
		/// Returned by End and by Points when there are no segments.
		/// </summary>
		private readonly Point _start;
		private readonly Segment[] _segments;
		private readonly bool _isClosed;

		/// <summary>
		/// Holds the cached True/False bits for the horizontal, vertical and straight-line queries;
		/// None means nothing has been computed yet.
		/// </summary>
		private VerticalHorizontalLineState _verticalHorizontalLineState;
		private RectangleState _rectangleState;

		public Subpath(Point start, IEnumerable<Segment> segments, bool isClosed)
		{
			_start = start;
			// Materializes the sequence once, so a lazy Select such as the one in TransformBy is
			// evaluated a single time.
			_segments = segments.ToArray();

			// The check reads _start and _segments, so it has to run after both are assigned.
			ExecutionFlags.RunDebug(AssertConsecutiveSegmentStartToEndPoints);

			_isClosed = isClosed;
		}

		/// <summary>
		/// Counts segments, not geometric length.
		/// </summary>
		public int Length => _segments.Length;

		private void AssertConsecutiveSegmentStartToEndPoints()
		{
			if (!AreAllSegmentStartToEndPointsConsecutive(_start, _segments))
			{
				throw new ArgumentException(
					"`segments` must be a list of connected segments - the end of each segment must match "
					+ "the start of the next segment, and the first segment must start at `start`.", "segments");
			}
		}

		/// <summary>
		/// Carries the expected start point forward segment by segment. An empty sequence passes.
		/// </summary>
		[ShouldExecuteOnlyInDebug]
		private static bool AreAllSegmentStartToEndPointsConsecutive(Point start, IEnumerable<Segment> segments)
		{
			var currentPoint = start;
			foreach (var segment in segments)
			{
				if (currentPoint != segment.Start)
				{
					return false;
				}
				currentPoint = segment.End;
			}
			return true;
		}

		public IReadOnlyList<Segment> Segments => _segments;

		public Point Start => _start;

		/// <summary>
		/// With no segments the subpath is a single point, so its end is its start.
		/// </summary>
		public Point End =>
			_segments.Length == 0
				? _start
				: _segments[_segments.Length - 1].End;

		public bool IsClosed => _isClosed;

		/// <summary>
		/// Enumerate all points in this subpath and the control points of its segments
		/// </summary>
		public IEnumerable<Point> Points
		{
			// Segment starts already cover every join, so the only end point yielded is the last
			// one. A segmentless subpath yields just its start.
			get
			{
				if (_segments.Length == 0)
				{
					yield return Start;
					yield break;
				}

				foreach (var segment in _segments)
				{
					yield return segment.Start;
					if (segment is Segment.Bezier bezier)
					{
						yield return bezier.StartControlPoint;
						yield return bezier.EndControlPoint;
					}
				}

				var last = _segments[_segments.Length - 1];
				// A closed subpath whose last segment returns to the first start would repeat that
				// point, so it is left out.
				if (!IsClosed || last.End != _segments[0].Start)
				{
					yield return last.End;
				}
			}
		}

		/// <summary>
		/// Bezier control points are included, so the box can be larger than the drawn curve.
		/// </summary>
		public Rectangle Bounds => Rectangle.BoundingRectangle(Points);

		/// <summary>
		/// Used both as an absolute coordinate tolerance and as a squared-distance threshold.
		/// </summary>
		private const double c_equatingPrecision = 0.000001;

		/// <summary>
		/// Compares one coordinate of every point in Points with the first point's value. Because
		/// Points yields at least the start, a segmentless subpath counts as both horizontal and
		/// vertical.
		/// </summary>
		private bool IsConstantLine(Func<Point, float> coordinateSelector)
		{
			using var enumerator = Points.GetEnumerator();
			if (!enumerator.MoveNext())
			{
				return false;
			}
			var first = coordinateSelector(enumerator.Current);
			while (enumerator.MoveNext())
			{
				var current = coordinateSelector(enumerator.Current);
				// Exact matches skip the subtraction.
				if (first.Equals(current))
				{
					continue;
				}
				if (Math.Abs(first - current) > c_equatingPrecision)
				{
					return false;
				}
			}
			return true;
		}

		private bool IsHorizontalLineCore => IsConstantLine(p => p.Y);
		private bool IsVerticalLineCore => IsConstantLine(p => p.X);

		/// <summary>
		/// The first segment fixes the line direction; each segment's control points and end
		/// must lie along it from the first start. The first segment's own control points are
		/// checked as well.
		/// </summary>
		private bool IsStraightLineCore()
		{
			using var enumerator = Segments.GetEnumerator();
			if (!enumerator.MoveNext())
			{
				return false;
			}

			var lineStart = enumerator.Current.Start;
			// The first segment's direction, normalized, defines the reference line through its
			// start.
			var lineNormal = (enumerator.Current.End - lineStart).Normalized;

			do
			{
				var segment = enumerator.Current;
				if (segment is Segment.Bezier bezier)
				{
					var toControlPoint = bezier.StartControlPoint - lineStart;
					// With a unit direction, the absolute value is the distance from the line. For
					// a line (0,0)->(10,0), the point (5,0.001) gives 0.001. That exceeds 1e-8 and
					// the relative limit of about 5e-6, so the point is rejected.
					var isToControlPointPerpendicular = Math.Abs(PerpendicularOffset(toControlPoint, lineNormal));
					// A point is rejected only when it fails both limits: an absolute floor of
					// 1e-8 and a relative one of 1e-6 times its distance from the line start.
					if (isToControlPointPerpendicular > 1e-8
						&& isToControlPointPerpendicular > c_equatingPrecision * toControlPoint.Length)
					{
						return false;
					}

					var toOtherControlPoint = bezier.EndControlPoint - lineStart;
					var isToOtherControlPointPerpendicular = Math.Abs(PerpendicularOffset(toOtherControlPoint, lineNormal));
					if (isToOtherControlPointPerpendicular > 1e-8
						&& isToOtherControlPointPerpendicular > c_equatingPrecision * toOtherControlPoint.Length)
					{
						return false;
					}
				}

				var toEnd = segment.End - lineStart;
				// As with the control-point checks, deviation on either side is rejected.
				var isToEndPerpendicular = Math.Abs(PerpendicularOffset(toEnd, lineNormal));
				if (isToEndPerpendicular > 1e-8
					&& isToEndPerpendicular > c_equatingPrecision * toEnd.Length)
				{
					return false;
				}
			} while (enumerator.MoveNext());
			return true;
		}

		/// <summary>
		/// Signed distance of offset from the line through the origin along the unit vector direction.
		/// </summary>
		private static double PerpendicularOffset(Vector offset, Vector direction) =>
			(double)offset.X * direction.Y - (double)offset.Y * direction.X;

		/// <summary>
		/// Computes the answer once, sets the matching True or False bit, and afterwards reads only
		/// the bits.
		/// </summary>
		public bool IsHorizontalLine
		{
			get
			{
				if ((_verticalHorizontalLineState & (VerticalHorizontalLineState.IsHorizontalLineTrue | VerticalHorizontalLineState.IsHorizontalLineFalse)) == VerticalHorizontalLineState.None)
				{
					if (IsHorizontalLineCore)
					{
						_verticalHorizontalLineState |= VerticalHorizontalLineState.IsHorizontalLineTrue;
						return true;
					}
					_verticalHorizontalLineState |= VerticalHorizontalLineState.IsHorizontalLineFalse;
					return false;
				}
				return (_verticalHorizontalLineState & VerticalHorizontalLineState.IsHorizontalLineTrue) != VerticalHorizontalLineState.None;
			}
		}

		public bool IsVerticalLine
		{
			get
			{
				if ((_verticalHorizontalLineState & (VerticalHorizontalLineState.IsVerticalLineTrue | VerticalHorizontalLineState.IsVerticalLineFalse)) == VerticalHorizontalLineState.None)
				{
					if (IsVerticalLineCore)
					{
						_verticalHorizontalLineState |= VerticalHorizontalLineState.IsVerticalLineTrue;
						return true;
					}
					_verticalHorizontalLineState |= VerticalHorizontalLineState.IsVerticalLineFalse;
					return false;
				}
				return (_verticalHorizontalLineState & VerticalHorizontalLineState.IsVerticalLineTrue) != VerticalHorizontalLineState.None;
			}
		}

		public bool IsStraightLine
		{
			get
			{
				if ((_verticalHorizontalLineState & (VerticalHorizontalLineState.IsStraightLineTrue | VerticalHorizontalLineState.IsStraightLineFalse)) == VerticalHorizontalLineState.None)
				{
					// Only consults horizontal or vertical results already cached as true. It does
					// not compute them, so otherwise IsStraightLineCore decides, and that returns
					// false for a segmentless subpath.
					if ((_verticalHorizontalLineState & VerticalHorizontalLineState.IsHorizontalLineTrue) != VerticalHorizontalLineState.None
						|| (_verticalHorizontalLineState & VerticalHorizontalLineState.IsVerticalLineTrue) != VerticalHorizontalLineState.None
						|| IsStraightLineCore())
					{
						_verticalHorizontalLineState |= VerticalHorizontalLineState.IsStraightLineTrue;
						return true;
					}
					_verticalHorizontalLineState |= VerticalHorizontalLineState.IsStraightLineFalse;
					return false;
				}
				return (_verticalHorizontalLineState & VerticalHorizontalLineState.IsStraightLineTrue) != VerticalHorizontalLineState.None;
			}
		}

		#region Is {Axis-Aligned,Arbitrary} Rectangle

		/// <summary>
		/// Only Line segments are tested. Any other segment kind, and an empty subpath, passes.
		/// </summary>
		private bool AreAllSegmentsAxisAligned()
		{
			foreach (var segment in this)
			{
				if (segment is Segment.Line line
					&& !line.IsHorizontal && !line.IsVertical)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// The squared distance is compared with 1e-6, so points closer than 0.001 count as
		/// coincident.
		/// </summary>
		private static bool IsConsideredZeroVector(Point first, Point last) =>
			first.SquaredDistanceTo(last) < c_equatingPrecision;

		private static bool IsZeroVector(Segment segment) => IsConsideredZeroVector(segment.Start, segment.End);

		/// <summary>
		/// Requires joins within tolerance, then three or four non-degenerate sides that each move
		/// along exactly one axis and alternate between X and Y.
		/// </summary>
		private bool IsRectangleAxisAligned()
		{
			foreach (var (current, next) in _segments.SelectPairwise())
			{
				if (!IsConsideredZeroVector(current.End, next.Start))
				{
					return false;
				}
			}

			// Near-zero segments are dropped before counting, so a tiny extra segment does not
			// disqualify a rectangle.
			var segments = _segments
				.Where(s => !IsZeroVector(s))
				.ToArray();

			// Three sides are allowed only on a closed subpath, where closing supplies the fourth.
			if (segments.Length > 4 || segments.Length < 3)
			{
				return false;
			}

			if (segments.Length == 3 && !IsClosed)
			{
				return false;
			}

			using var e = ((IEnumerable<Segment>)segments).GetEnumerator();

			e.MoveNext();

			var segment = e.Current;
			// Here "horizontal" means the X coordinate changes by more than the tolerance. A side
			// that moves in both X and Y, or in neither, fails the next test.
			var currentHorizontal = Math.Abs(segment.Start.X - segment.End.X) > c_equatingPrecision;
			var currentVertical = Math.Abs(segment.Start.Y - segment.End.Y) > c_equatingPrecision;
			if (currentHorizontal == currentVertical)
			{
				return false;
			}
			while (e.MoveNext())
			{
				var previousHorizontal = currentHorizontal;

				segment = e.Current;
				currentHorizontal = Math.Abs(segment.Start.X - segment.End.X) > c_equatingPrecision;
				currentVertical = Math.Abs(segment.Start.Y - segment.End.Y) > c_equatingPrecision;
				if (currentHorizontal == currentVertical)
				{
					return false;
				}

				// Two consecutive sides along the same axis, such as two X moves in a row, are
				// rejected.
				if (currentHorizontal == previousHorizontal)
				{
					return false;
				}
			}
			// Four sides must end within 0.001 of the start. For three sides, take
			// (0,0)->(4,0)->(4,3)->(0,3): the last side moves in X, so its end X of 0 must match
			// the start X of 0.
			if (segments.Length == 4 && !IsConsideredZeroVector(segments[3].End, segments[0].Start))
			{
				return false;
			}
			// With three sides the implied closing edge must be perpendicular to the last side.
			if (segments.Length == 3 && Math.Abs(currentHorizontal
				? segments[2].End.X - segments[0].Start.X
				: segments[2].End.Y - segments[0].Start.Y) > c_equatingPrecision)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Works on raw segments, with no zero-length filtering. It requires each consecutive pair
		/// of directions to be perpendicular within 1e-6 on the dot product.
		/// </summary>
		private bool IsArbitraryRectangleCore()
		{
			if (_segments.Length > 4 || _segments.Length < 3)
			{
				return false;
			}

			if (_segments.Length == 3 && !IsClosed)
			{
				return false;
			}

			using var eh = ((IEnumerable<Segment>)_segments).GetEnumerator();

			eh.MoveNext();

			var firstSegment = eh.Current;
			var segment = firstSegment;
			// Only the first segment is tested for near-zero length.
			if (segment.Start.SquaredDistanceTo(segment.End) < c_equatingPrecision)
			{
				return false; // there's a zero-length segment (<c_equatingPrecision)
			}
			
			var previousDirection = (segment.End - segment.Start).Normalized;
			while (eh.MoveNext())
			{
				var direction = previousDirection;
				segment = eh.Current;
				// Unit directions (1,0) then (0,1) give a dot product of 0 and pass. Directions
				// (1,0) then (0.6,0.8) give 0.6 and are rejected.
				previousDirection = (segment.End - segment.Start).Normalized;

				// Any segment not perpendicular to the previous one is rejected, including one
				// turning back onto the previous line.
				if (Math.Abs(previousDirection.Dot(direction)) > c_equatingPrecision)
				{
					return false; // two consecutive lines parallel => not a rectangle
				}
			}

			// With three sides the fourth is the implied closing edge from the last end back to
			// the first start, which must be perpendicular to the last side.
			if (_segments.Length == 3)
			{
				var currentDirection = previousDirection;
				// The direction of the implied closing edge, from the last end back to the first
				// start.
				previousDirection = (firstSegment.Start - segment.End).Normalized;
				if (Math.Abs(previousDirection.Dot(currentDirection)) > c_equatingPrecision)
				{
					return false; // last and first lines parallel => not a rectangle
				}
			}
			else
			{
				// With four sides, closure is judged by the last end landing within 0.001 of the
				// first start.
				if (segment.End.SquaredDistanceTo(firstSegment.Start) > c_equatingPrecision)
				{
					return false; // last and first points are too far away from each other => not a rectangle
				}
			}
			return true;
		}

		/// <summary>
		/// Not cached; recomputed on each access.
		/// </summary>
		public bool AllSegmentsAreAxisAligned => AreAllSegmentsAxisAligned();

		public bool IsAxisAlignedRectangle
		{
			get
			{
				// Uses the same compute-once pattern as the line queries, with bits kept in
				// _rectangleState.
				if ((_rectangleState & (RectangleState.IsAxisAlignedRectangleTrue | RectangleState.IsAxisAlignedRectangleFalse)) == RectangleState.None)
				{
					if (IsRectangleAxisAligned())
					{
						_rectangleState |= RectangleState.IsAxisAlignedRectangleTrue;
						return true;
					}
					_rectangleState |= RectangleState.IsAxisAlignedRectangleFalse;
					return false;
				}
				return (_rectangleState & RectangleState.IsAxisAlignedRectangleTrue) != RectangleState.None;
			}
		}

		public bool IsArbitraryRectangle
		{
			get
			{
				if ((_rectangleState & (RectangleState.IsArbitraryRectangleTrue | RectangleState.IsArbitraryRectangleFalse)) == RectangleState.None)
				{
					// A cached axis-aligned true implies an arbitrary rectangle, so the core check
					// is skipped.
					if ((_rectangleState & RectangleState.IsAxisAlignedRectangleTrue) != RectangleState.None
						|| IsArbitraryRectangleCore())
					{
						_rectangleState |= RectangleState.IsArbitraryRectangleTrue;
						return true;
					}
					_rectangleState |= RectangleState.IsArbitraryRectangleFalse;
					return false;
				}
				return (_rectangleState & RectangleState.IsArbitraryRectangleTrue) != RectangleState.None;
			}
		}

		#endregion

		/// <summary>
		/// Get a new Subpath with each point multiplied by the transformation matrix
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Subpath TransformBy(AffineTransform transform) =>
			new Subpath(transform * Start, Segments.Select(segment => segment.TransformBy(transform)), IsClosed);

		/// <summary>
		/// Translate all points in this subpath and its segments by a specified vector offset
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Subpath TranslateBy(Vector offset) =>
			new Subpath(offset + Start, Segments.Select(segment => segment.TranslateBy(offset)), IsClosed);

		/// <summary>
		/// The results go through the constructor, including its connectivity check, and carry no
		/// cached flags.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static Subpath operator *(AffineTransform transform, Subpath subpath) => subpath.TransformBy(transform);

		/// <summary>
		/// Translate all points in a subpath and its segments by an offset vector
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static Subpath operator +(Vector offset, Subpath subpath) => subpath.TranslateBy(offset);

		/// <summary>
		/// Translate all points in a subpath and its segments by an offset vector
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static Subpath operator +(Subpath subpath, Vector offset) => subpath.TranslateBy(offset);

		/// <summary>
		/// Compares the closed flag and the segments element by element using Segment equality.
		/// </summary>
		public bool Equals(Subpath? other)
		{
			if (other is null)
			{
				return false;
			}
			if (ReferenceEquals(this, other))
			{
				return true;
			}
			return _isClosed == other._isClosed && _segments.SequenceEqual(other._segments);
		}

		public override bool Equals(object? obj)
		{
			if (obj is null)
			{
				return false;
			}
			if (ReferenceEquals(this, obj))
			{
				return true;
			}
			// Requires the exact runtime type, so a subclass instance never equals a base
			// instance.
			if (obj.GetType() != GetType())
			{
				return false;
			}
			return Equals((Subpath)obj);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// Uses the same fields as Equals, so equal subpaths hash alike. The unchecked
				// block lets the multiplication wrap on overflow.
				return (_segments.SequenceHash() * 397) ^ _isClosed.GetHashCode();
			}
		}

		public static bool operator ==(Subpath? left, Subpath? right)
		{
			// The static object.Equals handles null on either side before calling the overridden
			// Equals.
			return Equals(left, right);
		}

		public static bool operator !=(Subpath? left, Subpath? right)
		{
			return !Equals(left, right);
		}

		/// <summary>
		/// Exposes the stored array's own enumerator, so foreach over a Subpath visits the segments
		/// in order.
		/// </summary>
		public IEnumerator<Segment> GetEnumerator() => ((IEnumerable<Segment>)_segments).GetEnumerator();
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
