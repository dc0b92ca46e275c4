/*
 * Builds one subpath segment by segment and then packages it as a Subpath. StartAt sets the start
 * and current points to the same point. Each Line or Bezier call adds a segment that begins at the
 * current point and then moves the current point to the segment's end, so the segments chain end
 * to start. Finish passes the Segments list object itself to Subpath, and ResetTo clears that same
 * list when the builder is reused.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using Lornetec.PDF.Common.Primitives;

namespace Lornetec.PDF.Common.Drawing;

public class MutableSubpathBuilder
{
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static MutableSubpathBuilder StartAt(Point startPoint) => new MutableSubpathBuilder(startPoint);

    public Point StartPoint
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private set;
    }

    public Point CurrentPoint
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private set;
    }

    public List<Segment> Segments
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get;
    }


    private MutableSubpathBuilder(Point startPoint)
    {
        StartPoint = startPoint;
        CurrentPoint = startPoint;
        Segments = new List<Segment>();
    }


    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void ResetTo(Point startPoint)
    {
        // Segments has no setter, so the existing list is cleared in place instead of being
        // replaced.
        Segments.Clear();
        StartPoint = startPoint;
        CurrentPoint = startPoint;
    }


    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Line(Point moveTo)
    {
        // The segment has to read CurrentPoint before the next line moves it, so that it begins
        // where the previous segment ended.
        Segments.Add(new Segment.Line(CurrentPoint, moveTo));
        CurrentPoint = moveTo;
    }


    /// <summary>
    /// This is the relative form: with CurrentPoint at (2,3) and moveBy (4,-1), the line ends at
    /// (6,2).
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Line(Vector moveBy) => Line(CurrentPoint + moveBy);


    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Bezier(Point startControlPoint, Point endControlPoint, Point moveTo)
    {
        Segments.Add(new Segment.Bezier(CurrentPoint, startControlPoint, endControlPoint, moveTo));
        CurrentPoint = moveTo;
    }


    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Subpath Finish(bool closeSubpath) => new Subpath(StartPoint, Segments, closeSubpath);
}
