/*
 * Declares three cdecl overloads of the native qpdf_main entry point that differ only in argv
 * type; once NativeDllManager's resolver is installed, it maps the library name "DllName" to the
 * platform's qpdf library.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Lornetec.PDF.Qpdf
{
    public static unsafe partial class QpdfNative
    {
        #region Application calls

        [DllImport(nameof(NativeDllManager.DllName), CallingConvention = CallingConvention.Cdecl)]
        public static extern int qpdf_main(int argc, byte[] argv);

        [DllImport(nameof(NativeDllManager.DllName), CallingConvention = CallingConvention.Cdecl)]
        public static extern int qpdf_main(int argc, sbyte** argv);

        /// <summary>
        /// Custom_qpdf_main calls this overload, passing the pinned bytes of its array of string
        /// pointers.
        /// </summary>
        [DllImport(nameof(NativeDllManager.DllName), CallingConvention = CallingConvention.Cdecl)]
        public static extern int qpdf_main(int argc, byte** argv);

        #endregion Application calls
    }
}
