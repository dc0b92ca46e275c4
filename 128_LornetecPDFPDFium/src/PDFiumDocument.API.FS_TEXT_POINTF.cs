namespace Lornetec.PDF.PDFium
{
    public partial class PDFiumDocument
    {
        internal static partial class API
        {
            /// <summary>
            /// A structure containing text point information for points that are in a given text.
            /// </summary>
            /// <remarks>
            /// Note that this class does not need to be cleaned up as unlike <see cref="FPDF_RECTF" />,
            /// <see cref="API.FPDF_RECT" />, and <see cref="FPDF_POINTF" />, none of its methods are implemented
            /// and it is an entirely self-contained structure.
            /// </remarks>
            public struct FS_TEXT_POINTF
            {
                /// <summary>
                /// The x coordinate of this point in the given text.
                /// </summary>
                public readonly float X;

                /// <summary>
                /// The y coordinate of this point in the given text.
                /// </summary>
                public readonly float Y;
            }
        }
    }
}
