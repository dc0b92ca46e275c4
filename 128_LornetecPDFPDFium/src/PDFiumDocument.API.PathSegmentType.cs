namespace Lornetec.PDF.PDFium
{
    public partial class PDFiumDocument
    {
        internal static partial class API
        {
            /// <summary>
            /// Segment kinds of a path point, with PDFium's FPDF_SEGMENT_* values.
            /// </summary>
            public enum PathSegmentType
            {
                FPDF_SEGMENT_UNKNOWN = -1,
                FPDF_SEGMENT_LINETO = 0,
                FPDF_SEGMENT_BEZIERTO = 1,
                FPDF_SEGMENT_MOVETO = 2
            }
        }
    }
}
