using System.Runtime.ConstrainedExecution;
using Lornetec.Utilities.NetStandard.Disposable;
using Microsoft.Win32.SafeHandles;

namespace Lornetec.PDF.PDFium
{
    public partial class PDFiumDocument
    {
        internal static partial class API
        {
            /// <summary>
            /// This type model a handle to an indirect page in the PDDocument, I.e. a Page.
            /// </summary>
            public sealed class HFPDFPage : SafeHandleZeroOrMinusOneIsInvalid
            {
                /// <summary>
                /// <para>Constructs a HFPDFPage bound to a Page</para>
                /// <para>Do not call this directly.</para>
                /// </summary>
                /// <param name="owner">this will be false</param>
                public HFPDFPage(bool owner = false) : base(owner) { }

                /// <summary>
                /// Let the API know that we're finished with this resource (or that its finalizing).
                /// </summary>
                [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
                protected override bool ReleaseHandle() => FPDF_ClosePage(handle);
            }
        }
    }
}
