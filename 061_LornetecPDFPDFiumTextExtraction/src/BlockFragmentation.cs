/*
 * Partitions a reading-ordered list of fragments into contiguous runs, each of which becomes one
 * BlockFragment, by greedily merging neighbouring runs in order of a layout-based merge score.
 * Each Cluster covers a range of input indices. A cluster that has been merged away keeps a parent
 * index, and FindClusterIndex follows these parents back to the surviving cluster.
 * BottomUpFragmentClusterMerging seeds a max-priority queue with scored pairs from
 * CreateInitialMergerEdges, pops the best pair, checks that the entry is still current, merges the
 * two clusters, then queues new pairs with the neighbours on each side.
 * CreateClusterEdgeAssociations uses a left-to-right scanline to find each rectangle's nearest
 * horizontally overlapping neighbour above and below, and these are used to block or veto pairs.
 * CompressBlockFragmentsToMaximumLimit reruns the merging on existing blocks with a target count,
 * and adds a second pass over adjacent pairs only if the first pass stops short of that target.
 */
using Lornetec.PDF.Common.Primitives;
using Lornetec.PDF.PDFium;
using Lornetec.PDF.PDFiumTextExtraction.Fragments;
using Lornetec.PDF.PDFiumTextExtraction.Obstacles;
using Lornetec.Utilities.NetStandard.Algorithms;
using Lornetec.Utilities.NetStandard.DataStructures;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Tuples;

namespace Lornetec.PDF.PDFiumTextExtraction;

/// <summary>
///     <para>
///         Utilities for fragmenting PDF page line fragments into block fragments.
///     </para>
/// </summary>
public static class BlockFragmentation
{
    #region  Nested types

    /// <summary>
    /// Identifies a font by family name and whole-number size, so that two characters with equal
    /// keys count as sharing a font when the merge score compares clusters.
    /// </summary>
    private readonly struct FontSettingsCacheKey : IEquatable<FontSettingsCacheKey>
    {
        public readonly string FamilyName;

        public readonly int FontSize;

        public FontSettingsCacheKey(FontSettings fontSettings)
        {
            FamilyName = fontSettings.FamilyName;
            // The cast truncates toward zero, so sizes 11.2 and 11.9 both give 11 and compare
            // equal.
            FontSize = (int) fontSettings.FontSize;
        }

        public bool Equals(FontSettingsCacheKey other)
        {
            // Family names are compared ordinally (case-sensitive), which matches the string hash
            // used in GetHashCode.
            return string.Equals(FamilyName, other.FamilyName, StringComparison.Ordinal) && FontSize == other.FontSize;
        }

        public override bool Equals(object? obj)
        {
            return obj is FontSettingsCacheKey key && Equals(key);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // The multiply can overflow; unchecked lets it wrap instead of throwing, which is
                // harmless for a hash. A null family name hashes as 0.
                return ((FamilyName is not null ? FamilyName.GetHashCode() : 0) * 397) ^ FontSize;
            }
        }

        public static bool operator ==(FontSettingsCacheKey left, FontSettingsCacheKey right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(FontSettingsCacheKey left, FontSettingsCacheKey right)
        {
            return !left.Equals(right);
        }
    }

    /// <summary>
    /// A contiguous run of input fragments, stored in an array slot at its first index while it
    /// exists. Once it is merged into the preceding run, it stays in the array only as a parent
    /// link for FindClusterIndex.
    /// </summary>
    private sealed class Cluster
    {
        #region  Fields

        /// <summary>
        /// For a live cluster this equals its own array index; for a consumed cluster it is the
        /// index of the cluster it was merged into, possibly shortened later by path compression.
        /// </summary>
        private int _firstFragmentIndex;

        #endregion

        #region  Properties

        /// <summary>
        /// False once this cluster has been merged into the cluster before it.
        /// </summary>
        public bool Exists { get; private set; }

        public int FirstFragmentIndex
        {
            get => _firstFragmentIndex;
            set
            {
                // Only a consumed cluster's index may be rewritten, because a live cluster's first
                // index must stay equal to its array slot for range output and for
                // FindClusterIndex.
                Assert.That(!Exists, "!Exists");
                _firstFragmentIndex = value;
            }
        }

        /// <summary>
        /// Inclusive end of the covered range, so the run holds LastFragmentIndex -
        /// FirstFragmentIndex + 1 fragments.
        /// </summary>
        public int LastFragmentIndex { get; private set; }

        public Rectangle Rectangle { get; private set; }

        public bool IsFannedText { get; private set; }

        /// <summary>
        /// Distinct font keys over every character in the run; the merge score measures font
        /// similarity from these.
        /// </summary>
        public HashSet<FontSettingsCacheKey> FragmentFontSettingsCacheKeys { get; private set; }

        /// <summary>
        /// Indices of clusters that are vertical neighbours of this run but not adjacent to it in
        /// reading order. A merge whose bounding box would intersect one of them is vetoed.
        /// </summary>
        public HashSet<int> EdgeCandidateIndices { get; private set; }

        #endregion

