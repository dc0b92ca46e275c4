using Lornetec.Metafile.Model;
using Lornetec.Metafile.Parsing;

namespace Lornetec.Metafile.Emf;

/// <summary>
/// Records whose body is a single little-endian number and nothing else:
/// a colour reference or an enumerated mode.
/// </summary>
/// <remarks>
/// <c>SETPOLYFILLMODE</c>, <c>SETROP2</c>, <c>SETSTRETCHBLTMODE</c>,
/// <c>SETICMMODE</c>, <c>SETTEXTALIGN</c> and others have a body of one
/// number, so they use this; <c>SETTEXTCOLOR</c> and <c>SETBKCOLOR</c>
/// read theirs through <see cref="EmfValueRecord.Color"/>.
/// </remarks>
internal readonly ref struct EmfValueRecord {
    /// <param name="b">The record, from its type through its last byte.</param>
    public EmfValueRecord(ReadOnlySpan<byte> b) => B = b;

    /// <summary>The record this view spells out.</summary>
    private readonly ReadOnlySpan<byte> B;

    /// <summary>Null when the record is long enough to read, otherwise why it isn't.</summary>
    public static string? Validate(ReadOnlySpan<byte> b) =>
        b.Length >= 2 * sizeof(uint) + sizeof(uint) ? null : "record-too-short";

    /// <summary>The body's single number.</summary>
    public uint Value => Le.U32(B, 2 * sizeof(uint));
    /// <inheritdoc cref="Value"/>
    public int SignedValue => Le.I32(B, 2 * sizeof(uint));

    /// <summary>The body as a colour reference.</summary>
    public ColorRef Color => new(Value);
}

/// <summary>
/// Records whose body is two points or sizes the same way: two numbers each,
/// first horizontally, then vertically.
/// </summary>
/// <remarks>
/// The same bytes read as a point — the origin of an <c>EMR_SETWINDOWORGEX</c>
/// or <c>EMR_SETVIEWPORTORGEX</c> — or as a size, the extent of an
/// <c>EMR_SETWINDOWEXTEX</c>; both numbers are read signed.
/// </remarks>
internal readonly ref struct EmfPairRecord {
    /// <param name="b">The record, from its type through its last byte.</param>
    public EmfPairRecord(ReadOnlySpan<byte> b) => B = b;

    /// <summary>The record this view spells out.</summary>
    private readonly ReadOnlySpan<byte> B;

    /// <summary>Null when the record is long enough to read, otherwise why it isn't.</summary>
    public static string? Validate(ReadOnlySpan<byte> b) =>
        b.Length >= 2 * sizeof(uint) + 2 * sizeof(int) ? null : "record-too-short";

    /// <summary>First number, signed.</summary>
    public int X => Le.I32(B, 2 * sizeof(uint));
    /// <inheritdoc cref="X"/>
    public int Y => Le.I32(B, 2 * sizeof(uint) + sizeof(int));

    /// <summary>The body as a point.</summary>
    public PointL Point => new(X, Y);
    /// <summary>The body as a size.</summary>
    public SizeL Size => new(X, Y);
}

/// <summary>
/// Records whose body is one rectangle, read the same way whichever one an
/// <c>EMR_RECTANGLE</c>, <c>EMR_ELLIPSE</c>, <c>EMR_INTERSECTCLIPRECT</c> or
/// <c>EMR_EXCLUDECLIPRECT</c> is.
/// </summary>
internal readonly ref struct EmfRectRecord {
    /// <param name="b">The record, from its type through its last byte.</param>
    public EmfRectRecord(ReadOnlySpan<byte> b) => B = b;

    /// <summary>The record this view spells out.</summary>
    private readonly ReadOnlySpan<byte> B;

    /// <summary>Null when the record is long enough to read, otherwise why it isn't.</summary>
    public static string? Validate(ReadOnlySpan<byte> b) =>
        b.Length >= 2 * sizeof(uint) + RectL.Size ? null : "record-too-short";

    /// <summary>The body.</summary>
    public RectL Rect => RectL.Read(B, 2 * sizeof(uint));
}

