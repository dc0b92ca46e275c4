using System.Collections.Generic;
using System.Linq;
using Lornetec.Collections;

namespace Lornetec.CDiff.LocalCleanup
{
    /// <summary>
    /// Keeps track of size information about EditScripts.
    /// For a more detailed version of this class, see ExtendedEditScriptStats.
    /// </summary>
    /// <seealso cref="ExtendedEditScriptStats"/>
    public class EditScriptStats
    {
        /// <summary>
        /// Eq lengths are stored sorted from longest to shortest, so callers can read the largest
        /// match first.
        /// </summary>
        private readonly List<int> orderedEq;
        private readonly int delLength;
        private readonly int insLength;
        private readonly int delCount;
        private readonly int insCount;

        /// <summary>
        /// Returns all of the lengths of the Eq components, orderd in descending order.
        /// </summary>
        public List<int> OrderedEqLengths { get { return orderedEq; } }

        /// <summary>
        /// Returns the total length of the Eq components.
        /// </summary>
        public int EqLength { get { return orderedEq.Sum(); } }

        /// <summary>
        /// Returns the total length of the Del components.
        /// </summary>
        public int DelLength { get { return delLength; } }

        /// <summary>
        /// Returns the total length of the Ins components.
        /// </summary>
        public int InsLength { get { return insLength; } }

        /// <summary>
        /// Returns the total count of the Del components.
        /// </summary>
        public int DelCount { get { return delCount; } }

        /// <summary>
        /// Returns the total count of the Ins components.
        /// </summary>
        public int InsCount { get { return insCount; } }

        /// <summary>
        /// Creates an instance of EditScriptStats, which computes the list of lengths of the Eq components of an EditScript.
        /// </summary>
        /// <param name="diff">The EditScript to compute statistics about.</param>
        public EditScriptStats(EditScript diff)
        {
            var eq = new List<int>();
            // Move nodes carry a cut and a paste, so they are counted with the DelIns nodes.
            foreach (var n in diff.Select(node => node.Value))
            {
                if (n.Op != Op.Eq)
                {
                    delLength += n.Del.Length;
                    insLength += n.Ins.Length;
                    // A count goes up only for a non-empty side. A DelIns with a 3-character
                    // delete and an empty insert adds 1 to DelCount and 0 to InsCount.
                    delCount += n.Del.Length > 0 ? 1 : 0;
                    insCount += n.Ins.Length > 0 ? 1 : 0;
                }
                else
                {
                    eq.Add(n.Eq.Length);
                }
            }

            // EqLength sums this list again on every call instead of caching the total.
            orderedEq = eq.OrderByDescending(x => x).ToList();
        }

        public override string ToString()
        {
            return $"(Del, Ins, Eq) = ({DelLength}, {InsLength}, {EqLength})";
        }

    }
}
