using System;

namespace Lornetec.PDF.Common.Primitives
{
    /// <summary>
    /// Represents any point on a page.
    /// </summary>
    /// <typeparam name="T">
    /// Type of coordinates.
    /// </typeparam>
    public readonly struct Point<T>
    {
        /// <summary>
        /// Immutable pair with no constraint on T and no arithmetic of its own.
        /// </summary>
        private readonly T _x;
        private readonly T _y;

        /// <summary>
        /// X coordinate.
        /// </summary>
        public T X => _x;

        /// <summary>
        /// Y coordinate.
        /// </summary>
        public T Y => _y;

        /// <summary>
        /// Constructor.
        /// </summary>
        public Point(T x, T y)
        {
            _x = x;
            _y = y;
        }

        public void Deconstruct(out T x, out T y)
        {
            x = X;
            y = Y;
        }
    }

    /// <summary>
    /// Maps coordinates from a top-left-origin, y-down frame of the rotated page into the native
    /// y-up frame, with the origin at the visible top-left corner of the crop box.
    /// </summary>
    public static class PageCoordinates
    {
        /// <summary>
        /// Computes translation from different frames (rotation by X, flip y)
        /// to native PDF frame.
        /// </summary>
        public static AffineTransform GetChangeOfBasisTransform(
            int quarterTurnsClockwise,
            Rectangle rawCropBox
        )
        {
            // Normalises any integer, including negative ones, into 0..3. Example: -1 becomes 3
            // and 5 becomes 1.
            var index = ((quarterTurnsClockwise % 4) + 4) % 4;

            switch (index)
            {
                case 0:
                {
                    var (x, y) = rawCropBox.TopLeftCorner;
                    // No rotation: the top-left corner becomes the origin and y is flipped.
                    // Example: with crop top-left (10, 800), the point (10, 800) maps to (0, 0).
                    return new AffineTransform(1, 0, 0, -1, -x, y);
                }
                case 1:
                {
                    // Each rotated case swaps or negates the axes so that the corner shown at the
                    // top left after rotation becomes the origin.
                    var (x, y) = rawCropBox.BottomLeftCorner;
                    return new AffineTransform(0, 1, 1, 0, -y, -x);
                }
                case 2:
                {
                    var (x, y) = rawCropBox.BottomRightCorner;
                    return new AffineTransform(-1, 0, 0, 1, +x, -y);
                }
                case 3:
                {
                    var (x, y) = rawCropBox.TopRightCorner;
                    return new AffineTransform(0, -1, -1, 0, y, x);
                }
                default:
                    // The normalisation keeps the index in 0..3, so this branch is reached only if
                    // that step changes.
                    throw new ArgumentOutOfRangeException(nameof(quarterTurnsClockwise));
            }
        }
    }
}
