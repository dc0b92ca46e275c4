using System;
using System.Linq;
using System.Data;
using System.Runtime.CompilerServices;
using Autofac;
using Lornetec.Utilities;
using Lornetec.Utilities.NetStandard.Disposable;

using Lornetec.PDF.Qpdf;

namespace Lornetec.PDF
{
    #region QPDFExecution
    /// <summary>
    /// This class is used to invoke QPDF, with useful helper wrappers
    /// </summary>
    public static partial class QPDFExecution
    {
        #region Internal methods
        private static int Custom_qpdf_main(params string[] parameters)
        {
            // The native entry expects argv[0] to be the program name, so "qpdf" is prepended;
            // null arguments become empty strings.
            parameters = new[] { "qpdf" }.Concat(parameters.Select(prm => prm ?? string.Empty)).ToArray();

            var managedStrings = parameters.Select(param => new AnsiManagedString(param)).ToList();
            // Disposing this list at the end of the method releases the native strings, so argv is
            // only valid during the call.
            using var unmanagedStrings = new DisposableList<AnsiUnmanagedString>(managedStrings.Select(val => new AnsiUnmanagedString(val)));

            // Convert to array of IntPtr
            var argv = unmanagedStrings.Select(val => val.UnmanagedHandle).ToArray();

            unsafe
            {
                // The handle array is reinterpreted as raw bytes, so the engine reads
                // pointer-sized entries, e.g. 3 handles give 24 bytes on 64-bit.
                fixed (byte* argvPtr = GetBytes(argv))
                {
                    return QpdfNative.qpdf_main(argv.Length, (byte**)argvPtr);
                }
            }
        }

        /// <summary>
        /// Gets the bytes for an array of ints - does not work for arrays of compound types.
        /// From https://stackoverflow.com/questions/537573/how-to-convert-array-of-primitives-into-byte-array-and-viceversa-in-c.
        /// </summary>
        private static unsafe byte[] GetBytes<T>(T[] values) where T: unmanaged
        {
            // Only the first result.Length bytes are copied, which equals the whole array because
            // T is unmanaged.
            var result = new byte[values.Length * sizeof(T)];
            Buffer.BlockCopy(values, 0, result, 0, result.Length);
            return result;
        }
        #endregion Internal methods
    }
    #endregion QPDFExecution
}
