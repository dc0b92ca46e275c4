/*
 * Turns "columns from..to must differ" constraints into a nondecreasing boundary-to-boundary
 * mapping with the fewest columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Utilities.NetStandard.Diagnostics;

namespace Lornetec.Docx.Compare.Tables
{
    internal class MappingBuilder
    {
        private readonly Dictionary<int, int> _Constraints;
        private int _CountColumns;

        public MappingBuilder() { _Constraints = new Dictionary<int, int>(); }

        public void Distinguish(int col) { Distinguish(col, col + 1); }

        public void Distinguish(int from, int to)
        {
            Assert.That(from < to, "from < to");
            _CountColumns = System.Math.Max(_CountColumns, to);
            // Only the shortest range per start is kept, because monotonicity implies longer ones.
            if (_Constraints.TryGetValue(from, out var c))
                to = System.Math.Min(to, c);
            _Constraints[from] = to;
        }

        public void Distinguish((int, int) p) { Distinguish(p.Item1, p.Item2); }

        public int[] ExtractMapping()
        {
            var cols = _CountColumns;
            var mapping = Enumerable.Repeat(0, cols + 1).ToArray();

            var lastPreviousModified = 0;

            for (var i = 0; i < cols; i++)
            {
                lastPreviousModified = System.Math.Max(lastPreviousModified, mapping[i]);
                mapping[i] = lastPreviousModified;
                // Example: constraints 0→2 and 2→3 give [0,0,1,2], merging columns 0 and 1 into
                // two columns total.
                if (_Constraints.TryGetValue(i, out var c))
                    mapping[c] = System.Math.Max(mapping[c], lastPreviousModified + 1);
            }

            // The loop never reaches the last boundary, so this closes the final column; an empty
            // builder yields [0].
            mapping[cols] = cols == 0
                ? 0
                : System.Math.Max(mapping[cols], lastPreviousModified + 1);

            return mapping;
        }
    }
}
