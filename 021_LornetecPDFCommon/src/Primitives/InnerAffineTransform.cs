using System;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace Lornetec.PDF.Common.Primitives
{
    /// <summary>
    /// Represents the linear (2-by-2) part of an <see cref="AffineTransform" />, i.e. the transform without its offset.
    /// </summary>
    public class InnerAffineTransform : IEquatable<InnerAffineTransform>
    {
        /// <summary>
        /// Row-major 2x2 matrix: x' = M11*x + M12*y, y' = M21*x + M22*y.
        /// </summary>
        public readonly float M11;
        public readonly float M12;
        public readonly float M21;
        public readonly float M22;

        /// <summary>
        /// Returns the identity transform.
        /// </summary>
        public static readonly InnerAffineTransform Identity = new InnerAffineTransform();

        /// <summary>
        /// Returns an transformation that represents a clockwise quarter turn.
        /// </summary>
        public static readonly InnerAffineTransform Clockwise90 = new InnerAffineTransform(0, 1, -1, 0);

        /// <summary>
        /// Returns an transformation that represents a clockwise turn by two quartes.
        /// </summary>
        public static readonly InnerAffineTransform Clockwise180 = new InnerAffineTransform(-1, 0, 0, -1);

        /// <summary>
        /// Returns an transformation that represents a clockwise turn by three quarter.
        /// </summary>
        public static readonly InnerAffineTransform Clockwise270 = new InnerAffineTransform(0, -1, 1, 0);

        /// <summary>
        /// False once the decomposition has found a determinant below 1e-7 in magnitude; after that
        /// the getters stop retrying and return their defaults.
        /// </summary>
        private bool _isValid;
        private float? _verticalScale;
        private int? _xReflection;
        private int? _yReflection;
        /// <summary>
        /// Null means not computed yet; every cache is filled at most once, because all the fields
        /// are readonly apart from these caches.
        /// </summary>
        private float? _sheerFactor;
        private float? _rotation;
        private float? _det;
        private float? _sqrtDet;
        private InnerAffineTransform _inverse;

        /// <summary>
        /// Returns the <see cref="AffineTransform" /> wrapper of the transform.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [Pure]
        public AffineTransform AsAffineTransform() => new(this, 0, 0);

        /// <summary>
        /// Returns the <see cref="AffineTransform" /> wrapper of the transformation
        /// with the given <paramref name="offsetX" /> and <paramref name="offsetY" />.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [Pure]
        public AffineTransform AsAffineTransform(float offsetX, float offsetY) => new(this, offsetX, offsetY);

        /// <summary>
        /// Internal constructor for the identity instance.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private InnerAffineTransform()
        {
            // The identity's invariants are known ahead of time, so reading them never runs the
            // decomposition.
            _isValid = true;
            this.M11 = 1;
            this.M12 = 0;
            this.M21 = 0;
            this.M22 = 1;
            _det = 1;
            _sqrtDet = 1;
            _verticalScale = 1;
            _xReflection = 1;
            _yReflection = 1;
            _rotation = 0;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public InnerAffineTransform(float m11, float m12, float m21, float m22)
        {
            _isValid = true;
            this.M11 = m11;
            this.M12 = m12;
            this.M21 = m21;
            this.M22 = m22;
        }

        /// <summary>
        /// Lets the operators pass on a determinant and its square root that are already known;
        /// null means compute it later.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private InnerAffineTransform(float m11, float m12, float m21, float m22, float? det, float? sqrtDet)
        {
            _isValid = true;
            this.M11 = m11;
            this.M12 = m12;
            this.M21 = m21;
            this.M22 = m22;
            _det = det;
            _sqrtDet = sqrtDet;
        }

        /// <summary>
        /// <para>
        /// Returns a transformation that represents counter-clockwise rotation by the passed
        /// <paramref name="radians" />. If you need clockwise rotation, pass a negative angle.
        /// </para>
        /// <para>
        /// To produce the formula, note that by definition of a matrix of a linear transformation in
        /// 2D, the columns of the matrix are just the coordinate expressions into the target space
        /// of the image of the basis vectors (so, i.e., usual xy coordinate unit vectors) of our initial
        /// space. The usual xy unit vectors are mapped to
        /// </para>
        /// <example>
        /// <c>
        /// v1 = cos (alpha) * e1 + sin (alpha) * e2,
        /// v2 = -sin (alpha) * e1 + cos (alpha) * e2.
        /// </c>
        /// </example>
        /// <para>
        /// These coordinate expressions in the columns incidentally also show that the matrix of
        /// a rotation is an orthogonal matrix.
        /// </para>
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static InnerAffineTransform RotationBy(float radians)
        {
            var cos = (float)Math.Cos(radians);
            var sin = (float)Math.Sin(radians);
            // Columns are the images of the unit vectors: e1 goes to (cos, sin) and e2 goes to
            // (-sin, cos).
            var transform = new InnerAffineTransform(cos, -sin, sin, cos);
            // there's some global info, we can precompute this nicely as follows
            transform._det = 1;
            transform._sqrtDet = 1;
            transform._verticalScale = 1;
            transform._xReflection = 1;
            transform._yReflection = 1;
            // The stored angle is returned as given, without reducing it into (-π, π]; for the
            // same matrix the decomposition would give a value in that range.
            transform._rotation = radians;
            return transform;
        }

        /// <summary>
        /// Splits the matrix into reflection, rotation, vertical scale and shear. The first
        /// column's length is the scale along x, and |det| divided by that length is the vertical
        /// scale.
        /// </summary>
        private void _computeInvariants()
        {
            // https://stackoverflow.com/questions/32765856/decompose-scaling-and-rotation-from-2d-affine-transformation-using-eigenvalue-de
            // https://math.stackexchange.com/questions/13150/extracting-rotation-scale-values-from-2d-transformation-matrix
            // https://math.stackexchange.com/a/13165
            // https://math.stackexchange.com/questions/78137/decomposition-of-a-nonsquare-affine-matrix

            var determinant = Determinant;
            // A near-singular matrix cannot be decomposed, so nothing is cached and the getters
            // fall back to their defaults (null scale, 0 rotation and shear, reflections of 1).
            if (Math.Abs(determinant) < 1e-7)
            {
                _isValid = false;
                return;
            }

            // as a useful formula, note that
            // det(rotation) * det(vertical scale) * det(sheer) = units^2,
            // det(rotation) = 1,
            // det(vertical scale) = true area / 1^2 = true area,
            // det(sheer) = 1,
            // i.e. sheer preserves area relative to its own units
            var areaScale = (float)Math.Sqrt(M11 * M11 + M21 * M21);
            var verticalScale = Math.Abs(determinant) / areaScale;
            const double epsilon = 1e-3;
            // The axis-aligned case: if both off-diagonal entries are negligible relative to the
            // scales, there is no rotation or shear. Example: (2, 0, 0, -3) gives vertical scale
            // 3, xReflection 1 and yReflection -1.
            if (Math.Abs(M12 / verticalScale) < epsilon &&
                Math.Abs(M21 / areaScale) < epsilon)
            {
                _verticalScale = Math.Abs(M22);
                _rotation = 0;
                // Math.Sign cannot return 0 here, because a near-zero diagonal entry would already
                // have failed the determinant check.
                _xReflection = Math.Sign(M11);
                _yReflection = Math.Sign(M22);
                _sheerFactor = 0;
                return;
            }

            // Reflection is placed on x only when M11 is negative and the determinant is negative;
            // yRef then makes xRef*yRef match the sign of the determinant.
            var xRef = M11 >= 0 || determinant >= 0 ? 1 : -1;
            var yRef = determinant * xRef >= 0 ? 1 : -1;
            // (u11, u21) is the unit first column after the x-reflection is removed, so it is (cos
            // θ, sin θ) of the rotation.
            var u11 = M11 / (xRef * areaScale);
            var u21 = M21 / (xRef * areaScale);
            // The sheer term is solved from whichever of u11 or u21 is larger in magnitude, which
            // keeps the division away from zero.
            var sheerFactor = Math.Abs(u11) > 0.5 ? (yRef * M12 + u21 * verticalScale) / (u11 * areaScale) : (yRef * M22 - u11 * verticalScale) / (u21 * areaScale);

            // Acos gives a value in [0, π], and the sign of sin θ chooses the half-plane. Example:
            // u = (0, -1) gives -π/2.
            _rotation = (float)Math.Acos(u11) * (u21 >= 0 ? 1 : -1);
            _verticalScale = verticalScale;
            _xReflection = xRef;
            _yReflection = yRef;
            _sheerFactor = sheerFactor;
        }

        /// <summary>
        /// The determinant of the transform, computed lazily if it has not been precomputed for this instance yet.
        /// </summary>
        public float Determinant
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => _det ??= M11 * M22 - M12 * M21;
        }

        /// <summary>
        /// The square root of the absolute value of <see cref="Determinant" />, computed lazily
        /// if it has not been precomputed for this instance yet.
        /// Use this anytime you need the scale part of the determinant without its sign.
        /// </summary>
        public float SqrtDeterminant
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => _sqrtDet ??= (float)Math.Sqrt(Math.Abs(Determinant));
        }

        /// <summary>
        /// Vertical scale in the transform. Lazily computed together with the rotation,
        /// reflection and sheer components; <c>null</c> if the transform is degenerate.
        /// </summary>
        public float? VerticalScale
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get
            {
                // ReSharper disable once PossibleInvalidOperationException
                if (_verticalScale == null && _isValid)
                {
                    _computeInvariants();
                }

                return _verticalScale;
            }
        }

        /// <summary>
        /// Returns the signed counter-clockwise rotation component of the transform.
        /// See <see cref="VerticalScale" />.
        /// </summary>
        public float Rotation
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get
            {
                if (_rotation == null && _isValid)
                {
                    _computeInvariants();
                }

                return _rotation ?? 0;
            }
        }

        /// <summary>
        /// If the horizontal axis (x-axis) reflection component of the transform is nontrivial,
        /// <c>-1</c> is returned, <c>1</c> otherwise.
        /// See <see cref="VerticalScale" />.
        /// </summary>
        public int XReflection
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get
            {
                if (_xReflection == null && _isValid)
                {
                    _computeInvariants();
                }

                return _xReflection ?? 1;
            }
        }

        /// <summary>
        /// If the vertical axis (y-axis) reflection component of the transform is nontrivial,
        /// <c>-1</c> is returned, <c>1</c> otherwise.
        /// See <see cref="VerticalScale" />.
        /// </summary>
        public int YReflection
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get
            {
                if (_yReflection == null && _isValid)
                {
                    _computeInvariants();
                }

                return _yReflection ?? 1;
            }
        }

        /// <summary>
        /// The sheer factor / ratio in the transform. See <see cref="VerticalScale" />.
        /// </summary>
        public float SheerFactor
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get
            {
                if (_sheerFactor == null && _isValid)
                {
                    _computeInvariants();
                }

                return _sheerFactor ?? 0;
            }
        }

        [JsonIgnore]
        [Pure]
        public InnerAffineTransform Inverse
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get
            {
                if (_inverse != null)
                {
                    return _inverse;
                }

                var determinant = Determinant;
                // This tolerance (1e-9) is smaller than the decomposition's (1e-7), so a transform
                // can be invertible while VerticalScale is null.
                if (Math.Abs(determinant) < 1e-9)
                {
                    throw new InvalidOperationException("The transform cannot be inverted.");
                }

                // Uses the adjugate divided by the determinant. Example: (2, 0, 0, 4) inverts to
                // (0.5, 0, 0, 0.25).
                var invDet = 1f / determinant;
                _inverse = new InnerAffineTransform(
                    M22 * invDet,
                    -M12 * invDet,
                    -M21 * invDet,
                    +M11 * invDet
                );

                return _inverse;
            }
        }

        /// <summary>
        /// Multiplies (composes) the two transforms.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static InnerAffineTransform operator *(InnerAffineTransform left, InnerAffineTransform right) =>
            new(
                left.M11 * right.M11 + left.M12 * right.M21,
                left.M11 * right.M12 + left.M12 * right.M22,
                left.M21 * right.M11 + left.M22 * right.M21,
                left.M21 * right.M12 + left.M22 * right.M22,
                left._det * right._det,
                left._sqrtDet * right._sqrtDet
            );

        /// <summary>
        /// Multiplies the transform by a scalar.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static InnerAffineTransform operator *(float left, InnerAffineTransform right) =>
            new(
                left * right.M11,
                left * right.M12,
                left * right.M21,
                left * right.M22,
                left * left * right._det,
                Math.Abs(left) * right._sqrtDet
            );

        /// <summary>
        /// Multiplies the transform by a scalar.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static InnerAffineTransform operator *(InnerAffineTransform left, float right) => right * left;

        /// <summary>
        /// Divides the transform by a scalar.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static InnerAffineTransform operator /(InnerAffineTransform left, float right) => left * (1f / right);

        /// <summary>
        /// Applies transform to a vector. I.e. use the input vector to define a change of basis on the
        /// simplest basis (i.e. by interpreting its coordinates under the simplest basis of the space as
        /// a matrix of the change of basis for the space) and then apply the change of basis to all
        /// vectors; which in this case yields just a vector expression relative to the simplest basis,
        /// i.e. exactly what we need to apply a linear transformation to a basisvector.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Point operator *(InnerAffineTransform transform, Point vector) =>
            new(
                transform.M11 * vector.X + transform.M12 * vector.Y,
                transform.M21 * vector.X + transform.M22 * vector.Y
            );

        /// <summary>
        /// Applies transform to a vector. I.e. use the input vector to define a change of basis on the
        /// simplest basis (i.e. by interpreting its coordinates under the simplest basis of the space as
        /// a matrix of the change of basis for the space) and then apply the change of basis to all
        /// vectors; which in this case yields just a vector expression relative to the simplest basis,
        /// i.e. exactly what we need to apply a linear transformation to a basis vector above.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector operator *(InnerAffineTransform transform, Vector vector) =>
            new(
                transform.M11 * vector.X + transform.M12 * vector.Y,
                transform.M21 * vector.X + transform.M22 * vector.Y
            );

        /// <inheritdoc />
        public override bool Equals(object obj) =>
            obj != null && (ReferenceEquals(obj, this) || obj.GetType() == GetType() && Equals((InnerAffineTransform)obj));

        /// <inheritdoc />
        public bool Equals(InnerAffineTransform other)
        {
            if (other is null)
            {
                return false;
            }
            if (ReferenceEquals(other, this))
            {
                return true;
            }
            return M11.Equals(other.M11) && M12.Equals(other.M12) && M21.Equals(other.M21) && M22.Equals(other.M22);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = M11.GetHashCode();
                hashCode = (hashCode * 397) ^ M12.GetHashCode();
                hashCode = (hashCode * 397) ^ M21.GetHashCode();
                hashCode = (hashCode * 397) ^ M22.GetHashCode();
                return hashCode;
            }
        }

        /// <summary>Equals operator override.</summary>
        public static bool operator ==(InnerAffineTransform left, InnerAffineTransform right) => Equals(left, right);

        /// <summary>Not-equals operator override.</summary>
        public static bool operator !=(InnerAffineTransform left, InnerAffineTransform right) => !Equals(left, right);
    }
}
