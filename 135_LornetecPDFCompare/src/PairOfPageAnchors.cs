/*
 * Mutable holder that pairs two lists of integers with a nested list of Change lists; its
 * auto-properties store whatever lists are assigned, without checks.
 */
using System.Collections.Generic;

using Lornetec.PDF.Compare.Changes;

namespace Lornetec.PDF.Compare
{
    internal sealed class PairOfPageAnchors
    {
        public List<int> Left { get; set; }
        
        public List<int> Right { get; set; }
        
        public List<List<Change>> ChangesBetweenLeftAndRight { get; set; }
    }
}
