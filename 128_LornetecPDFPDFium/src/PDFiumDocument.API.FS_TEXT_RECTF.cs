namespace Lornetec.PDF.PDFium
{
    public partial class PDFiumDocument
    {
        internal static partial class API
        {
            /// <summary>
            /// A structure containing Rectangular boundary information for a text.
            /// </summary>
            /// <remarks>
            /// Note that this class does not need to be cleaned up as unlike <see cref="FPDF_RECTF" />,
            /// <see cref="FPDF_RECT" />, and <see cref="FPDF_POINTF" />, none of its methods are implemented
            /// and it is an entirely self-contained structure.
            /// </remarks>
            public struct FS_TEXT_RECTF
            {
                /// <summary>
                /// The x coordinate of the left edge of the rectangle for this text.
                /// </summary>
                public readonly float Left;

                /// <summary>
                /// The y coordinate of the top edge of the rectangle for this text.
                /// </summary>
                public readonly float Top;

                /// <summary>
                /// The x coordinate of the right edge of the rectangle for this text.
                /// </summary>
                public readonly float Right;

                /// <summary>
                /// The y coordinate of the bottom edge of the rectangle for this text.
                /// </summary>
                public readonly float Bottom;
            }
        }
    }
}