        #region  Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="Cluster" /> class.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="fragment"></param>
        public Cluster(int index, Fragment fragment)
        {
            Exists = true;
            _firstFragmentIndex = index;
            LastFragmentIndex = index;
            Rectangle = fragment.Rectangle;
            // Every character contributes its key; duplicates collapse in the set.
            FragmentFontSettingsCacheKeys = fragment.TextCharacters.Select(c => new FontSettingsCacheKey(c.FontSettings))
                                                    .ToHashSet();
            IsFannedText = fragment.IsFannedText;
            EdgeCandidateIndices = new HashSet<int>();
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="Cluster" /> class.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="blockFragment"></param>
        public Cluster(int index, BlockFragment blockFragment)
        {
            Exists = true;
            _firstFragmentIndex = index;
            LastFragmentIndex = index;
            Rectangle = blockFragment.Rectangle;
            // Same as the line-fragment constructor, but collects font keys from every line of the
            // block.
            FragmentFontSettingsCacheKeys = blockFragment.LineFragments.SelectMany(lineFragment
                                                                                       => lineFragment.TextCharacters
                                                                                  )
                                                         .Select(c => new FontSettingsCacheKey(c.FontSettings))
                                                         .ToHashSet();
            // A block counts as fanned text if any one of its lines is, and the score function
            // then returns 0 for any pair that includes it.
            IsFannedText = blockFragment.LineFragments.Any(frag => frag.IsFannedText);
            EdgeCandidateIndices = new HashSet<int>();
        }

        #endregion

        #region  Methods

        public void Consume(Cluster nextCluster)
        {
            // Only the cluster immediately after this run can be consumed, so the merged range
            // stays contiguous.
            Assert.That(LastFragmentIndex == nextCluster.FirstFragmentIndex - 1, "LastFragmentIndex == nextCluster.FirstFragmentIndex - 1");
            LastFragmentIndex = nextCluster.LastFragmentIndex;
            Rectangle = Rectangle.BoundingRectangle(Rectangle, nextCluster.Rectangle);

            // We can keep either the "from" set or the "to" set, whichever is most efficient.
            if (nextCluster.FragmentFontSettingsCacheKeys.Count < FragmentFontSettingsCacheKeys.Count)
            {
                FragmentFontSettingsCacheKeys.UnionWith(nextCluster.FragmentFontSettingsCacheKeys);
            }
            else
            {
                nextCluster.FragmentFontSettingsCacheKeys.UnionWith(FragmentFontSettingsCacheKeys);
                FragmentFontSettingsCacheKeys = nextCluster.FragmentFontSettingsCacheKeys;
            }

            // Same smaller-into-larger union as for the font keys. Each element therefore moves
            // only when its set at least doubles, which keeps the total merging work near n log n.
            if (nextCluster.EdgeCandidateIndices.Count < EdgeCandidateIndices.Count)
            {
                EdgeCandidateIndices.UnionWith(nextCluster.EdgeCandidateIndices);
            }
            else
            {
                nextCluster.EdgeCandidateIndices.UnionWith(EdgeCandidateIndices);
                EdgeCandidateIndices = nextCluster.EdgeCandidateIndices;
            }

            IsFannedText |= nextCluster.IsFannedText;
            // Candidates that now fall inside the merged range are no longer outside neighbours,
            // so they can no longer veto merges of this cluster.
            EdgeCandidateIndices.RemoveWhere(
                index => index >= FirstFragmentIndex && index <= LastFragmentIndex
            );
            // The consumed cluster drops its sets and rectangle and keeps only its parent link;
            // any later read of those properties returns null.
            nextCluster.Exists = false;
            nextCluster.FragmentFontSettingsCacheKeys = null!;
            nextCluster.Rectangle = null!;
            nextCluster.EdgeCandidateIndices = null!;
            // Set after Exists is cleared, as the setter's assertion requires. This makes the
            // consumed slot point at the absorbing cluster's first index.
            nextCluster.FirstFragmentIndex = FirstFragmentIndex;
        }

        public void ConsumeFragmentMergerClusters(Cluster[] clusters)
        {
            var mergerClusterIndices = new List<int>();
            // Candidates recorded at setup may since have been merged into other clusters. A slot
            // whose first index differs from its own index is consumed, so it is replaced with the
            // index of the live cluster that now covers it.
            EdgeCandidateIndices.RemoveWhere(index =>
                                             {
                                                 if (index != clusters[index].FirstFragmentIndex)
                                                 {
                                                     mergerClusterIndices.Add(FindClusterIndex(clusters, index));
                                                     return true;
                                                 }

                                                 return false;
                                             }
            );
            // Added after RemoveWhere finishes because the set cannot be changed while RemoveWhere
            // is iterating it.
            EdgeCandidateIndices.UnionWith(mergerClusterIndices);
        }

        #endregion
    }

    #endregion

    #region  Members

    /// <summary>
    /// Marks a rectangle with no horizontally overlapping neighbour in that direction.
    /// </summary>
    private const int UNMATCHED = -1;

    /// <summary>
    /// Returns a score for merging two adjacent clusters: higher means more alike. The queue pops
    /// the highest score first, and unless negative merges are allowed only scores above 0 are
    /// queued or merged.
    /// </summary>
    private delegate double ClusterMergeCostFunction(Cluster firstCluster, Cluster secondCluster);

    #endregion

    #region  Methods

    /// <summary>
    ///     <para>
    ///         Given a reading-order-ordered collection of <see cref="Fragment" />s, block fragments them into an ordered
    ///         collection
    ///         of <see cref="BlockFragment" />s.
    ///     </para>
    /// </summary>
    /// <param name="lineFragments">
    ///     The line fragments to fragment into block fragments. Must be ordered in reading order,
    ///     and all of its elements must have the same parent text.
    /// </param>
    /// <param name="horizontalObstacles">
    ///     The horizontal obstacles on the page that might interfere between fragments. If null, no
    ///     horizontal obstacles are considered.
    /// </param>
    /// <param name="pageBounds"></param>
    /// <returns>The block fragments.</returns>
    public static IReadOnlyList<BlockFragment> ClusterAdjacentLineFragmentsIntoBlockFragments(
        IEnumerable<Fragment> lineFragments,
        IEnumerable<HorizontalObstacle>? horizontalObstacles,
        Rectangle pageBounds)
    {
        var lineFragmentsList = lineFragments.AsReadOnlyList();
        var lineFragmentCount = lineFragmentsList.Count;

        // Zero or one fragment needs no merging and returns directly without building clusters.
        if (lineFragmentCount == 0)
        {
            return Array.Empty<BlockFragment>();
        }

        if (lineFragmentCount == 1)
        {
            return new List<BlockFragment>(1)
                   {
                       new(lineFragmentsList)
                   };
        }

        // One cluster per line, so cluster i starts out covering exactly line i.
        var clusters = new Cluster[lineFragmentCount];

        for (var i = 0; i < lineFragmentCount; i++)
        {
            clusters[i] = new Cluster(i, lineFragmentsList[i]);
        }

        // Merges only pairs with a positive score and uses the obstacles. The returned count is
        // used as the result capacity and checked afterwards.
        var blockFragmentCount = BottomUpFragmentClusterMerging(clusters, horizontalObstacles, pageBounds);
        var result = new List<BlockFragment>(blockFragmentCount);

        // Live clusters appear in index order, so their ranges tile the input in reading order
        // without gaps or overlap.
        for (var clusterIndex = 0; clusterIndex < lineFragmentCount; clusterIndex++)
        {
            if (clusters[clusterIndex].Exists)
            {
                result.Add(new BlockFragment(
                    lineFragmentsList.ViewRange(
                        clusters[clusterIndex].FirstFragmentIndex,
                        clusters[clusterIndex].LastFragmentIndex -
                        clusters[clusterIndex].FirstFragmentIndex + 1)
                ));
            }
        }

        // These checks confirm that every line appears exactly once, in the original order and as
        // the same object.
        Assert.That(result.Count == blockFragmentCount, "result.Count == clusterCount");
        Assert.That(result.Sum(blockFragment => blockFragment.LineFragments.Count) == lineFragmentCount, "result.Sum(blockFragment => blockFragment.LineFragments.Count) == n");
        Assert.That(lineFragmentsList
                   .Zip(result.SelectMany(blockFragment => blockFragment.LineFragments), ReferenceEquals).All(),
            "lineFragments\r\n                   .Zip(result.SelectMany(blockFragment => blockFragment.LineFragments), ReferenceEquals).All()");
        return result;
    }

