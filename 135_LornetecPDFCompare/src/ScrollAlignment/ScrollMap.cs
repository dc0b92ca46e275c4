/*
 * Holds a serializable description of two scroll ranges: each side's total length, page start
 * offsets and change ranges, plus a list of alignment pairs. Both constructors check every
 * collection for null and copy it into an array, so later changes to the caller's sequences do not
 * reach the map. The JSON constructor takes pairs as double arrays, while the other takes tuples
 * and turns each into a two-element array. Both therefore store the same shape. The properties
 * have private setters, so a map does not change after construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Newtonsoft.Json;

namespace Lornetec.PDF.Compare.ScrollAlignment
{
    /// <summary>
    /// A mapping from the scroll positions of the left and right of a document comparison to one another.
    /// </summary>
    [Serializable]
    [DataContract]
    public class ScrollMap
    {
        [DataMember]
        public double LeftLength { get; private set; }

        [DataMember]
        public double RightLength { get; private set; }

        [DataMember]
        public IReadOnlyList<double> LeftPageStarts { get; private set; }

        [DataMember]
        public IReadOnlyList<double> RightPageStarts { get; private set; }

        /// <summary>
        /// Each entry is a double array; the tuple constructor always makes it two elements long,
        /// while the JSON constructor stores whatever arrays it is given.
        /// </summary>
        [DataMember]
        public IReadOnlyList<double[]> LeftChangeRanges { get; private set; }
        
        [DataMember]
        public IReadOnlyList<double[]> RightChangeRanges { get; private set; }

        [DataMember]
        public IReadOnlyList<double[]> AlignmentPoints { get; private set; }

        /// <summary>
        /// Newtonsoft.Json calls this constructor when deserializing and matches its parameter
        /// names to the JSON property names without regard to case, so renaming a parameter or a
        /// property stops saved maps from loading correctly.
        /// </summary>
        [JsonConstructor]
        public ScrollMap(
            double leftLength,
            double rightLength,
            IEnumerable<double> leftPageStarts,
            IEnumerable<double> rightPageStarts,
            IEnumerable<double[]> leftChangeRanges,
            IEnumerable<double[]> rightChangeRanges,
            IEnumerable<double[]> alignmentPoints
            )
        {
            Assert.IsNotNull(nameof(leftPageStarts), leftPageStarts);
            Assert.IsNotNull(nameof(rightPageStarts), rightPageStarts);
            Assert.IsNotNull(nameof(leftChangeRanges), leftChangeRanges);
            Assert.IsNotNull(nameof(rightChangeRanges), rightChangeRanges);
            Assert.IsNotNull(nameof(alignmentPoints), alignmentPoints);

            this.LeftLength = leftLength;
            this.RightLength = rightLength;
            // ToArray copies the sequence, so the stored list holds the values as they were at
            // construction.
            this.LeftPageStarts = leftPageStarts.ToArray();
            this.RightPageStarts = rightPageStarts.ToArray();
            this.LeftChangeRanges = leftChangeRanges.ToArray();
            this.RightChangeRanges = rightChangeRanges.ToArray();
            this.AlignmentPoints = alignmentPoints.ToArray();
        }

        public ScrollMap(
            double leftLength,
            double rightLength,
            IEnumerable<double> leftPageStarts,
            IEnumerable<double> rightPageStarts,
            IEnumerable<Tuple<double, double>> leftChangeRanges,
            IEnumerable<Tuple<double, double>> rightChangeRanges,
            IEnumerable<Tuple<double, double>> alignmentPoints
        )
        {
            Assert.IsNotNull(nameof(leftPageStarts), leftPageStarts);
            Assert.IsNotNull(nameof(rightPageStarts), rightPageStarts);
            Assert.IsNotNull(nameof(leftChangeRanges), leftChangeRanges);
            Assert.IsNotNull(nameof(rightChangeRanges), rightChangeRanges);
            Assert.IsNotNull(nameof(alignmentPoints), alignmentPoints);

            this.LeftLength = leftLength;
            this.RightLength = rightLength;
            this.LeftPageStarts = leftPageStarts.ToArray();
            this.RightPageStarts = rightPageStarts.ToArray();
            // Each tuple becomes a two-element array; e.g. Tuple.Create(10.5, 20.0) is stored as
            // new[] {10.5, 20.0}, the same form the JSON constructor receives.
            this.LeftChangeRanges = leftChangeRanges.Select(tuple => new[] {tuple.Item1, tuple.Item2}).ToArray();
            this.RightChangeRanges = rightChangeRanges.Select(tuple => new[] { tuple.Item1, tuple.Item2 }).ToArray();
            this.AlignmentPoints = alignmentPoints.Select(tuple => new[] { tuple.Item1, tuple.Item2 }).ToArray();
        }
    }
}
