using System.Diagnostics;

namespace Lornetec.Utilities
{
    /// <summary>
    /// Marks code that only the library's own (in-house) code runs, such as the constructors of
    /// the internal read-only views. The call documents the boundary; it has no effect at run
    /// time and is compiled only into debug builds.
    /// </summary>
    internal static class CodePackedScope
    {
        [Conditional("DEBUG")]
        public static void ExecutingInHouse()
        {
        }
    }
}