    /// <summary>
    ///     <para>
    ///         Transforms a list of <see cref="BlockFragment" />s to a new list of <see cref="BlockFragment" />s where the new
    ///         list has at most
    ///         <paramref name="maximumBlockFragmentCount" /> elements and thus fragmenting no more than
    ///         <paramref name="maximumBlockFragmentCount" />
    ///         block fragments.
    ///     </para>
    ///     <para>
    ///         This function is useful for when strict constraints on the number of block fragments are enforced.
    ///     </para>
    ///     <para>
    ///         If <paramref name="blockFragments" /> has only one element or has at most
    ///         <paramref name="maximumBlockFragmentCount" />
    ///         elements, a new list containing (references to) the elements of <paramref name="blockFragments" /> is returned.
    ///     </para>
    ///     <para>
    ///         Block fragment compression is performed by a series of pair-wise merger of block fragments.
    ///         The cost of merging two block fragments A and B is defined as the likelihood that A and B are, in fact,
    ///         fragments
    ///         of a single block that should never have been fragmented in the first place. Concretely, this cost is computed
    ///         by a
    ///         decently complicated set of stipulations that try to approximate human eyes.
    ///     </para>
    ///     <para>
    ///         At the start, the cost of merging every single pair of adjacent block fragments is computed. If there are still
    ///         too
    ///         many resulting merged block fragments, then this algorithm continues. At each step of the algorithm, the available
    ///         pairs with the lowest merging cost are merged together and their merging costs are recomputed, and this is
    ///         continued
    ///         until sufficiently many merged block fragments have been merged.
    ///     </para>
    /// </summary>
    /// <remarks>
    ///     <para>In the reference implementation, the running time is <c>O(n log n)</c> (for n block fragments).</para>
    ///     <para>The space complexity is <c>O(n)</c> (for n block fragments).</para>
    /// </remarks>
    /// <param name="blockFragments">The block fragments to reduce in number.</param>
    /// <param name="maximumBlockFragmentCount">The maximum number of block fragments that the result will contain.</param>
    /// <param name="horizontalObstacles">
    ///     The horizontal obstacles on the page that might interfere between fragments. If
    ///     <c>null</c>, no horizontal obstacles are considered.
    /// </param>
    /// <param name="pageBounds"></param>
    /// <returns>A new list of block fragments with at most <paramref name="maximumBlockFragmentCount" /> many elements.</returns>
    public static IReadOnlyList<BlockFragment> CompressBlockFragmentsToMaximumLimit(
        IEnumerable<BlockFragment> blockFragments,
        int maximumBlockFragmentCount,
        IEnumerable<HorizontalObstacle>? horizontalObstacles,
        Rectangle pageBounds)
    {
        // A limit of zero or less cannot be met, so it is rejected before any input is read.
        if (maximumBlockFragmentCount <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(maximumBlockFragmentCount), maximumBlockFragmentCount,
                "maximumBlockFragmentCount must be positive.");
        }

        // A limit of one merges everything, so the lines of all blocks are concatenated in order
        // without scoring.
        if (maximumBlockFragmentCount == 1)
        {
            return new List<BlockFragment>(1)
                   {
                       new(blockFragments.SelectMany(blockFragment => blockFragment.LineFragments))
                   };
        }

        var blockFragmentsList = blockFragments.AsReadOnlyList();
        var blockFragmentCount = blockFragmentsList.Count;

        // Already within the limit: returns a new list holding the same block objects.
        if (blockFragmentCount <= maximumBlockFragmentCount)
        {
            return blockFragmentsList.ToList();
        }

        // One cluster per input block; ranges found here index into blockFragmentsList rather than
        // into lines.
        var clusters = new Cluster[blockFragmentCount];

        for (var i = 0; i < blockFragmentCount; i++)
        {
            clusters[i] = new Cluster(i, blockFragmentsList[i]);
        }

        // Negative scores are allowed so that the pass can keep merging toward the target. It can
        // still stop above the target once the queue runs out, because blocked pairs and vetoed
        // merges are never queued again.
        var clusterCount = BottomUpFragmentClusterMerging(clusters, horizontalObstacles, pageBounds,
            allowNegativeScoreMergers: true, targetNumberOfClusters: maximumBlockFragmentCount);
        var reducedResult = new List<BlockFragment>(clusterCount);

        foreach (var cluster in clusters)
        {
            if (cluster.Exists)
            {
                reducedResult.Add(new BlockFragment(
                    blockFragmentsList.ViewRange(cluster.FirstFragmentIndex,
                            cluster.LastFragmentIndex - cluster.FirstFragmentIndex + 1)
                        .SelectMany(blockFragment => blockFragment.LineFragments)));
            }
        }

        Assert.That(reducedResult.Count == clusterCount, "result.Count == clusterCount");

        // Second pass over the blocks from the first pass, used only when the first pass ended
        // above the limit.
        if (clusterCount > maximumBlockFragmentCount)
        {
            var reducedClusters = new Cluster[clusterCount];

            for (var lineFragmentIndex = 0; lineFragmentIndex < clusterCount; lineFragmentIndex++)
            {
                reducedClusters[lineFragmentIndex] = new Cluster(lineFragmentIndex, reducedResult[lineFragmentIndex]);
            }

            // With consumeClusters true and no obstacles, every adjacent pair is queued and the
            // neighbour veto is skipped, so merging can continue until the target is reached.
            var reducedClusterCount = BottomUpFragmentClusterMerging(reducedClusters,
                horizontalObstacles: null,
                pageBounds,
                allowNegativeScoreMergers: true,
                consumeClusters: true,
                targetNumberOfClusters: maximumBlockFragmentCount);
            var doubleReducedResult = new List<BlockFragment>(reducedClusterCount);

            foreach (var cluster in reducedClusters)
            {
                if (cluster.Exists)
                {
                    doubleReducedResult.Add(new BlockFragment(
                        reducedResult.ViewRange(cluster.FirstFragmentIndex,
                                cluster.LastFragmentIndex - cluster.FirstFragmentIndex + 1)
                            .SelectMany(blockFragment => blockFragment.LineFragments)));
                }
            }

            Assert.That(doubleReducedResult.Count == reducedClusterCount, "reducedResult.Count == reducedClusterCount");
            reducedResult = doubleReducedResult;
        }

