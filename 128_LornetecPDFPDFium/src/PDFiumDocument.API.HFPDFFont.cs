using System.Runtime.ConstrainedExecution;
using Microsoft.Win32.SafeHandles;

namespace Lornetec.PDF.PDFium
{
    public partial class PDFiumDocument
    {
        internal static partial class API
        {
            /// <summary>
            /// This type models a handle to a font in the PDDocument.
            /// </summary>
            public sealed partial class HFPDFFont : SafeHandleZeroOrMinusOneIsInvalid
            {
                /// <summary>
                /// Let the API know that we're finished with this resource
                /// (or that its finalizing).
                /// </summary>
                [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
                protected override bool ReleaseHandle()
                {
                    // The return value of the close call is not used, so release always reports
                    // success and the finalizer never raises a release failure for fonts.
                    FPDFFont_CloseNative(handle);
                    return true;
                }
            }
        }
    }
}
