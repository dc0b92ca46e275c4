using System;
using System.Runtime.InteropServices;

namespace Lornetec.PDF.PDFium
{
    public partial class PDFiumDocument
    {
        internal static partial class API
        {
            /// <summary>
            /// PDFium's FPDF_FILEWRITE record (version and WriteBlock callback) followed by the
            /// registered stream pointer, so the callback, which receives a pointer to this record,
            /// can find the stream to write to.
            /// </summary>
            [StructLayout(LayoutKind.Sequential)]
            private class FileWrite
            {
                public int Version;
                public IntPtr WriteBlock;
                public IntPtr StreamPointer;
            }
        }
    }
}
