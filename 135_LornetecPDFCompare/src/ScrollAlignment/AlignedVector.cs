/*
 * Holds a displacement in the same UV coordinates as AlignedPosition, with scaling, a dot product
 * and a lazily cached Euclidean length.
 */
using System;

namespace Lornetec.PDF.Compare.ScrollAlignment
{
    /// <summary>
    /// The vector from LDocumentPos to RDocumentPos in UV coordinates.
    /// </summary>
    [Serializable]
    internal sealed class AlignedVector
    {
        public readonly double U;
        public readonly double V;
        private double? _length;

        public AlignedVector(double u, double v)
        {
            U = u;
            V = v;
        }

        public static AlignedVector FromDocumentVector(double x, double y)
        {
            // Applies the same sum and difference as positions do: x 10 and y 4 give U 14 and V 6.
            return new AlignedVector(x + y, x - y);
        }

        public override string ToString()
        {
            return $"AlignedVector(u: {U}, v: {V})";
        }

        public static AlignedVector operator *(AlignedVector vector, double scalar)
        {
            return new AlignedVector(vector.U * scalar, vector.V * scalar);
        }

        public static AlignedVector operator *(double scalar, AlignedVector vector)
        {
            return new AlignedVector(vector.U * scalar, vector.V * scalar);
        }

        public static double operator *(AlignedVector firstVector, AlignedVector secondVector)
        {
            return firstVector.U*secondVector.U + firstVector.V*secondVector.V;
        }

        public double Length
        {
            // Computed on first read and kept in _length; U and V are readonly, so the cached
            // value stays correct.
            get { return _length ?? (_length = Math.Sqrt(U*U + V*V)).Value; }
        }
    }
}
