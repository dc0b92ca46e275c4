/*
 * Immutable vector path made of fill and stroke settings, a blend mode and an ordered sequence of
 * subpaths. Every modifier (WithFill, WithStroke, WithBlendMode, the Add family, TransformBy,
 * TranslateBy) returns a new Path and leaves this one as it was. The private constructors form two
 * groups: one builds a fresh ImmutableSequence from the given subpaths, and the other reuses
 * basedOn's sequence, optionally extended through its Add. Equality and hashing are structural
 * over all four parts, with subpaths compared in order.
 */
using System.Runtime.CompilerServices;
using Lornetec.PDF.Common.Primitives;
using Lornetec.Utilities.NetStandard.DataStructures;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.PDF.Common.Drawing;

public class Path : IEquatable<Path>
{
    private readonly FillSettings? fill;
    private readonly StrokeSettings? stroke;
    private readonly BlendMode blendMode;
    private readonly ImmutableSequence<Subpath> subpaths;

    public FillSettings? Fill
    {
        get { return this.fill; }
    }

    public StrokeSettings? Stroke
    {
        get { return this.stroke; }
    }

    public BlendMode BlendMode
    {
        get { return this.blendMode; }
    }

    public IReadOnlyList<Subpath> Subpaths
    {
        get { return this.subpaths; }
    }

    /// <summary>
    /// Wraps the given enumerable in a new sequence; the factories and the transforms, which pass
    /// Select results, come through here.
    /// </summary>
    private Path(FillSettings? fill, StrokeSettings? stroke, BlendMode blendMode,
                 IEnumerable<Subpath> subpaths)
    {
        this.fill = fill;
        this.stroke = stroke;
        this.blendMode = blendMode;
        this.subpaths = new ImmutableSequence<Subpath>(subpaths);
    }

    /// <summary>
    /// The cast makes the call resolve to the enumerable constructor above rather than recurse into
    /// this params overload.
    /// </summary>
    private Path(FillSettings? fill, StrokeSettings? stroke, BlendMode blendMode,
                 params Subpath[] subpaths)
        : this(fill, stroke, blendMode, (IEnumerable<Subpath>)subpaths)
    {
    }

    /// <summary>
    /// Reuses basedOn's sequence object as it is, so changing only fill, stroke or blend mode never
    /// rebuilds the subpaths.
    /// </summary>
    private Path(FillSettings? fill, StrokeSettings? stroke, BlendMode blendMode, Path basedOn)
    {
        this.fill = fill;
        this.stroke = stroke;
        this.blendMode = blendMode;
        this.subpaths = basedOn.subpaths;
    }

    /// <summary>
    /// Starts from basedOn's sequence and, when nextSubpaths is non-null, replaces it with the
    /// result of that sequence's Add; basedOn's readonly field is not reassigned.
    /// </summary>
    private Path(FillSettings? fill, StrokeSettings? stroke, BlendMode blendMode, Path basedOn,
                 IEnumerable<Subpath>? nextSubpaths)
    {
        this.fill = fill;
        this.stroke = stroke;
        this.blendMode = blendMode;
        this.subpaths = basedOn.subpaths;
        if (nextSubpaths != null)
            this.subpaths = this.subpaths.Add(nextSubpaths);
    }

