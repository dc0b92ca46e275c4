namespace Lornetec.PDF.PDFium
{
    public partial class PDFiumDocument
    {
        internal static partial class API
        {
            /// <summary>
            /// A point of a path together with the type of the segment it ends.
            /// </summary>
            private struct FPDF_PATH_POINT
            {
                /// <summary>
                /// Field order and sizes must match the native point record because these are read
                /// by position.
                /// </summary>
                public float X;
                public float Y;
                public PathSegmentType FPDF_SEGMENT_TYPE;
                /// <summary>
                /// Any non-zero value means the segment closes the current subpath.
                /// </summary>
                public int SegmentShouldBeClosed;
            }
        }
    }
}
