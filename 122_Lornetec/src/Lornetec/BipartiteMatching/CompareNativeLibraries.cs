using Lornetec.CDiff;
using Lornetec.BipartiteMatching.Algorithms;
using Lornetec.Utilities.NetStandard.NativeLibraries;

namespace Lornetec.BipartiteMatching
{
    public static class CompareNativeLibraries
    {
        // Initialize both CDiff and Lornetec.BipartiteMatching native libraries
        // with the specified loader:
        //
        public static void Initialize(INativeLibraryLoader loader)
        {
            // Each type only names its assembly. The loader is initialized once per assembly,
            // CDiff first.
            loader.Initialize(typeof(SuffixAutomaton).Assembly);
            loader.Initialize(typeof(Hungarian).Assembly);
        }
    }
}
