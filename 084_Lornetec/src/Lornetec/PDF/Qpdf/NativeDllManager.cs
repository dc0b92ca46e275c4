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
    }
}
