namespace Lornetec.PDF.PDFium
{
    /// <summary>
    /// An enumeration of the four standard rotation angles, which correspond to PDF rotations.
    /// </summary>
    public enum PageRotation
    {
        /// <summary>
        /// Denotes a PDF rotation angle of 0 degrees.
        /// </summary>
        NoRotation = 0,

        /// <summary>
        /// Denotes a PDF rotation angle of 90 degrees.
        /// </summary>
        Clockwise90Degrees = 1,

        /// <summary>
        /// Denotes a PDF rotation angle of 180 degrees.
        /// </summary>
        Clockwise180Degrees = 2,

        /// <summary>
        /// Denotes a PDF rotation angle of 270 degrees.
        /// </summary>
        Clockwise270Degrees = 3,
    }
}