        // These checks confirm that the limit holds and that all lines survive in their original
        // order as the same objects.
        Assert.That(reducedResult.Count <= maximumBlockFragmentCount, "result.Count <= maximumBlockFragmentCount");
        Assert.That(reducedResult.Sum(blockFragment => blockFragment.LineFragments.Count) ==
                    blockFragmentsList.Sum(blockFragment => blockFragment.LineFragments.Count), "result.Sum(blockFragment => blockFragment.LineFragments.Count) ==\r\n                    blockFragments.Sum(blockFragment => blockFragment.LineFragments.Count)");
        Assert.That(reducedResult.SelectMany(blockFragment => blockFragment.LineFragments)
                                 .Zip(blockFragmentsList.SelectMany(blockFragment => blockFragment.LineFragments),
                                      ReferenceEquals).All(), "result.SelectMany(blockFragment => blockFragment.LineFragments)\r\n                          .Zip(blockFragments.SelectMany(blockFragment => blockFragment.LineFragments),\r\n                               ReferenceEquals).All()");
        return reducedResult;
    }

    /// <summary>
    /// Returns two arrays indexed like the input. Item1 holds each rectangle's nearest horizontally
    /// overlapping rectangle above, and Item2 the nearest below, with UNMATCHED where there is
    /// none. Smaller Top values count as higher.
    /// </summary>
    internal static NotNullTuple<int[], int[]> CreateClusterEdgeAssociations(IReadOnlyList<Rectangle> rectangles)
    {
        var rectangleCount = rectangles.Count;
        var upwardMatchIndex = new int[rectangleCount];
        var downwardMatchIndex = new int[rectangleCount];

        for (var i = 0; i < rectangleCount; i++)
        {
            upwardMatchIndex[i] = UNMATCHED;
            downwardMatchIndex[i] = UNMATCHED;
        }

        // The rectangles whose horizontal span currently contains the scan position, ordered by
        // Top with the index breaking ties.
        var currentlyActiveRectangleTops =
            new SortedSet<ComparableTuple<double, int>>(); // Item2 is the index of the rectangle in rectangles.
        // Sentinels for open-ended range views. The index part is irrelevant because only the
        // infinite Top decides where they sort.
        var zerothElementOfEitherTuple = ComparableTuple.Create(double.NegativeInfinity, 0);
        var maximumElementOfEitherTuple = ComparableTuple.Create(double.PositiveInfinity, 0);

        // Events sweep along the x axis. A rectangle is active between its Left and Right, so each
        // matched pair overlaps horizontally.
        Scanline.Scan(rectangles, rectangle => rectangle.Left, rectangle => rectangle.Right,
            (rectangle, scanEvent) =>
            {
                var currentIndex = scanEvent.ItemIndex;
                var rectangleTop = new ComparableTuple<double, int>(rectangle.Top, currentIndex);

                if (scanEvent.IsRangeStart)
                {
                    // The current rectangle is not yet in the set, so this view holds only active
                    // rectangles that sort before it. Its maximum is therefore the closest
                    // rectangle above.
                    var upwardCandidates =
                        currentlyActiveRectangleTops.GetViewBetween(zerothElementOfEitherTuple, rectangleTop);

                    if (upwardCandidates.Count > 0)
                    {
                        var upwardMatch = upwardCandidates.Max!;
                        Assert.That(upwardMatchIndex[currentIndex] == UNMATCHED, "upwardMatchIndex[currentIndex] == UNMATCHED");
                        upwardMatchIndex[currentIndex] = upwardMatch.Item2;

                        var existingDownwardMatch =
                            downwardMatchIndex[upwardMatch.Item2]; // It's allowed to be UNMATCHED.

                        // The rectangle above may already have a downward match. It is replaced
                        // when that match's Top is lower than the current one's, so each rectangle
                        // keeps the closest rectangle below it. Example: tops 10 (above), 50 (old
                        // match), 30 (current): since 50 > 30, the current rectangle becomes the
                        // match.
                        if (existingDownwardMatch == UNMATCHED ||
                            rectangles[existingDownwardMatch].Top > rectangle.Top)
                        {
                            downwardMatchIndex[upwardMatch.Item2] = currentIndex;
                        }
                    }

                    // Active rectangles sorting after the current one; the minimum is the closest
                    // rectangle below.
                    var downwardCandidates =
                        currentlyActiveRectangleTops.GetViewBetween(rectangleTop, maximumElementOfEitherTuple);

                    if (downwardCandidates.Count > 0)
                    {
                        var downwardMatch = downwardCandidates.Min!;
                        Assert.That(downwardMatchIndex[currentIndex] == UNMATCHED, "downwardMatchIndex[currentIndex] == UNMATCHED");
                        downwardMatchIndex[currentIndex] = downwardMatch.Item2;

                        var existingUpwardMatch =
                            upwardMatchIndex[downwardMatch.Item2]; // It's allowed to be UNMATCHED.

                        // The reverse update for the rectangle below. The current rectangle
                        // replaces its upward match when the old match's Bottom is higher than the
                        // current Bottom.
                        if (existingUpwardMatch == UNMATCHED ||
                            rectangles[existingUpwardMatch].Bottom < rectangle.Bottom)
                        {
                            upwardMatchIndex[downwardMatch.Item2] = currentIndex;
                        }
                    }

                    // Added only after both lookups, so a rectangle is never matched with itself.
                    currentlyActiveRectangleTops.Add(rectangleTop);
                }
                else
                {
                    // The tuple equals the one added at the start event, so removal finds the same
                    // entry.
                    currentlyActiveRectangleTops.Remove(rectangleTop);
                }
            });

        return NotNullTuple.Create(upwardMatchIndex, downwardMatchIndex);
    }