/// <summary>
/// <c>EMR_ROUNDRECT</c>'s body: a rectangle followed by its corner's size —
/// the rectangle the outline fits in and the width and height of the
/// ellipse at each corner.
/// </summary>
internal readonly ref struct EmfRoundRectRecord {
    /// <param name="b">The record, from its type through its last byte.</param>
    public EmfRoundRectRecord(ReadOnlySpan<byte> b) => B = b;

    /// <summary>The record this view spells out.</summary>
    private readonly ReadOnlySpan<byte> B;

    /// <summary>Null when the record is long enough to read, otherwise why it isn't.</summary>
    public static string? Validate(ReadOnlySpan<byte> b) =>
        b.Length >= 2 * sizeof(uint) + RectL.Size + SizeL.Size ? null : "record-too-short";

    /// <summary>The rectangle the outline fits in.</summary>
    public RectL Box => RectL.Read(B, 2 * sizeof(uint));
    /// <summary>The width and height of the ellipse at each corner — zero for a square corner.</summary>
    public SizeL Corner => SizeL.Read(B, 2 * sizeof(uint) + RectL.Size);
}

/// <summary>
/// <c>EMR_ARC</c>'s and <c>EMR_PIE</c>'s body: the ellipse's bounding
/// rectangle first, then the start point of the arc, then its end point.
/// </summary>
internal readonly ref struct EmfArcRecord {
    /// <param name="b">The record, from its type through its last byte.</param>
    public EmfArcRecord(ReadOnlySpan<byte> b) => B = b;

    /// <summary>The record this view spells out.</summary>
    private readonly ReadOnlySpan<byte> B;

    /// <summary>Null when the record is long enough to read, otherwise why it isn't.</summary>
    public static string? Validate(ReadOnlySpan<byte> b) =>
        b.Length >= 2 * sizeof(uint) + RectL.Size + 2 * PointL.Size ? null : "record-too-short";

    /// <summary>The rectangle the ellipse is inscribed in.</summary>
    public RectL Box => RectL.Read(B, 2 * sizeof(uint));
    /// <summary>The start point of the arc drawn.</summary>
    public PointL Start => PointL.Read(B, 2 * sizeof(uint) + RectL.Size);
    /// <summary>The end point of the arc drawn.</summary>
    public PointL End => PointL.Read(B, 2 * sizeof(uint) + RectL.Size + PointL.Size);
}

/// <summary>
/// <c>EMR_ANGLEARC</c>'s body — a centre, a radius, and start and sweep
/// angles.
/// </summary>
internal readonly ref struct EmfAngleArcRecord {
    /// <param name="b">The record, from its type through its last byte.</param>
    public EmfAngleArcRecord(ReadOnlySpan<byte> b) => B = b;

    /// <summary>The record this view spells out.</summary>
    private readonly ReadOnlySpan<byte> B;

    /// <summary>Null when the record is long enough to read, otherwise why it isn't.</summary>
    public static string? Validate(ReadOnlySpan<byte> b) =>
        b.Length >= 2 * sizeof(uint) + PointL.Size + sizeof(uint) + 2 * sizeof(float)
            ? null
            : "record-too-short";

    /// <summary>The arc's centre.</summary>
    public PointL Center => PointL.Read(B, 2 * sizeof(uint));
    /// <summary>The arc's radius, unsigned.</summary>
    public uint Radius => Le.U32(B, 2 * sizeof(uint) + PointL.Size);
    /// <summary>Where the sweep begins, in degrees counter-clockwise from the +X axis.</summary>
    public float StartAngle => Le.F32(B, 2 * sizeof(uint) + PointL.Size + sizeof(uint));
    /// <summary>The arc's sweep, in degrees.</summary>
    public float SweepAngle =>
        Le.F32(B, 2 * sizeof(uint) + PointL.Size + sizeof(uint) + sizeof(float));
}

/// <summary>
/// <c>EMR_SCALEVIEWPORTEXTEX</c>'s body — four numbers: a numerator and
/// denominator per axis, X first, then Y.
/// </summary>
internal readonly ref struct EmfScaleExtRecord {
    /// <param name="b">The record, from its type through its last byte.</param>
    public EmfScaleExtRecord(ReadOnlySpan<byte> b) => B = b;

    /// <summary>The record this view spells out.</summary>
    private readonly ReadOnlySpan<byte> B;

    /// <summary>Null when the record is long enough to read, otherwise why it isn't.</summary>
    public static string? Validate(ReadOnlySpan<byte> b) =>
        b.Length >= 2 * sizeof(uint) + 4 * sizeof(int) ? null : "record-too-short";

    /// <summary>Horizontal numerator, signed.</summary>
    public int XNum => Le.I32(B, 2 * sizeof(uint));
    /// <summary>Horizontal denominator, signed.</summary>
    public int XDenom => Le.I32(B, 2 * sizeof(uint) + sizeof(int));
    /// <summary>Vertical numerator, signed.</summary>
    public int YNum => Le.I32(B, 2 * sizeof(uint) + 2 * sizeof(int));
    /// <summary>Vertical denominator, signed.</summary>
    public int YDenom => Le.I32(B, 2 * sizeof(uint) + 3 * sizeof(int));
}

