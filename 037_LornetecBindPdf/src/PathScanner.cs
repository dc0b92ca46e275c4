/*
 * Walks a content stream once, keeping a q/Q stack of graphics states (CTM, paint settings, clip
 * box) and building the current path in device space, and returns what gets drawn as a list of
 * events. Path-building ops collect subpaths. A painting op that follows path-building ops, or an
 * n that concludes a clip, emits a Paint event holding a copy of those subpaths, the index of the
 * first path op and the clip op index, then clears the path. sh and Do emit Shading and XObject
 * events with the state in force. Curves are flattened as they are read, so every subpath is a
 * polygon.
 */
using Clipper2Lib;
using Lornetec.PDF.Qpdf;

namespace Lornetec.Bind.Pdf;

internal static class PathScanner
{
    public static List<ContentEvent> Scan(IReadOnlyList<ContentOp> ops, Affine baseCtm, QPdfDict? resources, PaintState? inherited = null)
    {
        List<ContentEvent> R = [];
        Stack<GS> gs = new();
        // When no paint state is passed in, the walk starts from PaintState.Initial.
        GS cur = new() { Ctm = baseCtm, Paint = inherited ?? PaintState.Initial };
        List<Subpath> subpaths = [];
        PathD? open = null;
        // Index of the most recent path-building op before the one being handled, because it is
        // updated only after the switch. Close stores it as the subpath's last op.
        int blockStart = -1;
        // Index of the m that opened the current subpath, or of the subpath being reopened.
        int openStart = -1;
        int paintStart = -1;   // first path-building op since the last path-painting op
        // Index of the last W or W* since the previous painting op, or null if none.
        int? clipAt = null;

        void Close(bool closed)
        {
            if (open is null)
            {
                return;
            }
            subpaths.Add(new(open, closed, openStart, blockStart));
            open = null;
        }

        void NotePath(int i)
        {
            if (paintStart < 0)
            {
                paintStart = i;
            }
        }

        PointD T(double x, double y)
        {
            var (px, py) = cur.Ctm.Apply(x, y);
            return new PointD(px, py);
        }

        (double x, double y) current = default;

        for (var i = 0; i < ops.Count; i++)
        {
            ContentOp o = ops[i];
            switch (o.Name)
            {
                case "q":
                    // Every later change assigns a new value to a field of cur, so a pushed clone
                    // is not altered afterwards. An unmatched Q with an empty stack is ignored.
                    gs.Push(cur.Clone());
                    break;
                case "Q":
                    if (gs.Count > 0)
                    {
                        cur = gs.Pop();
                    }
                    break;
                case "cm" when o.Operands.Count == 6:
                    // Folds the operand matrix into the CTM. Points added from here on are mapped
                    // through the combined matrix, while points already stored keep their earlier
                    // mapping.
                    cur.Ctm = Affine.Of(o).Then(cur.Ctm);
                    break;
                case "w" when o.Operands.Count == 1:
                    cur.Paint = cur.Paint with { LineWidth = o.Num(0) };
                    break;
                case "j" when o.Operands.Count == 1:
                    cur.Paint = cur.Paint with { LineJoin = (int)o.Num(0) };
                    break;
                case "M" when o.Operands.Count == 1:
                    cur.Paint = cur.Paint with { MiterLimit = o.Num(0) };
                    break;
                case "gs" when o.Operands.Count == 1:
                    // A missing resource dictionary or ExtGState name gives null, and ExtGState
                    // then returns the paint state unchanged.
                    cur.Paint = ExtGState(cur.Paint, resources?.GetValueOrDefault<QPdfDict>("/ExtGState")?.GetValueOrDefault<QPdfDict>(o.Operands[0].Text));
                    break;

                case "cs" or "CS" when o.Operands.Count == 1:
                {
                    var pattern = ColourIsPattern(o.Operands[0].Text, resources);
                    cur.Paint = o.Name == "cs" ? cur.Paint with { FillPattern = pattern } : cur.Paint with { StrokePattern = pattern };
                    break;
                }
                case "scn" or "SCN":
                {
                    // The pattern form of scn and SCN ends with a pattern name. Numeric operands
                    // only give false.
                    var pattern = o.Operands.Count > 0 && o.Operands[^1].Kind == OperandKind.Name;
                    cur.Paint = o.Name == "scn" ? cur.Paint with { FillPattern = pattern } : cur.Paint with { StrokePattern = pattern };
                    break;
                }
                case "rg" or "g" or "k":
                    cur.Paint = cur.Paint with { FillPattern = false };
                    break;
                case "RG" or "G" or "K":
                    cur.Paint = cur.Paint with { StrokePattern = false };
                    break;

                case "m" when o.Operands.Count == 2:
                    Close(false);
                    NotePath(i);
                    open = new PathD { T(o.Num(0), o.Num(1)) };
                    openStart = i;
                    current = (o.Num(0), o.Num(1));
                    break;
                // This case has to run before the segment cases, which need an open path. It
                // handles l, c, v or y right after h or re.
                case "l" or "c" or "v" or "y" when open is null && subpaths.Count > 0 && subpaths[^1].Closed:
                {
                    // A segment after a closed subpath reopens it, and the op is read again.
                    var last = subpaths[^1];
                    subpaths.RemoveAt(subpaths.Count - 1);
                    // The first point is appended so the reopened path runs back to its start
                    // before the new segment. For example, a reopened re rectangle becomes five
                    // points.
                    open = [.. last.Points, last.Points[0]];
                    openStart = last.FirstOp;
                    // With the loop's i++ the same op is read again. open is now set, so it falls
                    // through to the ordinary segment case.
                    i--;
                    break;
                }
                case "l" when o.Operands.Count == 2 && open is not null:
                    open.Add(T(o.Num(0), o.Num(1)));
                    current = (o.Num(0), o.Num(1));
                    break;
                case "h" when open is not null:
                {
                    var start = open[0];
                    Close(true);
                    // h moves the current point back to the subpath start. That start is stored in
                    // device space, so it is mapped back to user space.
                    current = InvSrc(cur.Ctm, start);
                    break;
                }
                case "c" when o.Operands.Count == 6 && open is not null:
                    Bez(open, cur.Ctm, current, (o.Num(0), o.Num(1)), (o.Num(2), o.Num(3)), (o.Num(4), o.Num(5)));
                    current = (o.Num(4), o.Num(5));
                    break;
                case "v" when o.Operands.Count == 4 && open is not null:
                    // For v the first control point coincides with the current point. For y the
                    // second coincides with the end point.
                    Bez(open, cur.Ctm, current, current, (o.Num(0), o.Num(1)), (o.Num(2), o.Num(3)));
                    current = (o.Num(2), o.Num(3));
                    break;
                case "y" when o.Operands.Count == 4 && open is not null:
                    Bez(open, cur.Ctm, current, (o.Num(0), o.Num(1)), (o.Num(2), o.Num(3)), (o.Num(2), o.Num(3)));
                    current = (o.Num(2), o.Num(3));
                    break;
                case "re" when o.Operands.Count == 4:
                {
                    Close(false);
                    NotePath(i);
                    var x = o.Num(0);
                    var y = o.Num(1);
                    var w = o.Num(2);
                    var hgt = o.Num(3);
                    // A rectangle is a closed subpath by itself, and its first and last op are
                    // both the re.
                    subpaths.Add(new Subpath(new PathD { T(x, y), T(x + w, y), T(x + w, y + hgt), T(x, y + hgt) }, true, i, i));
                    current = (x, y);
                    break;
                }
                case "W*" or "W":
                    clipAt = i;
                    break;
                case "f" or "F" or "f*" or "B" or "B*" or "b" or "b*" or "S" or "s" or "n":
                {
                    // Only s, b and b* close the open subpath. The other painting ops keep it
                    // open.
                    Close(o.Name is "s" or "b" or "b*");
                    // A painting op with no path-building op since the last one emits nothing but
                    // still resets the state below.
                    if (paintStart >= 0)
                    {
                        if (clipAt.HasValue)
                        {
                            // The clip is approximated by the bounding box of all subpaths,
                            // intersected with any clip already in force.
                            cur.Clip = Intersect(cur.Clip, Bounds(subpaths));
                        }

                        // `n` ends a path too (it is how a W clip and a W* clip are concluded), so it has to
                        // reset the walk -- otherwise subpaths and the block-start index run on across a pair
                        // of clips and the next fill reports a block that spans both.  `n` emits an event only
                        // when it concludes a clip.
                        if (o.Name != "n" || clipAt.HasValue)
                        {
                            // The subpaths are copied because the list is cleared right after.
                            R.Add(new ContentEvent.Paint(i, cur.Ctm, paintStart, subpaths.ToList(), cur.Paint, clipAt));
                        }
                    }

                    subpaths.Clear();
                    paintStart = -1;
                    clipAt = null;
                    break;
                }
                case "sh":
                    // A shading carries the current clip box rather than a path.
                    R.Add(new ContentEvent.Shading(i, cur.Ctm, cur.Clip));
                    break;
                case "Do" when o.Operands.Count == 1:
                    R.Add(new ContentEvent.XObject(i, cur.Ctm, o.Operands[0].Text, cur.Paint));
                    break;
            }

            // This also runs for m, l, c, v, y and re ops skipped for a wrong operand count, so
            // blockStart moves even then.
            if (o.Name is "m" or "l" or "c" or "v" or "y" or "re" or "h")
            {
                blockStart = i;
            }
        }

        return R;
    }