    /// <summary>
    /// Builds the scoring closure once per merging run, capturing the page scale factor.
    /// </summary>
    private static ClusterMergeCostFunction CreateClusterMergeCostFunction(Size pageSize)
    {
        // Every distance used below is multiplied by this factor, so fixed thresholds such as 6
        // and 12 apply to distances on that scaled basis.
        var pageSizeRatio = TextExtractionUtilities.A4PageSizeRatio(pageSize);

        double ClusterMergeCost(Cluster firstCluster, Cluster secondCluster)
        {
            // Fanned text scores 0, which blocks the merge unless negative merges are allowed; in
            // that case it ranks between positive and negative pairs.
            if (firstCluster.IsFannedText || secondCluster.IsFannedText)
            {
                return 0;
            }

            var firstRect = firstCluster.Rectangle;
            var secondRect = secondCluster.Rectangle;

            var fragmentFontSettingsCacheKeys = firstCluster.FragmentFontSettingsCacheKeys;
            var secondFragmentFontSettingsCacheKeys = secondCluster.FragmentFontSettingsCacheKeys;

            // Negative when the two spans do not overlap horizontally.
            var horizontalOverlap = Math.Min(firstRect.Right, secondRect.Right)
                                  - Math.Max(firstRect.Left, secondRect.Left);

            var narrowerRect = Math.Min(firstRect.Width, secondRect.Width);

            // Normalizer that leans on the narrower width, with the wider one capped at five times
            // the narrower. Example: widths 100 and 300 give 70 + 0.3 × min(500, 300) = 160.
            var t = 0.7 * narrowerRect
                    + 0.3 * Math.Min(5 * narrowerRect, Math.Max(firstRect.Width, secondRect.Width));

            var normalizedOverlap = horizontalOverlap / t;

            // The gap from the first cluster's bottom to the second's top. It is negative when the
            // second starts above the first's bottom.
            var verticalDistance = (secondRect.Top - firstRect.Bottom) * pageSizeRatio;

            // Gap thresholds that scale with the narrower width but are capped at 6 and 12.
            // Example: with a narrower width of 40 and a factor of 1, the limits are 4 and 12.
            var lowerLimit = Math.Min(6.0, 0.1 * narrowerRect * pageSizeRatio);
            var upperLimit = Math.Min(12.0, 0.4 * narrowerRect * pageSizeRatio);

            // Counts shared keys by iterating the smaller set and looking each one up in the
            // larger. The count is divided by a mix that weights the smaller set size by 0.7 and
            // each set size by 0.15. Example: sizes 2 and 4 sharing 2 give 2 / (1.4 + 0.3 + 0.6) ≈
            // 0.87. An empty set gives 0.
            var sharedFragmentFontSettingsCacheKeyRatio = fragmentFontSettingsCacheKeys.Count == 0 ||
                                                secondFragmentFontSettingsCacheKeys.Count == 0
                                                  ? 0
                                                  : (double) (fragmentFontSettingsCacheKeys.Count <
                                                              secondFragmentFontSettingsCacheKeys.Count
                                                                  ? fragmentFontSettingsCacheKeys.Count(
                                                                      secondFragmentFontSettingsCacheKeys.Contains)
                                                                  : secondFragmentFontSettingsCacheKeys.Count(
                                                                      fragmentFontSettingsCacheKeys.Contains)) /
                                                    (0.7 * Math.Min(fragmentFontSettingsCacheKeys.Count,
                                                         secondFragmentFontSettingsCacheKeys.Count) +
                                                     0.15 * fragmentFontSettingsCacheKeys.Count +
                                                     0.15 * secondFragmentFontSettingsCacheKeys.Count);

            const double IndentDecreaseThreshold = 0.5;

            // Score starts at -20. The three parts add at most 25, 10 and 12, so the maximum is
            // 27.
            var score = -20.0;

            // Full overlap adds 25. Between 0.5 and 1 the bonus moves linearly from 11 to 25, and
            // between 0 and 0.5 from 0 to 11. Example: an overlap of 100 over the normalizer 160
            // gives 0.625, so 0.25 × 25 + 0.75 × 11 = 14.5.
            if (normalizedOverlap >= 1)
            {
                score += 25;
            }
            else if (normalizedOverlap >= IndentDecreaseThreshold)
            {
                var t1 = (normalizedOverlap - IndentDecreaseThreshold) / (1 - IndentDecreaseThreshold);

                Assert.That(t1 is >= 0 and <= 1, "t >= 0 && t <= 1");

                score += t1 * 25 + (1 - t1) * 11;
            }
            else if (normalizedOverlap >= 0)
            {
                var t1 = normalizedOverlap / IndentDecreaseThreshold;

                Assert.That(t1 is >= 0 and <= 1, "t >= 0 && t <= 1");

                score += t1 * 11 + (1 - t1) * 0;
            }
            else
            {
                // With no horizontal overlap, the penalty grows with the scaled gap as 10 ×
                // (log10(10 + d) − 1). A gap of 0 costs 0 and a gap of 90 costs 10.
                var verticalDistanceFragment = firstRect.HorizontalDistanceTo(secondRect) * pageSizeRatio;

                score -= 10 * (Math.Log10(10 + verticalDistanceFragment) - 1);
            }

            // If the second cluster starts more than 70% of the first's height above the first's
            // bottom, the clusters overlap heavily. The score gets +10 minus 30 times the square
            // root of the excess, so even a small excess costs a lot.
            if (verticalDistance < -(0.7 * firstRect.Height * pageSizeRatio))
            {
                var overlap = -verticalDistance - (0.7 * firstRect.Height * pageSizeRatio);

                score += 10;

                score -= 30 * Math.Sqrt(overlap);
            }
            else if (verticalDistance <= lowerLimit)
            {
                score += 10;
            }
            else if (verticalDistance <= upperLimit)
            {
                // Between the two limits the bonus falls linearly from 10 to 5. Example: limits 4
                // and 12 with a gap of 8 give t1 = 0.5 and a bonus of 7.5.
                var t1 = (verticalDistance - lowerLimit) / (upperLimit - lowerLimit);

                Assert.That(t1 is >= 0 and <= 1, "t >= 0 && t <= 1");

                score += t1 * 5 + (1 - t1) * 10;
            }
            else
            {
                // Beyond the upper limit the bonus starts at 5 and falls with the square root of
                // the excess gap, so an excess of 4 gives 5 − 10 = −5.
                score += 5;
                score -= 5 * Math.Sqrt(verticalDistance - upperLimit);
            }

            // A ratio of 1 or more adds 12. From 0.3 to 1 the bonus moves from 8 to 12. Below 0.3
            // it moves from −14 to 8, so clusters with no fonts in common lose 14.
            if (sharedFragmentFontSettingsCacheKeyRatio >= 1)
            {
                score += 12;
            }
            else if (sharedFragmentFontSettingsCacheKeyRatio >= 0.3)
            {
                var t1 = (sharedFragmentFontSettingsCacheKeyRatio - 0.3) / 0.7;

                Assert.That(t1 is >= 0 and <= 1, "t >= 0 && t <= 1");

                score += t1 * 12 + (1 - t1) * 8;
            }
            else
            {
                // The ratio is never negative, so t1 stays within 0 to 1 in this branch.
                var t1 = (sharedFragmentFontSettingsCacheKeyRatio - 0) / 0.3;

                Assert.That(t1 is >= 0 and <= 1, "t >= 0 && t <= 1");

                score += t1 * 8 + (1 - t1) * -14;
            }

            return score;
        }

        return ClusterMergeCost;
    }

