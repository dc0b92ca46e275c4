using System;

namespace Lornetec.PDF.PDFium
{
    public partial class PDFiumDocument
    {
        internal static partial class API
        {
            /// <summary>The flags to pass to calls of SaveAs.</summary>
            public enum SaveOptions
                : uint //, Flags describing the behaviour of FPDF_SaveAsCopy function.
            {
                /// <summary>
                /// Values are native save flags; 1 and 2 are alternatives and 3 is a separate
                /// option, so these are not combined as bits.
                /// </summary>
                PerformIncrementalSave = 1u, // "1". Incrementally save to the PDFDocument.
                DoNotIncrementalSave = 2u, // "2". A full save to the PDFDocument.
                RemoveSecurity = 3u,
            }
        }
    }
}
