using System.Collections.Generic;
using System.Linq;
using Lornetec.Collections;

namespace Lornetec.CDiff.LocalCleanup
{
    /// <summary>
    /// Keeps track of size information about EditScripts, not counting
    /// a given set of ignored characters.
    /// </summary>
    public class ExtendedEditScriptStats
    {
        private readonly List<int> orderedEq;
        private readonly int eqLength;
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
        public int EqLength { get { return eqLength; } }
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
        /// Returns the total length of the Eq, Del and Ins components.
        /// </summary>
        public int TotalLength { get { return eqLength + delLength + insLength; } }
        /// <summary>
        /// Returns the length of the largest Eq component.
        /// </summary>
        public int LargestMatch { get { return orderedEq.Any() ? orderedEq[0] : 0; } }

        /// <summary>
        /// Creates an instance of ExtendedEditScriptStats, which computes the list of lengths of the Eq components of an EditScript.
        /// </summary>
        /// <param name="diff">The EditScript to compute statistics about.</param>
        /// <param name="ignoredChars">A set of characters that will not be counted towards the Length of the resulting diff.</param>
        /// <seealso cref="OrderedEqLengths"/>
        public ExtendedEditScriptStats(EditScript diff, HashSet<char> ignoredChars)
        {
            var eq = new List<int>();
            foreach (var n in diff.Select(node => node.Value))
            {
                // Move nodes carry a cut and a paste, so they are counted with the DelIns nodes, the
                // same way as in EditScriptStats.
                if (n.Op != Op.Eq)
                {
                    // The local name shadows the field of the same name, which is why the field is
                    // written through this.delCount.
                    var delCount = LengthWithoutIgnoredChars(n.Del, ignoredChars);
                    delLength += delCount;
                    // A side made up only of ignored characters has length 0 and is not counted.
                    // For example, if spaces are ignored, deleting "  " adds 0 to DelLength and 0
                    // to DelCount.
                    this.delCount += delCount != 0 ? 1 : 0;

                    var insCount = LengthWithoutIgnoredChars(n.Ins, ignoredChars);
                    this.insLength += insCount;
                    this.insCount += insCount != 0 ? 1 : 0;
                }
                else
                {
                    int currEqLen = LengthWithoutIgnoredChars(n.Eq, ignoredChars);
                    eqLength += currEqLen;
                    // The stored Eq lengths also exclude ignored characters, so a list entry can
                    // be 0.
                    eq.Add(currEqLen);
                }
            }

            orderedEq = eq.OrderByDescending(x => x).ToList();
        }

        private static int LengthWithoutIgnoredChars(System.Text.StringBuilder c, HashSet<char> e)
        {
            // Counts every occurrence of each ignored character. With "a b " and ignored chars { '
            // ' }, the result is 4 - 2 = 2.
            return c.Length - c.ToString().Count(e.Contains);
        }
    }
}
