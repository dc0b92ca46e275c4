using System;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace Lornetec.PDF.Common.Primitives
{
    /// <summary>
    /// Represents an affine transformation (or "affine transform", or just "transform") of a plane.
    /// I.e. any angle- and parallelism-preserving first-degree map of a space. (An example of an
    /// angle-preserving map that is not a valid affine matrix as a whole, is any translation;
    /// this is why we need a case distinction and a term like "affine"). Conventionally, every
    /// such map is represented using a 3-by-3 matrix, as illustrated by <see cref="Inner" />.
    /// </summary>
    public class AffineTransform : IEquatable<AffineTransform>
    {
        public readonly float OffsetX;
        public readonly float OffsetY;

        // the "only" important bit, the rest is just panic rooms
        private readonly InnerAffineTransform _inner;

        /// <summary>
        /// Returns the identity transform.
        /// </summary>
        public static readonly AffineTransform Identity = InnerAffineTransform.Identity.AsAffineTransform();

        /// <summary>
        /// Returns a transformation that represents a clockwise quarter turn.
        /// </summary>
        public static readonly AffineTransform Clockwise90 = InnerAffineTransform.Clockwise90.AsAffineTransform();

        /// <summary>
        /// Returns a transformation that represents a clockwise turn by two quarters.
        /// </summary>
        public static readonly AffineTransform Clockwise180 = InnerAffineTransform.Clockwise180.AsAffineTransform();

        /// <summary>
        /// Returns a transformation that represents a clockwise turn by three quarters.
        /// </summary>
        public static readonly AffineTransform Clockwise270 = InnerAffineTransform.Clockwise270.AsAffineTransform();

        // cache
        private AffineTransform _inverse;

        /// <summary>
        /// Stores the six coefficients of x' = m11*x + m12*y + offsetX, y' = m21*x + m22*y +
        /// offsetY; the parameter names double as the JSON property names for deserialization.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [JsonConstructor]
        public AffineTransform(float m11, float m12, float m21, float m22, float offsetX, float offsetY)
        {
            _inner = new InnerAffineTransform(m11, m12, m21, m22);
            OffsetX = offsetX;
            OffsetY = offsetY;
        }

        /// <summary>
        /// The inner transform is shared by reference, not copied, so any lazy values it has
        /// already cached carry over to this instance.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public AffineTransform(InnerAffineTransform inner, float offsetX, float offsetY)
        {
            _inner = inner;
            OffsetX = offsetX;
            OffsetY = offsetY;
        }

        /// <summary>
        /// <see cref="InnerAffineTransform" /> may be preferred to this instance generally, since it is much cheaper
        /// to store and hence pass around. <see cref="InnerAffineTransform" /> is much more fundamental, conceptually.
        /// </summary>
        public InnerAffineTransform Inner
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => _inner;
        }

        /// <summary>
        /// The coefficient properties forward to the inner transform; only the offset is stored on
        /// this class.
        /// </summary>
        public float M11 => Inner.M11;

        public float M12 => Inner.M12;

        public float M21 => Inner.M21;

        public float M22 => Inner.M22;

        /// <summary>
        /// Returns <see cref="AffineTransform" /> that represents counter-clockwise rotation by the passed
        /// <paramref name="radians" />. If you need clockwise rotation, pass a negative angle.
        /// See <see cref="InnerAffineTransform.RotationBy(float)" />.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static AffineTransform RotationBy(float radians) => InnerAffineTransform.RotationBy(radians).AsAffineTransform();

        /// <summary>
        /// The angle is narrowed to float before the sine and cosine are taken, so double precision
        /// is not kept.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static AffineTransform RotationBy(double radians) => InnerAffineTransform.RotationBy((float)radians).AsAffineTransform();

        /// <summary>
        /// Returns <see cref="InnerAffineTransform.Determinant" />.
        /// </summary>
        public float Determinant => Inner.Determinant;

        /// <summary>
        /// Returns <see cref="InnerAffineTransform.SqrtDeterminant" />.
        /// </summary>
        public float SqrtDeterminant => Inner.SqrtDeterminant;

        /// <summary>
        /// Returns <see cref="InnerAffineTransform.VerticalScale" />.
        /// </summary>
        public float? VerticalScale => Inner.VerticalScale;

        /// <summary>
        /// Returns <see cref="InnerAffineTransform.Rotation" />.
        /// </summary>
        public float Rotation => Inner.Rotation;

        /// <summary>
        /// Returns <see cref="InnerAffineTransform.XReflection" />.
        /// </summary>
        public float XReflection => Inner.XReflection;

        /// <summary>
        /// Returns <see cref="InnerAffineTransform.YReflection" />.
        /// </summary>
        public float YReflection => Inner.YReflection;

        /// <summary>
        /// A zero offset returns this same instance, so callers get back the reference they passed
        /// and its cached inverse is kept.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public AffineTransform TranslateBy(Vector offset)
        {
            if (offset == Vector.Zero)
            {
                return this;
            }
            // The offset is added after the linear part, so the result maps p to Inner*p + old
            // offset + offset; the matrix itself is unchanged.
            return Inner.AsAffineTransform(OffsetX + offset.X, OffsetY + offset.Y);
        }

        /// <summary>
        /// Drops the translation but keeps the same inner instance, so its cached determinant and
        /// decomposition are reused.
        /// </summary>
        [JsonIgnore]
        public AffineTransform WithoutOffset
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => Inner.AsAffineTransform();
        }

        /// <summary>
        /// The inverse is computed once and cached; two threads may both compute it, which is
        /// harmless because the result is the same.
        /// </summary>
        [JsonIgnore]
        [Pure]
        public AffineTransform Inverse
        {
            get
            {
                if (_inverse != null)
                {
                    return _inverse;
                }

                // Throws InvalidOperationException when the determinant is below 1e-9 in
                // magnitude, so a degenerate transform has no inverse.
                var inner = Inner.Inverse;
                // Inverting p' = A*p + t gives p = A⁻¹*p' - A⁻¹*t, so the new offset is minus the
                // inverse applied to the old offset. Example: scale 2 with offset (4, 6) inverts
                // to scale 0.5 with offset (-2, -3).
                var transformedOriginX = inner.M11 * OffsetX + inner.M12 * OffsetY;
                var transformedOriginY = inner.M21 * OffsetX + inner.M22 * OffsetY;
                _inverse = inner.AsAffineTransform(-transformedOriginX, -transformedOriginY);
                return _inverse;
            }
        }

        /// <inheritdoc />
        public override string ToString() =>
            $"AffineTransformEx(m11: {M11}, m12: {M12}, m21: {M21}, m22: {M22}, offsetX: {OffsetX}, offsetY: {OffsetY})";

        /// <inheritdoc />
        public override bool Equals(object obj) =>
            obj != null
            && (ReferenceEquals(this, obj)
                || obj.GetType() == GetType() && Equals((AffineTransform)obj));

        /// <inheritdoc />
        public bool Equals(AffineTransform other)
        {
            if (other is null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            // Exact float comparison, so transforms that differ only by rounding count as unequal;
            // cached values take no part in equality.
            return Inner.Equals(other.Inner) && OffsetX.Equals(other.OffsetX) && OffsetY.Equals(other.OffsetY);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            unchecked
            {
                // Uses the same fields as Equals, so equal transforms always hash alike.
                var hashCode = Inner.GetHashCode();
                hashCode = (hashCode * 397) ^ OffsetX.GetHashCode();
                hashCode = (hashCode * 397) ^ OffsetY.GetHashCode();
                return hashCode;
            }
        }

        /// <summary>Equals operator override.</summary>
        public static bool operator ==(AffineTransform left, AffineTransform right) => Equals(left, right);

        /// <summary>Non-equals operator override.</summary>
        public static bool operator !=(AffineTransform left, AffineTransform right) => !Equals(left, right);

        /// <summary>
        /// Adds a translation to the <paramref name="transform" />, i.e. composes the <paramref name="transform" />
        /// with translation by <paramref name="offset" />.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static AffineTransform operator +(AffineTransform transform, Vector offset) =>
            transform.TranslateBy(offset);

        /// <summary>
        /// Adds a translation to the <paramref name="transform" />, i.e. composes the <paramref name="transform" />
        /// with translation by <paramref name="offset" />.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static AffineTransform operator +(Vector offset, AffineTransform transform) =>
            transform.TranslateBy(offset);

        /// <summary>
        /// Subtracts a translation to the <paramref name="transform" />, i.e. composes the <paramref name="transform" />
        /// with translation by <c>-<paramref name="offset" /></c>.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static AffineTransform operator -(AffineTransform transform, Vector offset) =>
            transform.TranslateBy(-offset);

        /// <summary>
        /// Multiplies the two transforms. This represents their composition. The important thing for
        /// us here is: composition of affine transforms represents change-of-basis on vectors.
        /// So after multiplying two transforms M1 * M2, M1 represents the translation from the simplest
        /// basis into the basis of M2 from the original basis and M2 represents the translation from
        /// the simplest basis into the basis of M1. (According to a rule which would require a long
        /// explanation here, but don't worry; you can also think about it like this: M1 is a transform
        /// that, in the end, will result in observing what M2 does in and relative to the space in which
        /// M1 operates, or in the other order, M2 will be our ultimate local reference frame and its
        /// transformation after multiplication with M1 will be telling us how to map vectors in the
        /// original space into our local reference space defined by M1*M2.)
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static AffineTransform operator *(AffineTransform left, AffineTransform right) =>
            new AffineTransform(
                left.Inner * right.Inner,
                left.M11 * right.OffsetX + left.M12 * right.OffsetY + left.OffsetX,
                left.M21 * right.OffsetX + left.M22 * right.OffsetY + left.OffsetY
            );

        /// <summary>
        /// Scales both the linear part and the offset, which is the same as scaling the output
        /// point by the factor.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static AffineTransform operator *(float left, AffineTransform right) =>
            new AffineTransform(left * right.Inner, left * right.OffsetX, left * right.OffsetY);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static AffineTransform operator *(AffineTransform left, float right) =>
            new AffineTransform(left.Inner * right, left.OffsetX * right, left.OffsetY * right);

        /// <summary>
        /// Dividing by zero gives an infinite factor rather than an exception.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static AffineTransform operator /(AffineTransform left, float right) => left * (1f / right);

        /// <summary>
        /// Applies transform to a vector. I.e. use the input vector to define a change of basis on the
        /// simplest basis (i.e. by interpreting its coordinates under the simplest basis of the space
        /// as a matrix of the change of basis for the space) and then apply the change of basis to all
        /// vectors; which in this case yields just a vector expression relative to the simplest basis,
        /// i.e. exactly what we need to apply a linear transformation to a basisvector.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Point operator *(AffineTransform transform, Point vector) =>
            new Point(
                transform.M11 * vector.X + transform.M12 * vector.Y + transform.OffsetX,
                transform.M21 * vector.X + transform.M22 * vector.Y + transform.OffsetY
            );

        /// <summary>
        /// Applies transform to a vector. I.e. use the input vector to define a change of basis on the
        /// simplest basis (i.e. by interpreting its coordinates under the simplest basis of the space
        /// as a matrix of the change of basis for the space) and then apply the change of basis to all
        /// vectors; which in this case yields just a vector expression relative to the simplest basis,
        /// i.e. exactly what we need to apply a linear transformation to a basis vector above.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector operator *(AffineTransform transform, Vector vector) =>
            new Vector(
                transform.M11 * vector.X + transform.M12 * vector.Y,
                transform.M21 * vector.X + transform.M22 * vector.Y
            );
    }
}
