/*
 * Clockwise page rotation in quarter turns: the value times 90 gives degrees, so
 * Clockwise270Degrees is 3.
 */
namespace Lornetec.PDF.PDFium
{
    public partial class PDFiumDocument
    {
        internal static partial class API
        {
            /// <summary>
            /// The possible page rotation values.
            /// </summary>
            public enum PageRotation
            {
                NoRotation = 0,
                Clockwise90Degrees = 1,
                Clockwise180Degrees = 2,
                Clockwise270Degrees = 3,
            }
        }
    }
}