    /// <summary>
    /// Returns the scored pairs that start the queue. Each entry's value i stands for merging
    /// cluster i with cluster i + 1. As a side effect, it fills each cluster's
    /// EdgeCandidateIndices.
    /// </summary>
    private static List<PrioritizedValue<double, int>> CreateInitialMergerEdges(
        Cluster[] clusters,
        List<HorizontalObstacle>? orderedHorizontalObstacles,
        ClusterMergeCostFunction clusterMergeCost,
        bool allowNegativeScoreMergers,
        bool consumeClusters)
    {
        var clusterCount = clusters.Length;

        // Adjacent-only mode: every reading-order neighbour pair is scored, with no geometric
        // blocking.
        if (consumeClusters)
        {
            // The capacity is only a guess: all pairs if negative merges are kept, one eighth of
            // them otherwise.
            var allEdges = new List<PrioritizedValue<double, int>>(
                allowNegativeScoreMergers ? clusterCount - 1 : clusterCount / 8);

            for (var i = 0; i < clusterCount - 1; i++)
            {
                var cost = clusterMergeCost(clusters[i], clusters[i + 1]);

                if (allowNegativeScoreMergers || cost > 0)
                {
                    allEdges.Add(new PrioritizedValue<double, int>(cost, i));
                }
            }

            return allEdges;
        }

        // Nearest vertical neighbours, used to keep only pairs that are adjacent both in reading
        // order and geometrically.
        var edgeAssociations = CreateClusterEdgeAssociations(clusters.Select(cluster => cluster.Rectangle).ToList());
        var upwardMatchIndices = edgeAssociations.Item1;
        var downwardMatchIndices = edgeAssociations.Item2;
        var isEdgeBlocked = new bool[clusterCount];

        // Pair i is blocked unless cluster i + 1's nearest rectangle above is i and cluster i's
        // nearest rectangle below is i + 1.
        for (var i = 0; i < clusterCount; i++)
        {
            var upwardMatch = upwardMatchIndices[i];

            if (i > 0 && upwardMatch != i - 1)
            {
                isEdgeBlocked[i - 1] = true;
            }

            if (downwardMatchIndices[i] != i + 1)
            {
                isEdgeBlocked[i] = true;
            }
        }

        // Pairs still open are also blocked when a horizontal obstacle lies between the two
        // clusters.
        if (orderedHorizontalObstacles != null)
        {
            for (var i = 0; i < clusterCount - 1; i++)
            {
                if (!isEdgeBlocked[i] &&
                    AreClustersSeparatedByHorizontalObstacle(clusters[i].Rectangle, clusters[i + 1].Rectangle,
                        orderedHorizontalObstacles))
                {
                    isEdgeBlocked[i] = true;
                }
            }
        }

        for (var i = 0; i < clusterCount; i++)
        {
            var upwardMatch = upwardMatchIndices[i];
            var rectangle = clusters[i].Rectangle;

            // Cluster i sits directly below cluster upwardMatch but is not next to it in reading
            // order. If i overlaps the bounding box of the pair (upwardMatch, upwardMatch + 1) by
            // more than 3% of the smaller area, that pair is blocked. The bounds check ensures
            // that pair exists.
            if (upwardMatch != i - 1 && upwardMatch >= 0 && upwardMatch < clusterCount - 1)
            {
                if (!isEdgeBlocked[upwardMatch])
                {
                    var pairBounds = Rectangle.BoundingRectangle(clusters[upwardMatch].Rectangle,
                        clusters[upwardMatch + 1].Rectangle);

                    if (rectangle.Intersects(pairBounds) &&
                        rectangle.IntersectionArea(pairBounds) > 0.03 * Math.Min(rectangle.Area, pairBounds.Area))
                    {
                        isEdgeBlocked[upwardMatch] = true;
                    }
                }

                // Recorded even when the pair was not blocked here, so that later merges involving
                // upwardMatch are checked against cluster i.
                clusters[upwardMatch].EdgeCandidateIndices.Add(i);
            }

            var downwardMatch = downwardMatchIndices[i];

            // Mirror case for the cluster directly above cluster i, tested against the pair
            // (downwardMatch − 1, downwardMatch).
            if (downwardMatch != i + 1 && downwardMatch > 0)
            {
                if (!isEdgeBlocked[downwardMatch - 1])
                {
                    var pairBounds = Rectangle.BoundingRectangle(clusters[downwardMatch - 1].Rectangle,
                        clusters[downwardMatch].Rectangle);

                    if (rectangle.Intersects(pairBounds) &&
                        rectangle.IntersectionArea(pairBounds) > 0.03 * Math.Min(rectangle.Area, pairBounds.Area))
                    {
                        isEdgeBlocked[downwardMatch - 1] = true;
                    }
                }

                clusters[downwardMatch].EdgeCandidateIndices.Add(i);
            }
        }

        // Counted first only to size the list below.
        var unblockedEdgeCount = 0;

        for (var i = 0; i < clusterCount - 1; i++)
        {
            if (!isEdgeBlocked[i])
            {
                unblockedEdgeCount++;
            }
        }

        var edges = new List<PrioritizedValue<double, int>>(
            allowNegativeScoreMergers ? unblockedEdgeCount : unblockedEdgeCount / 8);

        // Open pairs are scored; without negative merges only scores above 0 are kept.
        for (var i = 0; i < clusterCount - 1; i++)
        {
            if (!isEdgeBlocked[i])
            {
                var cost = clusterMergeCost(clusters[i], clusters[i + 1]);

                if (allowNegativeScoreMergers || cost > 0)
                {
                    edges.Add(new PrioritizedValue<double, int>(cost, i));
                }
            }
        }

        return edges;
    }

