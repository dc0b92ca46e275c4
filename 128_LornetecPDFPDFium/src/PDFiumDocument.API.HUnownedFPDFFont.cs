using System.Runtime.ConstrainedExecution;
using Microsoft.Win32.SafeHandles;

namespace Lornetec.PDF.PDFium
{
    public partial class PDFiumDocument
    {
        internal static partial class API
        {
            /// <summary>
            /// This type models a handle to a font in the PDDocument whose resource is not released by this handle.
            /// </summary>
            public sealed class HUnownedFPDFFont : SafeHandleZeroOrMinusOneIsInvalid
            {
                /// <summary>
                /// Constructs a HUnownedFPDFFont.
                /// </summary>
                public HUnownedFPDFFont() : base(true) { }

                /// <summary>
                /// Nothing is released, as the font resource is not owned by this handle.
                /// </summary>
                [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
                protected override bool ReleaseHandle() => true;
            }
        }
    }
}