    public static bool PathOnly(IReadOnlyList<ContentOp> ops, int first, int last)
    {
        // Checks the inclusive range first..last. If last is below first, Take gets a count of
        // zero or less, the sequence is empty and the result is true.
        return ops.Skip(first).Take(last - first + 1).All(o => o.Name is "m" or "l" or "c" or "v" or "y" or "re" or "h" or "W*" or "W");
    }

    /// <summary>
    ///     Applies an ExtGState dictionary to the paint state: line width, line join,
    ///     miter limit, and whether a soft mask is in force.  Each is taken only when
    ///     the dictionary sets it, so the values it leaves out survive.
    /// </summary>
    private static PaintState ExtGState(PaintState state, QPdfDict? gs)
    {
        if (gs is null)
        {
            return state;
        }
        // Only numeric values are read, so a malformed entry leaves the field as it was.
        if (gs.GetValueOrDefault<QPdfObject>("/LW") is QPdfInteger or QPdfReal)
        {
            state = state with { LineWidth = gs.GetKey("/LW").ReadNumber() };
        }
        if (gs.GetValueOrDefault<QPdfObject>("/LJ") is QPdfInteger or QPdfReal)
        {
            state = state with { LineJoin = (int)gs.GetKey("/LJ").ReadNumber() };
        }
        if (gs.GetValueOrDefault<QPdfObject>("/ML") is QPdfInteger or QPdfReal)
        {
            state = state with { MiterLimit = gs.GetKey("/ML").ReadNumber() };
        }
        // A dictionary value turns the soft mask on. Any other value, such as a name, turns it
        // off. If the key is absent, the setting is left unchanged.
        if (gs.TryGetValue("/SMask", out var mask))
        {
            state = state with { SoftMask = mask is QPdfDict };
        }
        return state;
    }

