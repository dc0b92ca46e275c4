/*
 * Holds one internal library name constant, visible only within this assembly.
 */
namespace Lornetec.BipartiteMatching
{
    public static class Utils
    {
        internal const string NativeLibraryFile = "bipartitematch";
    }
}
