/*
 * Groups a comparison's output: two integer lists plus nested lists of Change objects.
 */
using System.Collections.Generic;

using Lornetec.PDF.Compare.Changes;

namespace Lornetec.PDF.Compare
{
    sealed class ComparisonResults
    {
        public List<int> A { get; set; }
        public List<int> B { get; set; }
        public List<List<Change>> Changes { get; set; }
    };
}
