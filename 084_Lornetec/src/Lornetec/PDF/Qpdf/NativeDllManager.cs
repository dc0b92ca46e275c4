using System.Reflection;
using System.Runtime.InteropServices;

namespace Lornetec.PDF.Qpdf
{
    /// <summary>
    /// The name given here must match the native library shipped alongside the assembly.
    /// </summary>
    public static class NativeDllManager
    {
        #region API

        /// <summary>
        /// The name of the DLL containing the native code.
        /// </summary>
        public static string DllName => "qpdf.dll";

        #endregion API

        #region Library resolution

        private static int _initialized;

        /// <summary>
        /// The DllImports name the library <c>nameof(DllName)</c>; this resolver maps that name to
        /// the real library: <see cref="DllName"/> on Windows, the distribution's libqpdf on Linux.
        /// Installing it a second time does nothing. When another resolver already owns this
        /// assembly (e.g. a NativeLibraryLoader), that one is left in charge.
        /// </summary>
        internal static void Initialize()
        {
            if (Interlocked.Exchange(ref _initialized, 1) != 0)
                return;

            try
            {
                NativeLibrary.SetDllImportResolver(typeof(NativeDllManager).Assembly, Resolve);
            }
            catch (InvalidOperationException)
            {
                // A resolver was already set for this assembly.
            }
        }

        private static IntPtr Resolve(string libraryName, Assembly assembly, DllImportSearchPath? searchPath)
        {
            if (libraryName != nameof(DllName))
                return IntPtr.Zero;

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                return NativeLibrary.Load(DllName, assembly, searchPath);

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                return NativeLibrary.Load("libqpdf.so.29", assembly, searchPath);

            return IntPtr.Zero;
        }

        #endregion Library resolution
    }
}