/// <summary>
/// <c>EMR_SETWORLDTRANSFORM</c>'s and <c>EMR_MODIFYWORLDTRANSFORM</c>'s body
/// — six IEEE-754 floats, a 2x2 matrix and a translation, followed on
/// <c>EMR_MODIFYWORLDTRANSFORM</c> by a mode.
/// </summary>
internal readonly ref struct EmfXFormRecord {
    /// <param name="b">The record, from its type through its last byte.</param>
    public EmfXFormRecord(ReadOnlySpan<byte> b) => B = b;

    /// <summary>The record this view spells out.</summary>
    private readonly ReadOnlySpan<byte> B;

    /// <summary>
    /// Null when the record is long enough to read, otherwise why it isn't.
    /// EMR_SETWORLDTRANSFORM has no mode and is 32 bytes;
    /// EMR_MODIFYWORLDTRANSFORM is 36.
    /// </summary>
    public static string? Validate(ReadOnlySpan<byte> b, bool hasMode) =>
        b.Length >= 2 * sizeof(uint) + 6 * sizeof(float) + (hasMode ? sizeof(uint) : 0)
            ? null
            : "record-too-short";

    /// <summary>The six floats as an <see cref="XForm"/>: matrix times point, X' = M11·X + M21·Y + Dx.</summary>
    public XForm Transform => XForm.Read(B, 2 * sizeof(uint));

    /// <summary>
    /// Mode: <c>MWT_IDENTITY</c>=1, <c>MWT_LEFTMULTIPLY</c>=2,
    /// <c>MWT_RIGHTMULTIPLY</c>=3, <c>MWT_SET</c>=4. For bodies without a
    /// mode (EMR_SETWORLDTRANSFORM) this returns 4, <c>MWT_SET</c>, which
    /// replaces the transform.
    /// </summary>
    public uint Mode =>
        B.Length >= 2 * sizeof(uint) + 6 * sizeof(float) + sizeof(uint)
            ? Le.U32(B, 2 * sizeof(uint) + 6 * sizeof(float))
            : 4u;
}

/// <summary>
/// <c>EMR_SETPIXELV</c>'s body: a point plus a 32-bit color reference,
/// 20 bytes total.
/// </summary>
internal readonly ref struct EmfSetPixelRecord {
    /// <summary>
    /// The span is kept without a length check, so Validate must pass before any property is read.
    /// Otherwise the reads can run past the end.
    /// </summary>
    public EmfSetPixelRecord(ReadOnlySpan<byte> b) => B = b;
    private readonly ReadOnlySpan<byte> B;

    /// <summary>
    /// This needs eight bytes of type and size, plus a point, plus four bytes of colour: 8 + 8 + 4
    /// = 20 bytes.
    /// </summary>
    public static string? Validate(ReadOnlySpan<byte> b) =>
        b.Length >= 2 * sizeof(uint) + PointL.Size + sizeof(uint) ? null : "record-too-short";

    public PointL Point => PointL.Read(B, 2 * sizeof(uint));
    /// <summary>
    /// The colour comes straight after the point, at offset 16.
    /// </summary>
    public ColorRef Color => new(Le.U32(B, 2 * sizeof(uint) + PointL.Size));
}

/// <summary>
/// <c>EMR_EXTFLOODFILL</c>'s body: a start point, a color ref, and a
/// fill-type mode (surface vs border). 24 bytes.
/// </summary>
internal readonly ref struct EmfExtFloodFillRecord {
    /// <summary>
    /// As with the other views, Validate must succeed before Start, Color or Mode is read.
    /// </summary>
    public EmfExtFloodFillRecord(ReadOnlySpan<byte> b) => B = b;
    private readonly ReadOnlySpan<byte> B;

    /// <summary>
    /// The minimum is 8 + 8 + 4 + 4 = 24 bytes, which covers the mode field at offset 20.
    /// </summary>
    public static string? Validate(ReadOnlySpan<byte> b) =>
        b.Length >= 2 * sizeof(uint) + PointL.Size + sizeof(uint) + sizeof(uint) ? null : "record-too-short";

    public PointL Start => PointL.Read(B, 2 * sizeof(uint));
    public ColorRef Color => new(Le.U32(B, 2 * sizeof(uint) + PointL.Size));
    /// <summary>
    /// The mode is returned raw and is not checked against the surface and border values.
    /// </summary>
    public uint Mode => Le.U32(B, 2 * sizeof(uint) + PointL.Size + sizeof(uint));
}