    /// <summary>
    /// Returns true when some horizontal obstacle between the first cluster's lower part and the
    /// second's upper part spans enough of their horizontal extent to count as a separator.
    /// </summary>
    private static bool AreClustersSeparatedByHorizontalObstacle(Rectangle cluster, Rectangle otherCluster,
        IReadOnlyList<HorizontalObstacle> orderedHorizontalObstacles)
    {
        // The search band extends 10% into each cluster, so a rule drawn right at an edge still
        // falls inside it.
        var queryRangeStart = cluster.Bottom - 0.1 * cluster.Height;
        var queryRangeEnd = otherCluster.Top + 0.1 * otherCluster.Height;

        // When the first cluster's bottom sits well below the second's top, the band is empty and
        // nothing can separate them.
        if (queryRangeStart > queryRangeEnd)
        {
            return false;
        }

        // Requires the obstacles to be sorted by Y. Returns those whose Y lies in the band.
        var queryResult = orderedHorizontalObstacles.BinarySearchForRange(obstacle => obstacle.Y,
            queryRangeStart,
            queryRangeEnd);

        foreach (var obstacle in queryResult)
        {
            Assert.That(obstacle.Y >= queryRangeStart && obstacle.Y < queryRangeEnd,
                "obstacle.Y >= rangeStart && obstacle.Y < rangeEnd");

            // Only obstacles that overlap the combined horizontal span of both clusters are
            // examined.
            if (obstacle.StartX < Math.Max(cluster.Right, otherCluster.Right) &&
                obstacle.EndX > Math.Min(cluster.Left, otherCluster.Left))
            {
                // The horizontal bounds of the cluster and other cluster are nested inside the bounds of the
                // horizontal obstacle, so possibly in case the horizontal obstacle is an under- or
                // overscore, and therefore the two clusters cannot meaningfully be fragmented together.
                var horizontalObstacleSpannedHorizontalBounds =
                    Math.Min(Math.Max(cluster.Right, otherCluster.Right), obstacle.EndX) -
                    Math.Max(Math.Min(cluster.Left, otherCluster.Left), obstacle.StartX);

                // Width of the clusters' shared horizontal span. It is negative when they do not
                // overlap horizontally, which makes both thresholds below negative.
                var horizontalClusterBrLeftWidth =
                    Math.Min(cluster.Right, otherCluster.Right) - Math.Max(cluster.Left, otherCluster.Left);

                // Example: a shared width of 80 means an obstacle covering more than 20 units of
                // the combined span separates the clusters.
                if (horizontalObstacleSpannedHorizontalBounds >
                    horizontalClusterBrLeftWidth / 4)
                {
                    return true;
                }

                // The horizontal bounds of the cluster and other cluster have a considerable horizontal
                // intersection with a horizontal obstacle in the set difference of the horizontal bounds of
                // the cluster and other cluster, so there may be a vertical obstacle between the two clusters
                // and therefore possibly in case the horizontal obstacle is an under- or overscore, and
                // therefore the two clusters cannot meaningfully be fragmented together.
                var quasiSetDifferenceIntersectionArea =
                    Math.Min(obstacle.EndX, Math.Min(cluster.Right, otherCluster.Right)) -
                    Math.Max(obstacle.StartX, Math.Max(cluster.Left, otherCluster.Left));

                // The obstacle's overlap with the shared span needs only an eighth of the shared
                // width. Example: more than 10 units when the shared width is 80.
                if (quasiSetDifferenceIntersectionArea > horizontalClusterBrLeftWidth / 8)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    ///     <para>
    ///         The core "bottom-up" subroutine that performs fragment cluster merging. This method transforms
    ///         <paramref name="clusters" /> such that many clusters "consume" the fragment clusters after it, in reading order.
    ///     </para>
    /// </summary>
    /// <remarks>
    ///     <para>In the reference implementation, the running time is <c>O(n log n)</c> (for n number of clusters).</para>
    /// </remarks>
    /// <param name="clusters"></param>
    /// <param name="horizontalObstacles"></param>
    /// <param name="pageBounds"></param>
    /// <param name="allowNegativeScoreMergers"></param>
    /// <param name="consumeClusters"></param>
    /// <param name="targetNumberOfClusters"></param>
    /// <returns></returns>
    private static int BottomUpFragmentClusterMerging(
        Cluster[] clusters,
        IEnumerable<HorizontalObstacle>? horizontalObstacles,
        Rectangle pageBounds,
        bool allowNegativeScoreMergers = false,
        bool consumeClusters = false,
        int? targetNumberOfClusters = null)
    {
        // The score function is built even when the early return below skips all merging.
        var clusterMergeCost = CreateClusterMergeCostFunction(pageBounds.Size);
        var clusterCount = clusters.Length;

        // Already at or below the target, so nothing is merged.
        if (targetNumberOfClusters.HasValue && clusterCount <= targetNumberOfClusters.Value)
        {
            return clusterCount;
        }

        // Sorted by Y so that AreClustersSeparatedByHorizontalObstacle can binary search. Null
        // disables every obstacle check.
        var orderedHorizontalObstacles = horizontalObstacles?.OrderBy(obstacle => obstacle.Y).ToList();

        // A max-priority queue, so the highest-scoring pair is popped first.
        var edgeQueue = new Lornetec.Utilities.NetStandard.DataStructures.PriorityQueue<double, int>(
            CreateInitialMergerEdges(clusters, orderedHorizontalObstacles, clusterMergeCost,
                allowNegativeScoreMergers, consumeClusters));

        var currentClusterCount = clusterCount;

        // Stops when the queue is empty or the target is reached. Without a target, it runs until
        // no queued pair remains.
        while (edgeQueue.Count > 0 && (!targetNumberOfClusters.HasValue || currentClusterCount > targetNumberOfClusters.Value))
        {
            Assert.That(allowNegativeScoreMergers || edgeQueue.PeekMax().Priority > 0, "allowNegativeScoreMergers || edgeQueue.PeekMax().Priority > 0");

            var bestMergerPair = edgeQueue.PopMax();
            var index = bestMergerPair.Value;
            var upperClusterIndex = index;

            var upperCluster2 = clusters[upperClusterIndex];

            // Entries keyed by a consumed cluster are stale and are dropped.
            if (upperCluster2.Exists)
            {
                Assert.That(upperCluster2.LastFragmentIndex >= upperCluster2.FirstFragmentIndex,
                    "upperCluster.LastFragmentIndex >= upperCluster.FirstFragmentIndex");

                // The lower partner is recomputed from the current range, because the cluster may
                // have grown since this entry was queued.
                var lowerClusterIndex = upperCluster2.LastFragmentIndex + 1;

                if (lowerClusterIndex < clusters.Length)
                {
                    var lowerCluster = clusters[lowerClusterIndex];

                    Assert.That(lowerCluster.Exists, "lowerCluster.Exists");
                    Assert.That(lowerCluster.FirstFragmentIndex == lowerClusterIndex, "lowerCluster.FirstFragmentIndex == lowerIndex");
                    Assert.That(lowerCluster.LastFragmentIndex >= lowerCluster.FirstFragmentIndex, "lowerCluster.LastFragmentIndex >= lowerCluster.FirstFragmentIndex");
                    // Check that this pair is still valid.
                    var mergerCost = clusterMergeCost(upperCluster2, lowerCluster);

                    // The entry is used only if the recomputed score is within 0.1 of its stored
                    // priority; otherwise it is stale and skipped. After each merge, a fresh entry
                    // is queued for every pair whose score changed.
                    if (!(Math.Abs(mergerCost - bestMergerPair.Priority) > 0.1))
                    {
                        // If merger should not be allowed, continue to next iteration.
                        if (!allowNegativeScoreMergers && mergerCost <= 0)
                        {
                            // A skipped pair is not requeued; it returns only if a later merge on
                            // either side queues it again.
                            continue;
                        }

                        var boundingRectangle =
                            Rectangle.BoundingRectangle(upperCluster2.Rectangle, lowerCluster.Rectangle);

                        // The neighbour veto applies only in geometric mode; adjacent-only mode
                        // merges without it.
                        if (!consumeClusters)
                        {
                            // Candidate indices are first mapped to their current live clusters,
                            // so the test below uses up-to-date rectangles.
                            upperCluster2.ConsumeFragmentMergerClusters(clusters);
                            lowerCluster.ConsumeFragmentMergerClusters(clusters);

                            // Blocks the merge if any outside neighbour of either cluster
                            // intersects the merged bounding box. Candidates inside the merged
                            // range are excluded.
                            if (upperCluster2.EdgeCandidateIndices.Concat(lowerCluster.EdgeCandidateIndices).Any(
                                    clusterIndex => (clusterIndex > lowerCluster.LastFragmentIndex ||
                                                     clusterIndex < upperCluster2.FirstFragmentIndex) &&
                                                    boundingRectangle.Intersects(
                                                        clusters[clusterIndex].Rectangle)))
                            {
                                // Found blocking intersecting block fragments; continue without merging them.
                                continue;
                            }
                        }

                        // Upper absorbs lower. Every slot after the upper cluster's first index
                        // now either belongs to the upper cluster or resolves elsewhere through
                        // FindClusterIndex.
                        upperCluster2.Consume(lowerCluster);
                        --currentClusterCount;
                        Assert.That(currentClusterCount >= 1, "currentClusterCount >= 1");
                        Assert.That(!targetNumberOfClusters.HasValue || currentClusterCount >= targetNumberOfClusters.Value, "!targetNumberOfClusters.HasValue || currentClusterCount >= targetNumberOfClusters.Value");

                        // The cluster after the grown range is scored against it under the same
                        // upper index. Re-queued pairs are gated only by score and obstacles; the
                        // neighbour veto is applied when they are popped.
                        var nextLowerClusterIndex = upperCluster2.LastFragmentIndex + 1;
                        var newLowerCluster = nextLowerClusterIndex >= clusterCount
                                                  ? null
                                                  : clusters[nextLowerClusterIndex];

                        if (newLowerCluster != null)
                        {
                            Assert.That(newLowerCluster.Exists, "newLowerCluster.Exists");
                            var newMergeCost = clusterMergeCost(upperCluster2, newLowerCluster);

                            if ((allowNegativeScoreMergers || newMergeCost > 0) &&
                                (orderedHorizontalObstacles is null ||
                                 !AreClustersSeparatedByHorizontalObstacle(upperCluster2.Rectangle,
                                     newLowerCluster.Rectangle, orderedHorizontalObstacles)))
                            {
                                edgeQueue.Add(newMergeCost, upperClusterIndex);
                            }
                        }

                        // The slot just before the upper cluster may be a consumed member of an
                        // earlier cluster, so the lookup resolves it to the live cluster that
                        // covers it.
                        var upperUpperClusterIndex = upperClusterIndex <= 0
                                                         ? -1
                                                         : FindClusterIndex(clusters, upperClusterIndex - 1);

                        var newUpperCluster = upperUpperClusterIndex < 0
                                                  ? null
                                                  : clusters[upperUpperClusterIndex];

                        if (newUpperCluster != null)
                        {
                            Assert.That(newUpperCluster.Exists, "newUpperCluster.Exists");
                            var newMergeCost = clusterMergeCost(newUpperCluster, upperCluster2);

                            if ((allowNegativeScoreMergers || newMergeCost > 0) &&
                                (orderedHorizontalObstacles is null ||
                                 !AreClustersSeparatedByHorizontalObstacle(newUpperCluster.Rectangle,
                                     upperCluster2.Rectangle, orderedHorizontalObstacles)))
                            {
                                // Keyed by the preceding cluster's index, because queue values
                                // always name the upper cluster of a pair.
                                edgeQueue.Add(newMergeCost, upperUpperClusterIndex);
                            }
                        }
                    }
                }
            }
        }

        // Checks that the running count matches the number of live clusters.
        Assert.That(clusters.Count(cluster => cluster.Exists) == currentClusterCount, "clusters.Count(cluster => cluster.Exists) == currentClusterCount");
        return currentClusterCount;
    }

    /// <summary>
    /// Union-find lookup: returns the index of the live cluster whose range contains clusterIndex.
    /// Parent links run from consumed slots toward lower indices.
    /// </summary>
    private static int FindClusterIndex(Cluster[] clusters, int clusterIndex)
    {
        var cluster = clusters[clusterIndex];

        Assert.That(cluster != null, "cluster != null");

        if (cluster.Exists)
        {
            Assert.That(cluster.FirstFragmentIndex == clusterIndex, "cluster.FirstFragmentIndex == clusterIndex");

            return clusterIndex;
        }

        // A consumed cluster's first index names the cluster it was merged into, which may itself
        // have been consumed since.
        var parentIndex = cluster.FirstFragmentIndex;
        var parent = FindClusterIndex(clusters, parentIndex);

        if (parentIndex != parent)
        {
            // Path compression: points this slot straight at the live cluster to shorten later
            // lookups. Example: if 2 was merged into 1 and 1 into 0, looking up 2 returns 0 and
            // sets slot 2's parent to 0.
            cluster.FirstFragmentIndex = parent; // "Path compression"
        }

        return parent;
    }

    #endregion
}