    private static (double x, double y) InvSrc(Affine a, PointD p)
    {
        var inv = a.Inverse();
        // A singular CTM has no inverse, so the device coordinates are returned as they are.
        return inv is null ? (p.x, p.y) : inv.Value.Apply(p.x, p.y);
    }

    /// <summary>
    ///     Flatten a cubic Bézier to line segments.  The count scales with the length of
    ///     the cubic's device-space control polygon, between 4 and 256 segments.
    /// </summary>
    private static void Bez(PathD path, Affine a, (double x, double y) p0, (double x, double y) p1, (double x, double y) p2, (double x, double y) p3)
    {
        (double x, double y) q0 = a.Apply(p0.x, p0.y);
        (double x, double y) q1 = a.Apply(p1.x, p1.y);
        (double x, double y) q2 = a.Apply(p2.x, p2.y);
        (double x, double y) q3 = a.Apply(p3.x, p3.y);
        var chord = Dist(q0, q1) + Dist(q1, q2) + Dist(q2, q3);
        // Segments are the device-space control polygon length halved and rounded up, clamped to
        // 4..256. A length of 30 gives 15 segments, a length of 3 gives 2, raised to 4, and a
        // length of 1000 gives 500, cut to 256.
        var n = (int)Math.Clamp(Math.Ceiling(chord / 2.0), 4, 256);
        // k starts at 1 because the curve's start point is already the last point of the path.
        for (var k = 1; k <= n; k++)
        {
            // The curve is evaluated in device space. This is valid because an affine map sends a
            // Bézier curve to the curve of its mapped control points.
            var u = k / (double)n;
            var v = 1 - u;
            var x = (v * v * v * q0.x) + (3 * v * v * u * q1.x) + (3 * v * u * u * q2.x) + (u * u * u * q3.x);
            var y = (v * v * v * q0.y) + (3 * v * v * u * q1.y) + (3 * v * u * u * q2.y) + (u * u * u * q3.y);
            path.Add(new PointD(x, y));
        }
    }

    private static double Dist((double x, double y) a, (double x, double y) b)
    {
        return Math.Sqrt(((a.x - b.x) * (a.x - b.x)) + ((a.y - b.y) * (a.y - b.y)));
    }

    private static Box Bounds(IEnumerable<Subpath> paths)
    {
        return Box.Of(paths.SelectMany(s => s.Points));
    }

    private static Box Intersect(Box? a, Box b)
    {
        // With no clip yet in force, the new box becomes the clip unchanged.
        return a is { } box ? box.Intersect(b) : b;
    }

    /// <summary>
    ///     Does a colour-setting operand name a pattern?  Yes when it is the pattern
    ///     color space itself, or when it names a colour space whose family is
    ///     pattern -- <c>/Pattern</c> or an array whose base is the Name
    ///     <c>/Pattern</c>.
    /// </summary>
    private static bool ColourIsPattern(string operand, QPdfDict? resources)
    {
        if (operand == "/Pattern")
        {
            return true;
        }
        var colorSpaces = resources?.GetValueOrDefault<QPdfDict>("/ColorSpace");
        // A name absent from the resource ColorSpace dictionary, or a missing dictionary, counts
        // as not a pattern.
        if (colorSpaces is null || !colorSpaces.TryGetValue(operand, out var space))
        {
            return false;
        }
        return space is QPdfName { Value: "/Pattern" } || (space is QPdfArray { Length: > 0 } space2 && space2[0] is QPdfName { Value: "/Pattern" });
    }

    private sealed class GS
    {
        public Affine Ctm;
        public PaintState Paint = PaintState.Initial;
        /// <summary>
        /// A null Clip means no clip box has been set.
        /// </summary>
        public Box? Clip;

        public GS Clone()
        {
            return (GS)MemberwiseClone();
        }
    }
}