    /// <summary>
    /// A single-subpath Add lands here: params wraps the subpath in an array and the cast forwards
    /// it; a null array arrives as null and adds nothing.
    /// </summary>
    private Path(FillSettings? fill, StrokeSettings? stroke, BlendMode blendMode, Path basedOn,
                 params Subpath[]? nextSubpaths)
        : this(fill, stroke, blendMode, basedOn, (IEnumerable<Subpath>)nextSubpaths)
    {
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Path New(FillSettings? fill = null, StrokeSettings? stroke = null,
                           BlendMode blendMode = BlendMode.Normal)
    {
        // Starts with zero subpaths; callers grow the path with Add, AddRectangle or AddLine, each
        // of which returns a new Path.
        return new Path(fill, stroke, blendMode, Array.Empty<Subpath>());
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Path CreateRectangle(Rectangle rectangle, FillSettings? fill, StrokeSettings? stroke,
                                       BlendMode blendMode = BlendMode.Normal)
    {
        return new Path(fill, stroke, blendMode, SubpathBuilder.CreateRectangle(rectangle));
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Path CreateLine(Point startPoint, Point endPoint, StrokeSettings? stroke,
                                  BlendMode blendMode = BlendMode.Normal)
    {
        // Lines always get a null fill, so only the stroke settings apply to them.
        return new Path(null, stroke, blendMode, SubpathBuilder.CreateLine(startPoint, endPoint));
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Path WithFill(FillSettings? fill)
    {
        return new Path(fill, this.Stroke, this.BlendMode, this);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Path WithStroke(StrokeSettings? stroke)
    {
        return new Path(this.Fill, stroke, this.BlendMode, this);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Path WithBlendMode(BlendMode blendMode)
    {
        return new Path(this.Fill, this.Stroke, blendMode, this);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Path Add(Subpath subpath)
    {
        // Resolves to the params constructor that takes basedOn, so the new subpath goes after the
        // existing ones.
        return new Path(this.Fill, this.Stroke, this.BlendMode, this, subpath);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Path Add(params Subpath[] subpaths)
    {
        // The cast sends the array to the enumerable overload instead of back into this one.
        return this.Add((IEnumerable<Subpath>)subpaths);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Path Add(IEnumerable<Subpath> subpaths)
    {
        return new Path(this.Fill, this.Stroke, this.BlendMode, this, subpaths);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Path AddRectangle(Rectangle rectangle)
    {
        return this.Add(SubpathBuilder.CreateRectangle(rectangle));
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Path AddLine(Point start, Point end)
    {
        return this.Add(SubpathBuilder.CreateLine(start, end));
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Path TransformBy(AffineTransform transform)
    {
        // The identity transform returns this same instance; any other transform maps every
        // subpath and keeps fill, stroke and blend mode.
        if (transform != AffineTransform.Identity)
            return new Path(this.Fill, this.Stroke, this.BlendMode,
                            this.Subpaths.Select(subpath => subpath.TransformBy(transform)));
        return this;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Path TranslateBy(Vector offset)
    {
        // A zero offset returns this same instance; otherwise each subpath is translated by the
        // offset into a new Path with the same settings.
        if (offset != Vector.Zero)
            return new Path(this.Fill, this.Stroke, this.BlendMode,
                            this.Subpaths.Select(subpath =>
                                                     subpath.TranslateBy(offset)));
        return this;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Path operator *(AffineTransform transform, Path path)
    {
        return path.TransformBy(transform);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Path operator +(Vector offset, Path path)
    {
        return path.TranslateBy(offset);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Path operator +(Path path, Vector offset)
    {
        return path.TranslateBy(offset);
    }

    public bool Equals(Path? other)
    {
        if (ReferenceEquals(other, default))
            return false;
        if (ReferenceEquals(this, other))
            return true;
        // Fill and stroke are compared through static Equals, so two nulls match but null against
        // a set value does not; subpaths must match element by element in the same order.
        return Equals(this.Fill, other.Fill) &&
               Equals(this.Stroke, other.Stroke) &&
               this.BlendMode == other.BlendMode &&
               this.subpaths.SequenceEqual(other.subpaths);
    }

    public override bool Equals(object? obj)
    {
        if (obj is null)
            return false;
        if (ReferenceEquals(this, obj))
            return true;
        if (obj.GetType() != this.GetType())
            return false;
        return this.Equals((Path)obj);
    }

    public override int GetHashCode()
    {
        // Folds the subpath sequence hash, fill, stroke and blend mode with a 397 multiplier,
        // using 0 for a null fill or stroke so the hash agrees with Equals treating two nulls as
        // equal.
        return ((this.subpaths.SequenceHash() * 397 ^ (this.Fill != null ? this.Fill.GetHashCode() : 0)) * 397 ^
                (this.Stroke != null ? this.Stroke.GetHashCode() : 0)) * 397 ^ (int)this.BlendMode;
    }

    public static bool operator ==(Path? left, Path? right)
    {
        return Equals(left, right);
    }

    public static bool operator !=(Path? left, Path? right)
    {
        return !Equals(left, right);
    }
}
