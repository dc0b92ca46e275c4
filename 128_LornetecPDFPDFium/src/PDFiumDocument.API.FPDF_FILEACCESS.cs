using System;
using System.Runtime.InteropServices;

namespace Lornetec.PDF.PDFium
{
    public partial class PDFiumDocument
    {
        internal static partial class API
        {
            /// <summary>
            /// PDFium's FPDF_FILEACCESS record for FPDF_LoadCustomDocument: the file length, the
            /// block-read callback and the opaque parameter handed back to that callback.
            /// </summary>
            internal struct FPDF_FILEACCESS
            {
                // C "unsigned long": pointer-sized on 64-bit Unix, 4 bytes plus padding on Windows.
                public nuint m_FileLength;
                public IntPtr m_GetBlock;
                // A GCHandle is one pointer-sized value, laid out like the native void* m_Param.
                public GCHandle m_Param;
            }
        }
    }
}
