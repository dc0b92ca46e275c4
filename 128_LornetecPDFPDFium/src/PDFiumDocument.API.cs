using System;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using Lornetec.PDF.Common;
using Lornetec.PDF.Common.Drawing;
using Lornetec.PDF.Common.Primitives;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Disposable;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Microsoft.Win32.SafeHandles;
using static Lornetec.PDF.PDFium.PDFiumDocument.API.PathConstants;

namespace Lornetec.PDF.PDFium
{
    public partial class PDFiumDocument
    {
        /// <summary>
        /// An API for using PDFium to interact with the C PDFium API.
        /// </summary>
        internal static partial class API
        {
            /// <summary>
            /// Callback used by PDFium to read a block of data from an input stream.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            private delegate bool FileReadBlockCallback(nint parameter, uint inputPosition, nint destinationBuffer, uint bytesToRead);

            /// <summary>
            /// Callback used by PDFium to write a block of data to an output stream.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            private delegate bool FileWriteBlockCallback(nint fileWriteStructurePointer, nint dataBuffer, uint dataBufferSize);
        }
    }
}
