namespace Lornetec.Utilities.NetStandard
{
    public static partial class Utils
    {
        /// <summary>True when the process runs with 64-bit pointers.</summary>
        public static bool Is64BitProcess => Environment.Is64BitProcess;
    }
}
