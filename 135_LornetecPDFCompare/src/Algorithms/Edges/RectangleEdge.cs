namespace Lornetec.PDF.Compare.Algorithms.Edges;

using System;
using System.Collections.Generic;
using Lornetec.PDF.Common.Primitives;
using Lornetec.PDF.Compare.Algorithms.Boundaries;
using Lornetec.PDF.Compare.Algorithms.Intervals;

/// <summary>
/// A flattened <see cref="Lornetec.PDF.Common.Primitives.Rectangle{T}"/>, augmented to contain
/// information about whether the original rectangle's edge was the geometric left- or right-side.
/// </summary>
internal readonly struct RectangleEdge
{
    /// <summary>
    /// <para>The classification of this edge: either the left or the right side of the original
    /// rectangle.</para>
    /// </summary>
    private readonly BoundaryKind kind;


    /// <summary>
    /// <para>The value at the edge of the
    /// <see cref="Lornetec.PDF.Common.Primitives.Rectangle{T}"/>.</para>
    /// </summary>
    private readonly int position;


    /// <summary>
    /// <para>The range of the edge that spans the original
    /// <see cref="Lornetec.PDF.Common.Primitives.Rectangle{T}"/>.</para>
    /// </summary>
    private readonly Interval span;


    /// <summary>
    /// <para>The classification of this edge: either the left or the right side of the original
    /// <see cref="Lornetec.PDF.Common.Primitives.Rectangle{T}"/>.</para>
    /// </summary>
    public BoundaryKind Kind => this.kind;


    /// <summary>
    /// <para>The value at the edge of the
    /// <see cref="Lornetec.PDF.Common.Primitives.Rectangle{T}"/>.</para>
    /// </summary>
    public int Position => this.position;


    /// <summary>
    /// <para>The range of the edge that spans the original
    /// <see cref="Lornetec.PDF.Common.Primitives.Rectangle{T}"/>.</para>
    /// </summary>
    public Interval Span => this.span;


    /// <param name="kind"><para>The classification of this edge: either the left or the right side of
    /// the original <see cref="Lornetec.PDF.Common.Primitives.Rectangle{T}"/>.</para></param>
    /// <param name="position"><para>The value at the edge of the
    /// <see cref="Lornetec.PDF.Common.Primitives.Rectangle{T}"/>.</para></param>
    /// <param name="spanStart"><para>The start of the range of the edge that spans the original
    /// <see cref="Lornetec.PDF.Common.Primitives.Rectangle{T}"/>.</para>
    /// </param>
    /// <param name="spanEnd"><para>The end of the range of the edge that spans the original
    /// <see cref="Lornetec.PDF.Common.Primitives.Rectangle{T}"/>.</para>
    /// </param>
    private RectangleEdge(BoundaryKind kind, int position, int spanStart, int spanEnd)
    {
        this.kind = kind;
        this.position = position;
        this.span = new(spanStart, spanEnd);
    }

    /// <summary>
    /// <para>Extract the parts of this edge.</para>
    /// </summary>
    /// <param name="kind">The classification of this edge: either the left or the right side of the
    /// original <see cref="Lornetec.PDF.Common.Primitives.Rectangle{T}"/>.</param>
    /// <param name="position">The value at the edge of the
    /// <see cref="Lornetec.PDF.Common.Primitives.Rectangle{T}"/>.</param>
    /// <param name="span">The range of the edge that spans the original
    /// <see cref="Lornetec.PDF.Common.Primitives.Rectangle{T}"/>.</param>
    public void Deconstruct(
        out BoundaryKind kind,
        out int position,
        out Interval span)
    {
        kind = this.Kind;
        position = this.Position;
        span = this.Span;
    }


    /// <summary>
    /// <para>Splits the provided <see cref="Lornetec.PDF.Common.Primitives.Rectangle{T}"/> into
    /// <see cref="RectangleEdge"/> representatives of its edges, assuming that the coordinate
    /// space's origin is the upper-left corner of the display (top proceeds down, left proceeds
    /// right).</para>
    /// </summary>
    /// <param name="rectangles">The set of rectangles whose edges are to be processed.</param>
    /// <remarks><para>Negative left and top values are clamped to 0, and rectangles of zero area
    /// are discarded. This only splits rectangles into edges along the x axis.</para>
    /// <para>The <see cref="RectangleEdge"/> values are sorted by ascending
    /// <see cref="Position"/>.</para></remarks>
    /// <returns>The edges of the non-zero area
    /// <see cref="Lornetec.PDF.Common.Primitives.Rectangle{T}"/> values.</returns>
    public static IEnumerable<RectangleEdge> FromRectangles(
        ICollection<Lornetec.PDF.Common.Primitives.Rectangle<int>> rectangles)
    {
        // The capacity is only a first guess. Each kept rectangle adds two edges, so the list can
        // grow past it.
        List<RectangleEdge> edges = new(rectangles.Count);

        foreach (Lornetec.PDF.Common.Primitives.Rectangle<int> rectangle
            in rectangles)
        {
            (
                int left,
                int right,
                int top,
                int bottom
            ) = rectangle;

            // Only left and top are clamped. A right or bottom that is negative fails the area
            // test below and the rectangle is dropped.
            int clampedLeft = Math.Max(left, 0);
            int clampedTop = Math.Max(top, 0);

            // Skip rectangles of zero-area as they cannot participate in further algorithms.
            if (clampedLeft >= right || clampedTop >= bottom)
            {
                continue;
            }

            // Both edges share the same vertical span, clamped top through bottom, and the area
            // test guarantees top < bottom, so the Interval precondition holds.
            edges.Add(new(
                BoundaryKind.Left,
                clampedLeft,
                clampedTop,
                bottom));
            edges.Add(new(
                BoundaryKind.Right,
                right,
                clampedTop,
                bottom));
        }

        // The sort compares only Position. A left and a right edge at the same x have no
        // guaranteed relative order, because List.Sort is not stable.
        edges.Sort(static (first, second) => first.Position.CompareTo(second.Position));

        // The result is a fully built list, so enumerating it repeatedly does not split the
        // rectangles again.
        return edges;
    }
}
