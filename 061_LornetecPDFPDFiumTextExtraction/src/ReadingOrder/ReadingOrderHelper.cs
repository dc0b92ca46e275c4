/*
 * Orders a page's rectangles for reading by growing one total order from both ends of a directed
 * acyclic graph of reading-order relations. A node with no unordered predecessor can be appended
 * to BeginningOfTotalOrder, and a node with no unordered successor can be appended to
 * EndOfTotalOrder, which is read back to front. Each placement updates the degree arrays, the two
 * frontier lists and _nodeIsOrdered together. OrderGreedily places one distance-scored frontier
 * node per step. OrderUsingMatching alternates forced placements, growing greedy batches and a
 * minimum-weight Hamiltonian path through the unordered nodes plus a phantom node.
 */
using Lornetec.BipartiteMatching.Algorithms;
using Lornetec.BipartiteMatching.Graph;
using Lornetec.PDF.Common.Primitives;
using Lornetec.PDF.PDFiumTextExtraction.ReadingOrder.Metrics;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Tuples;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lornetec.PDF.PDFiumTextExtraction.ReadingOrder
{
    /// <summary>
    /// Holds the mutable ordering state for one page. Placements are never undone, so whatever one
    /// ordering call has placed stays in effect for any later call on the same instance.
    /// </summary>
    public class ReadingOrderHelper
    {
        /// <summary>
        /// Raised only from FindHamiltonianOrder, and only when IncludeReadingOrderPenalties is
        /// set, with the itemised costs of every edge offered to the path solver.
        /// </summary>
        public event EventHandler<ReadingOrderPenaltiesPreparedEventArgs> ReadingOrderPenaltiesPrepared;

        private readonly ReadingOrderParameters _readingOrderParameters;
        private readonly TextExtractionConfig _textExtractionConfig;

        /// <summary>
        /// Node count of the graph: node k is the rectangle _bounds[k]. Every per-node array and
        /// loop in this class is sized by it.
        /// </summary>
        internal readonly int OrderableBounds;
        private readonly Rectangle[] _bounds;
        /// <summary>
        /// Compact adjacency list: the edges leaving node k sit at Edges[EdgeStartingIndices[k]] up
        /// to, but excluding, Edges[EdgeStartingIndices[k + 1]], so the index array has one entry
        /// more than there are nodes.
        /// </summary>
        private readonly ReadingOrderProcessor.EdgeList _topological;
        /// <summary>
        /// The same relations with each edge reversed, so that the Edges entries found under a
        /// node's range point to its predecessors; end-side placement and the out-degree recount
        /// walk it.
        /// </summary>
        private readonly ReadingOrderProcessor.EdgeList _topologicalInverted;
        private readonly ReadingOrderDistanceMetric _distance;
        private readonly int _pageIndex;
        private readonly Side? _side;
        /// <summary>
        /// Set once a node is placed at either end; it is never cleared, and the degree updates
        /// skip neighbours that already carry it.
        /// </summary>
        private readonly bool[] _nodeIsOrdered;

        /// <summary>
        /// Nodes placed from the front, in reading order. Only MarkStartNodeAsUsed and
        /// UseInputOrder add to it.
        /// </summary>
        internal readonly List<int> BeginningOfTotalOrder = new List<int>();
        /// <summary>
        /// Nodes placed from the back, so the last entry is the earliest of them in reading order.
        /// </summary>
        internal readonly List<int> EndOfTotalOrder = new List<int>();

        /// <summary>
        /// Initially the full degree of each node. Each placement decrements its neighbours, so for
        /// an unordered node the value counts only neighbours that are still unordered.
        /// </summary>
        private readonly int[] _outDegree;
        private readonly int[] _inDegree;

        /// <summary>
        /// Frontier lists: unordered nodes whose current out- or in-degree is zero, that is, the
        /// only legal candidates for the end or the start. A node with neither edge sits in both
        /// lists until placed.
        /// </summary>
        private readonly List<int> _nodesWithZeroOutDegree = new List<int>();
        private readonly List<int> _nodesWithZeroInDegree = new List<int>();

        /// <summary>
        /// Reachability matrix built lazily by AssertTotalOrderIsConsistent: [a, b] is true when b
        /// can be reached from a along the relation edges.
        /// </summary>
        private bool[,] _transitiveClosure;

        /// <summary>
        /// Keyed by the ordered pair (from, to), so (a, b) and (b, a) are cached and computed
        /// separately.
        /// </summary>
        private readonly Dictionary<StructTuple<int, int>, int> _distanceCache = new Dictionary<StructTuple<int, int>, int>(512);

        /// <summary>
        /// Minimum in/out edge costs of the last graph offered to the path solver, reused until
        /// ShouldInstantiateNewNodePotentialCache asks for a rebuild.
        /// </summary>
        private NodePotentials _cachedNodePotentials;
        /// <summary>
        /// Unordered nodes as of the last BuildNodePotentials call; it is created once and then
        /// only shrinks.
        /// </summary>
        private HashSet<int> _remainingNodes;

        /// <summary>
        /// Runs a depth-first search from every node and asserts as soon as an edge reaches a node
        /// still on the current search stack.
        /// </summary>
        [ShouldExecuteOnlyInDebug]
        private void CheckForCycles()
        {
            bool[] visited = new bool[OrderableBounds];
            bool[] onStack = new bool[OrderableBounds];
            var path = new List<int>();
            for (int i = 0; i < OrderableBounds; i++)
            {
                VisitForCycles(i, ref visited, ref onStack, path);
            }
        }

        /// <summary>
        /// Recomputes every degree from scratch and compares it with the incrementally maintained
        /// arrays and frontier lists.
        /// </summary>
        [ShouldExecuteOnlyInDebug]
        private void AssertDegreeInvariants()
        {
            // Each node must be in exactly one of three states: unordered, placed at the front, or
            // placed at the back. A node found in both lists would make the sum 2.
            Assert.That(Enumerable.Range(0, OrderableBounds)
                .All(i => (_nodeIsOrdered[i] ? 0 : 1) +
                          (BeginningOfTotalOrder.Contains(i) ? 1 : 0) +
                          (EndOfTotalOrder.Contains(i) ? 1 : 0) == 1),
                "Enumerable.Range(0, N).All(i => (NodeIsOrdered[i] ? 0 : 1) +\r\n                                                   (BeginningOfTotalOrder.Contains(i) ? 1 : 0) +\r\n                                                   (EndOfTotalOrder.Contains(i) ? 1 : 0) == 1)");

            // Only edges between unordered nodes count. An unordered node adds one to the
            // out-degree of each predecessor, found via the inverted list, and one to the
            // in-degree of each successor.
            int[] checkOutDegree = new int[OrderableBounds];
            int[] checkInDegree = new int[OrderableBounds];

            for (int node = 0; node < OrderableBounds; node++) {
                if (_nodeIsOrdered[node]) continue;

                int startIndex = _topologicalInverted.EdgeStartingIndices[node];
                int endIndex = _topologicalInverted.EdgeStartingIndices[node + 1];
                for (int i = startIndex; i < endIndex; i++) {
                    var edge = _topologicalInverted.Edges[i];
                    checkOutDegree[edge.To]++;
                }

                startIndex = _topological.EdgeStartingIndices[node];
                endIndex = _topological.EdgeStartingIndices[node + 1];
                for (int i = startIndex; i < endIndex; i++) {
                    var edge = _topological.Edges[i];
                    checkInDegree[edge.To]++;
                }
            }

            for (int i = 0; i < OrderableBounds; i++) {
                if (!_nodeIsOrdered[i]) {
                    Assert.That(_outDegree[i] == checkOutDegree[i], "OutDegree[i] == checkOutDegree[i]");
                    Assert.That(_inDegree[i] == checkInDegree[i], "InDegree[i] == checkInDegree[i]");
                    Assert.That(_outDegree[i] > 0 || _nodesWithZeroOutDegree.Contains(i), "OutDegree[i] > 0 || NodesWithZeroOutDegree.Contains(i)");
                    Assert.That(_inDegree[i] > 0 || _nodesWithZeroInDegree.Contains(i), "InDegree[i] > 0 || NodesWithZeroInDegree.Contains(i)");
                }
                else {
                    // A node placed from the front had in-degree zero and a node placed from the
                    // back had out-degree zero, and placing a node never decrements its own
                    // counts, so one of them stays at zero.
                    Assert.That(_inDegree[i] == 0 || _outDegree[i] == 0, "InDegree[i] == 0 || OutDegree[i] == 0");
                }
            }

            // While nodes remain, an acyclic remainder must have at least one source and one sink,
            // so neither frontier list may be empty.
            if (BeginningOfTotalOrder.Count + EndOfTotalOrder.Count < OrderableBounds)
            {
                Assert.That(_nodesWithZeroOutDegree.Count > 0, "NodesWithZeroOutDegree.Count > 0");
                Assert.That(_nodesWithZeroInDegree.Count > 0, "NodesWithZeroInDegree.Count > 0");
            }
        }

        /// <summary>
        /// Checks that no node placed so far is reachable from a node placed after it in the
        /// combined order.
        /// </summary>
        [ShouldExecuteOnlyInDebug]
        private void AssertTotalOrderIsConsistent() {
            if (_transitiveClosure == null) {
                // Seeded with the direct edges, then closed with the Warshall scheme, with i as
                // the intermediate node in the outer loop. The matrix is built from all edges,
                // including those of placed nodes, and is reused on later calls.
                _transitiveClosure = new bool[OrderableBounds, OrderableBounds];

                foreach (var edge in _topological.Edges) {
                    _transitiveClosure[edge.From, edge.To] = true;
                }

                for (int i = 0; i < OrderableBounds; i++) {
                    for (int j = 0; j < OrderableBounds; j++) {
                        if (!_transitiveClosure[j, i]) continue;

                        for (int k = 0; k < OrderableBounds; k++) {
                            if (_transitiveClosure[i, k]) {
                                _transitiveClosure[j, k] = true;
                            }
                        }
                    }
                }
            }

            // The front part followed by the back part reversed gives the reading order known so
            // far. For example, front [2, 0] and back [7, 4] give 2, 0, 4, 7.
            var currentPartOfTotalOrder = BeginningOfTotalOrder.Concat(EndOfTotalOrder.EnumerateReversed()).ToList();
            for (int i = 0; i < currentPartOfTotalOrder.Count; i++) {
                int earlierNode = currentPartOfTotalOrder[i];
                for (int j = i + 1; j < currentPartOfTotalOrder.Count; j++) {
                    int laterNode = currentPartOfTotalOrder[j];
                    // A later node that can reach an earlier one would mean a relation edge points
                    // backwards in the reading order.
                    Assert.That(!_transitiveClosure[laterNode, earlierNode], "Current portion of total ordering violates the topological contraints.");
                }
            }
        }

        /// <summary>
        /// Builds the graph and the distance metric and sets up the initial degrees and frontiers.
        /// In debug it also checks the relations for cycles and the bookkeeping for consistency.
        /// </summary>
        internal ReadingOrderHelper(ReadingOrderDistanceMetricBuilder distanceMetricBuilder, ReadingOrderParameters readingOrderParameters, ReadingOrderPageInformation pageInformation, IReadOnlyList<Rectangle> bounds, IReadOnlyList<ReadingOrderBound> boundsWithText, TextExtractionConfig textExtractionConfig, EventHandler<ReadingOrderPenaltiesPreparedEventArgs> penaltiesPreparedEvent = null)
        {
            _readingOrderParameters = readingOrderParameters;
            _textExtractionConfig = textExtractionConfig;
            // Plain assignment, so the given handler becomes the only subscriber; null leaves the
            // event without one.
            ReadingOrderPenaltiesPrepared = penaltiesPreparedEvent;

            _pageIndex = pageInformation.PageIndex;
            _side = pageInformation.Side;

            OrderableBounds = bounds.Count;
            // An array argument is used as it is; any other list is copied into a new array.
            _bounds = bounds as Rectangle[] ?? bounds.ToArray();

            // The relation edges are derived from the rectangles alone; the text-bearing bounds
            // only feed the distance metric below.
            _topological = ReadingOrderProcessor.IdentifyReadingOrderRelations(bounds);
            _topologicalInverted = _topological.GetInverted();

            _distance = distanceMetricBuilder.Build(pageInformation, _bounds, boundsWithText);

            _outDegree = new int[OrderableBounds];
            _inDegree = new int[OrderableBounds];

            // Counts each edge once at each end. A duplicated edge would be counted twice, and
            // placing its source would also decrement twice, so the counts stay consistent.
            foreach (var edge in _topological.Edges)
            {
                _outDegree[edge.From]++;
                _inDegree[edge.To]++;
            }

            // A node with no edges at all enters both frontier lists.
            for (int node = 0; node < OrderableBounds; node++) {
                if (_outDegree[node] == 0) {
                    _nodesWithZeroOutDegree.Add(node);
                }
                if (_inDegree[node] == 0) {
                    _nodesWithZeroInDegree.Add(node);
                }
            }

            // Reverses the initial start candidates. Sources 0, 3, 5 become [5, 3, 0], and nodes
            // freed later are appended after them. The list position is what
            // DistanceAdditiveRecencyModifier receives.
            _nodesWithZeroInDegree.Reverse();

            _nodeIsOrdered = new bool[OrderableBounds];

            // Both checks run through ExecutionFlags.RunDebug, after every array has been set up.
            ExecutionFlags.RunDebug(() => CheckForCycles());
            ExecutionFlags.RunDebug(() => AssertDegreeInvariants());
        }

        /// <summary>
        /// Used when exactly one end candidate exists, which makes the choice forced.
        /// </summary>
        private void OrderOnlyEndNode() {
            Assert.That(_nodesWithZeroOutDegree.Count == 1, "NodesWithZeroOutDegree.Count == 1");
            int node = _nodesWithZeroOutDegree[0];
            Assert.That(MarkEndNodeAsUsed(node) && _nodeIsOrdered[node], "successful && NodeIsOrdered[node]");
        }

        /// <summary>
        /// Used when exactly one start candidate exists, which makes the choice forced.
        /// </summary>
        private void OrderOnlyStartNode() {
            Assert.That(_nodesWithZeroInDegree.Count == 1, "NodesWithZeroInDegree.Count == 1");
            int node = _nodesWithZeroInDegree[0];
            Assert.That(MarkStartNodeAsUsed(node) && _nodeIsOrdered[node], "successful && NodeIsOrdered[node]");
        }

        /// <summary>
        /// Places node at the front. It returns false, changing nothing, if the node is already
        /// placed or is not currently a start candidate. ApplyHamiltonianOrder relies on that false
        /// to stop.
        /// </summary>
        private bool MarkStartNodeAsUsed(int node) {
            if (_nodeIsOrdered[node]) return false;
            // List.Remove is linear in the number of candidates and removes only the first
            // occurrence.
            if (!_nodesWithZeroInDegree.Remove(node)) return false;

            _nodeIsOrdered[node] = true;
            BeginningOfTotalOrder.Add(node);

            // A node with no unordered successor is also an end candidate, so it must leave that
            // list too, or it could be placed a second time.
            if (_outDegree[node] == 0)
            {
                Assert.That(_nodesWithZeroOutDegree.Remove(node), "removed");
            }

            // Each successor loses one unordered predecessor. One that reaches zero becomes a
            // start candidate, appended at the end of the list.
            int startIndex = _topological.EdgeStartingIndices[node];
            int endIndex = _topological.EdgeStartingIndices[node + 1];
            for (int i = startIndex; i < endIndex; i++)
            {
                int neighborIndex = _topological.Edges[i].To;
                if (--_inDegree[neighborIndex] == 0 && !_nodeIsOrdered[neighborIndex]) {
                    _nodesWithZeroInDegree.Add(neighborIndex);
                }
            }

            return true;
        }

        /// <summary>
        /// Mirror of MarkStartNodeAsUsed for the back of the order. It walks predecessors through
        /// the inverted edges and frees those whose last unordered successor this was.
        /// </summary>
        private bool MarkEndNodeAsUsed(int node) {
            if (_nodeIsOrdered[node]) return false;
            if (!_nodesWithZeroOutDegree.Remove(node)) return false;

            _nodeIsOrdered[node] = true;
            EndOfTotalOrder.Add(node);

            if (_inDegree[node] == 0) {
                Assert.That(_nodesWithZeroInDegree.Remove(node), "removed");
            }

            // For node 4 with edges 1→4 and 2→4, placing 4 decrements the out-degree of 1 and of
            // 2. Either one that reaches zero joins the end candidates.
            int startIndex = _topologicalInverted.EdgeStartingIndices[node];
            int endIndex = _topologicalInverted.EdgeStartingIndices[node + 1];
            for (int i = startIndex; i < endIndex; i++) {
                int neighborIndex = _topologicalInverted.Edges[i].To;
                if (--_outDegree[neighborIndex] == 0 && !_nodeIsOrdered[neighborIndex])
                {
                    _nodesWithZeroOutDegree.Add(neighborIndex);
                }
            }

            return true;
        }

        /// <summary>
        /// Cost of putting the start candidate at the given list position next in the front part.
        /// </summary>
        private int DistanceToStart(int zeroInDegreeCandidateIndex) {
            Assert.That(zeroInDegreeCandidateIndex >= 0 && zeroInDegreeCandidateIndex < _nodesWithZeroInDegree.Count, "zeroInDegreeCandidateIndex >= 0 && zeroInDegreeCandidateIndex < NodesWithZeroInDegree.Count");
            int startNode = _nodesWithZeroInDegree[zeroInDegreeCandidateIndex];
            Assert.That(startNode >= 0 && startNode < OrderableBounds, "startNode >= 0 && startNode < N");
            Assert.That(_inDegree[startNode] == 0, "InDegree[startNode] == 0");

            int distance;

            // With nothing placed yet, the cost depends only on the candidate's rectangle.
            // Afterwards it is the distance from the last front node to the candidate.
            if (BeginningOfTotalOrder.Count == 0)
            {
                distance = ReadingOrderDistanceMetric.DistanceToStart(_bounds[startNode]);
            }
            else
            {
                int previousNode = BeginningOfTotalOrder.Last();
                distance = DistanceBetween(previousNode, startNode);
            }

            // The list position and list length are added through the metric, so the same node can
            // score differently as the list grows.
            return distance + _distance.DistanceAdditiveRecencyModifier(zeroInDegreeCandidateIndex, _nodesWithZeroInDegree.Count);
        }

        /// <summary>
        /// Cost of putting the end candidate at the given list position next in the back part, that
        /// is, immediately before the last node placed there.
        /// </summary>
        private int DistanceToEnd(int zeroOutDegreeCandidateIndex) {
            Assert.That(zeroOutDegreeCandidateIndex >= 0 && zeroOutDegreeCandidateIndex < _nodesWithZeroOutDegree.Count, "zeroOutDegreeCandidateIndex >= 0 && zeroOutDegreeCandidateIndex < NodesWithZeroOutDegree.Count");
            int endNode = _nodesWithZeroOutDegree[zeroOutDegreeCandidateIndex];
            Assert.That(endNode >= 0 && endNode < OrderableBounds, "endNode >= 0 && endNode < N");
            Assert.That(_outDegree[endNode] == 0, "OutDegree[endNode] == 0");

            int distance;

            if (EndOfTotalOrder.Count == 0)
            {
                distance = ReadingOrderDistanceMetric.DistanceToEnd(_bounds[endNode]);
            }
            else
            {
                int previousNode = EndOfTotalOrder.Last();
                // The arguments are in reading direction: the candidate is read first, then the
                // node already at the back.
                distance = DistanceBetween(endNode, previousNode);
            }

            return distance + _distance.DistanceAdditiveRecencyModifier(zeroOutDegreeCandidateIndex, _nodesWithZeroOutDegree.Count);
        }

        /// <summary>
        /// Memoises the metric per ordered pair. The cache is never cleared, since the distance
        /// between two fixed rectangles does not change during a run.
        /// </summary>
        private int DistanceBetween(int a, int b)
        {
            if (!_distanceCache.TryGetValue(new StructTuple<int, int>(a, b), out int distance))
            {
                distance = _distance.DistanceBetween(a, b);
                _distanceCache.Add(new StructTuple<int, int>(a, b), distance);
            }
            return distance;
        }

        /// <summary>
        /// Itemised form of the distance, keyed by penalty name. It is not cached and is requested
        /// only when penalty reporting is enabled.
        /// </summary>
        internal Dictionary<string, int> ExtendedDistanceBetween(int a, int b)
        {
            return _distance.ExtendedDistanceBetween(a, b);
        }

        /// <summary>
        /// Decides whether cached potentials are too stale to reuse.
        /// </summary>
        private static bool ShouldInstantiateNewNodePotentialCache(NodePotentials cachedNodePotentials, int nodeCount, int remainingNodeCount)
        {
            Assert.That(cachedNodePotentials.NodeCount == nodeCount, "cachedNodePotentials.NodeCount == nodeCount");

            // invalidate when more than 1/3 of the nodes elided.

            if (remainingNodeCount < 20) return true;
            // For example, with 60 remaining when cached, 60 * 2 / 3 = 40, so a rebuild happens
            // once fewer than 40 remain. Below 20 remaining, the cache is rebuilt on every
            // request.
            if (remainingNodeCount < cachedNodePotentials.RemainingNodeCount * 2 / 3) return true;
            return false;
        }

        /// <summary>
        /// Returns cached potentials, building them first when none exist or the remaining count
        /// has dropped far enough.
        /// </summary>
        private NodePotentials GetNodePotentials()
        {
            if (_cachedNodePotentials == null || ShouldInstantiateNewNodePotentialCache(_cachedNodePotentials, OrderableBounds, OrderableBounds - BeginningOfTotalOrder.Count - EndOfTotalOrder.Count))
            {
                _cachedNodePotentials = BuildNodePotentials();
            }

            return _cachedNodePotentials;
        }

        /// <summary>
        /// Builds the same weighted graph that FindHamiltonianOrder hands to the solver, but only
        /// returns its per-node minimum edge costs.
        /// </summary>
        private NodePotentials BuildNodePotentials()
        {
            // Created on first use, then pruned of placed nodes. Its enumeration order fixes the
            // compact indices below, so they need not follow node order.
            if (_remainingNodes == null) {
                _remainingNodes = new HashSet<int>();
                for (int i = 0; i < OrderableBounds; i++) {
                    if (!_nodeIsOrdered[i]) {
                        _remainingNodes.Add(i);
                    }
                }
            }
            else {
                _remainingNodes.RemoveWhere(node => _nodeIsOrdered[node]);
            }

            int n = OrderableBounds - BeginningOfTotalOrder.Count - EndOfTotalOrder.Count;
            Assert.That(n == _remainingNodes.Count, "n == _remainingNodes.Count");

            // Maps compact index to original node; remainingNodeIndex is the reverse map, defined
            // only for unordered nodes.
            int[] unembedding = new int[n];
            var remainingNodeIndex = new Dictionary<int, int>(n);
            int j = 0;
            foreach (int node in _remainingNodes) {
                remainingNodeIndex[node] = j;
                unembedding[j] = node;
                j++;
            }

            int[,] adjacencyMatrix = new int[n, n];
            for (int u = 0; u < n; u++) {
                int i = unembedding[u];
                int startIndex = _topological.EdgeStartingIndices[i];
                int endIndex = _topological.EdgeStartingIndices[i + 1];
                for (int k = startIndex; k < endIndex; k++) {
                    int neighbor = _topological.Edges[k].To;
                    if (!_nodeIsOrdered[neighbor]) {
                        int neighborIndex = remainingNodeIndex[neighbor];
                        adjacencyMatrix[u, neighborIndex] = 1;
                    }
                }
            }

            // Only pairs marked non-zero here receive an edge, so the solver never sees the other
            // successions.
            int[,] potentialSuccessors = HamiltonianPath.IdentifyPotentialSuccessors(n, adjacencyMatrix);

            // adding additional back-edges from the remaining nodes (back to the phantom node n) to the nodes with
            // a InDegree == 0 will make InDegree == 0 nodes bubble up to the front of the reading order. specifically 
            // we will favour reading order chains beginning at these nodes.

            // adding additional forward-edges from the nodes with OutDegree == 0 to the remaining nodes (from the phantom node n)
            // will make OutDegree == 0 nodes bubble down to the end of the reading order. specifically 
            // we will favour reading order chains ending at these nodes.

            var edges = new List<BipartiteEdge>(4 * n);
            for (int i = 0; i < n; i++) {
                int e = unembedding[i];
                for (int j2 = 0; j2 < n; j2++) {
                    if (potentialSuccessors[i, j2] == 0) continue;
                    int neighbor = unembedding[j2];
                    edges.Add(new BipartiteEdge(i, j2, DistanceBetween(e, neighbor)));
                }
            }
            // Compact index n is the phantom node. An edge from n to a start candidate costs what
            // placing that candidate next at the front would cost.
            for (int i = 0; i < _nodesWithZeroInDegree.Count; i++) {
                int node = _nodesWithZeroInDegree[i];
                int j2 = remainingNodeIndex[node];
                edges.Add(new BipartiteEdge(n, j2, DistanceToStart(i)));
            }
            for (int i = 0; i < _nodesWithZeroOutDegree.Count; i++) {
                int node = _nodesWithZeroOutDegree[i];
                int j2 = remainingNodeIndex[node];
                edges.Add(new BipartiteEdge(j2, n, DistanceToEnd(i)));
            }

            // Passes the original node count, the remaining count, the edges and the
            // compact-to-original map.
            return NodePotentials.Create(OrderableBounds, n, edges, unembedding);
        }

        /// <summary>
        /// Finds a minimum-cost path over the unordered nodes and returns it as original node
        /// numbers in reading order. The phantom node n closes the path from its end back to its
        /// start.
        /// </summary>
        private List<int> FindHamiltonianOrder()
        {
            int n = OrderableBounds - BeginningOfTotalOrder.Count - EndOfTotalOrder.Count;
            var unembedding = new int[n];
            // embedding maps an original node to its compact index, or to -1 once placed. Only
            // unordered nodes are ever looked up in it.
            var embedding = new int[OrderableBounds];

            int j = 0;
            for (int i = 0; i < OrderableBounds; ++i)
            {
                if (!_nodeIsOrdered[i])
                {
                    // we associate each index < n to an index in the original graph.
                    embedding[i] = j;
                    unembedding[j] = i;
                    j++;
                }
                else
                {
                    embedding[i] = -1;
                }
            }

            int[,] adjacencyMatrix = new int[n, n];
            for (int i = 0; i < n; i++)
            {
                int node = unembedding[i];
                int startIndex = _topological.EdgeStartingIndices[node];
                int endIndex = _topological.EdgeStartingIndices[node + 1];

                for (int k = startIndex; k < endIndex; k++)
                {
                    int neighbor = _topological.Edges[k].To;
                    if (!_nodeIsOrdered[neighbor])
                    {
                        int neighborIndex = embedding[neighbor];
                        adjacencyMatrix[i, neighborIndex] = 1;
                    }
                }
            }

            int[,] potentialSuccessors = HamiltonianPath.IdentifyPotentialSuccessors(n, adjacencyMatrix);

            // Debug check: every unordered node that still has an unordered successor must be
            // offered at least one possible successor.
            ExecutionFlags.RunDebug(() => {
                for (int i = 0; i < n; ++i) {
                    if (_outDegree[unembedding[i]] == 0) continue;
                    Assert.That(Enumerable.Range(0, n).Any(j => potentialSuccessors[i, j] != 0), "Enumerable.Range(0, n).Any(j => potentialSuccessors[i, j] != 0)");
                }
            });

            // adding additional back-edges from the remaining nodes (back to the phantom node n) to the nodes with
            // a InDegree == 0 will make InDegree == 0 nodes bubble up to the front of the reading order. specifically 
            // we will favor reading order chains beginning at these nodes.

            // adding additional forward-edges from the nodes with OutDegree == 0 to the remaining nodes (from the phantom node n)
            // will make OutDegree == 0 nodes bubble down to the end of the reading order. specifically 
            // we will favor reading order chains ending at these nodes.

            var edges = new List<BipartiteEdge>(4 * n);
            // Filled in parallel with edges, only when penalties are requested, and only handed to
            // the event; it does not affect the ordering.
            var penaltiesSummaries = new List<PenaltiesSummary>();

            for (int i = 0; i < n; ++i)
            {
                int node = unembedding[i];
                for (int j2 = 0; j2 < n; ++j2)
                {
                    if (potentialSuccessors[i, j2] == 0) continue;

                    int neighbor = unembedding[j2];
                    edges.Add(new BipartiteEdge(i, j2, DistanceBetween(node, neighbor)));
                    if (_textExtractionConfig.IncludeReadingOrderPenalties)
                    {
                        penaltiesSummaries.Add(new PenaltiesSummary(node, neighbor, ExtendedDistanceBetween(node, neighbor)));
                    }
                }
            }
            for (int i = 0; i < _nodesWithZeroInDegree.Count; i++)
            {
                int zeroInDegreeNode = _nodesWithZeroInDegree[i];
                int j2 = embedding[zeroInDegreeNode];
                edges.Add(new BipartiteEdge(n, j2, DistanceToStart(i)));

                if (_textExtractionConfig.IncludeReadingOrderPenalties)
                {
                    var detailedToStartDistance = new Dictionary<string, int> {{ "DistanceToStart", DistanceToStart(i) }};
                    // -1 stands for the page start when nothing has been placed at the front yet.
                    // At the end side, -1 likewise stands for the page end.
                    penaltiesSummaries.Add(new PenaltiesSummary(BeginningOfTotalOrder.DefaultIfEmpty(-1).Last(), zeroInDegreeNode, detailedToStartDistance));
                }
            }
            for (int i = 0; i < _nodesWithZeroOutDegree.Count; i++)
            {
                int zeroOutDegreeNode = _nodesWithZeroOutDegree[i];
                int j2 = embedding[zeroOutDegreeNode];
                edges.Add(new BipartiteEdge(j2, n, DistanceToEnd(i)));

                if (_textExtractionConfig.IncludeReadingOrderPenalties)
                {
                    var detailedToEndDistance = new Dictionary<string, int> {{ "DistanceToEnd", DistanceToEnd(i) }};
                    penaltiesSummaries.Add(new PenaltiesSummary(zeroOutDegreeNode, EndOfTotalOrder.DefaultIfEmpty(-1).Last(), detailedToEndDistance));
                }
            }

            if (_textExtractionConfig.IncludeReadingOrderPenalties)
            {
                // Raised before the solver runs, with the page index and every candidate
                // transition just priced.
                ReadingOrderPenaltiesPrepared?.Invoke(this, new ReadingOrderPenaltiesPreparedEventArgs(_pageIndex, penaltiesSummaries));
            }

            // n + 1 nodes: 0..n-1 are the unordered nodes and n is the phantom node. The result
            // maps each node to its successor.
            int[] hamiltonianSuccessors = HamiltonianPath.MinimumWeightHamiltonianPath(n + 1, edges);
            // With no solution, an empty list is returned, and ApplyHamiltonianOrder then places
            // nothing.
            if (hamiltonianSuccessors == null)
            {
                Assert.That(false, "Failed to find a hamiltonian path - this shouldn't happen. (We should at least get a result that contains cycles.)");
                return new List<int>();
            }
            Assert.That(hamiltonianSuccessors.All(i => i >= 0 && i <= n), "successors.All(i => i >= 0 && i <= n)");

            // we have to process all nodes that need to be ordered
            // use a "map" from [0, n] -> "unembedding" the Hamiltonian path nodes
            // stop once the "phantom-node" "n" has been reached.
            var result = new List<int>();
            // The walk starts at the phantom node's successor and follows successor links until it
            // returns to n. Nodes not on that loop are left out, so the result can be shorter than
            // n.
            int current = hamiltonianSuccessors[n];
            while (current != n)
            {
                result.Add(unembedding[current]);
                current = hamiltonianSuccessors[current];
            }

            Assert.That(result.Count <= OrderableBounds - BeginningOfTotalOrder.Count - EndOfTotalOrder.Count, "result.Count <= N - BeginningOfTotalOrder.Count - EndOfTotalOrder.Count");
            Assert.That(result.All(node => node >= 0 && node < OrderableBounds && !_nodeIsOrdered[node]), "result.All(node => node >= 0 && node < N && !NodeIsOrdered[node])");

            // Stores potentials of exactly the graph just solved, so GetNodePotentials can reuse
            // them until enough nodes are placed.
            _cachedNodePotentials = NodePotentials.Create(OrderableBounds, n, edges, unembedding);

            return result;
        }

        /// <summary>
        /// Picks the next node to place and the end it goes to, preferring the side whose best
        /// candidate stands out most from its runner-up.
        /// </summary>
        private GreedyCandidate SelectGreedyCandidate() {
            // A lone candidate is forced. The start side is checked first, so a lone start
            // candidate wins even when the end side also has one.
            if (_nodesWithZeroInDegree.Count == 1) {
                return new GreedyCandidate(true, _nodesWithZeroInDegree[0]);
            }
            if (_nodesWithZeroOutDegree.Count == 1) {
                return new GreedyCandidate(false, _nodesWithZeroOutDegree[0]);
            }

            // Tracks the lowest and second-lowest cost. With several candidates, both end up set
            // even when costs tie, because a tie falls into the else branch.
            var bestStartNode = -1;
            int bestDistanceToStart = int.MaxValue;
            int secondBestDistanceToStart = int.MaxValue;

            // Choose node with zero indegree that leads to shortest continuation of reading order.
            for (var j = 0; j < _nodesWithZeroInDegree.Count; j++) {
                int node = _nodesWithZeroInDegree[j];

                int distanceToStart = DistanceToStart(j);

                // Strict less-than keeps the earliest list position among equal costs.
                if (distanceToStart < bestDistanceToStart) {
                    secondBestDistanceToStart = bestDistanceToStart;
                    bestStartNode = node;
                    bestDistanceToStart = distanceToStart;
                }
                else if (distanceToStart < secondBestDistanceToStart) {
                    secondBestDistanceToStart = distanceToStart;
                }
            }

            var bestEndNode = -1;
            int bestDistanceToEnd = int.MaxValue;
            int secondBestDistanceToEnd = int.MaxValue;

            // Choose node with zero outdegree that starts shortest continuation of reading order.
            for (var j = 0; j < _nodesWithZeroOutDegree.Count; j++) {
                int node = _nodesWithZeroOutDegree[j];

                int distanceToEnd = DistanceToEnd(j);

                if (distanceToEnd < bestDistanceToEnd) {
                    secondBestDistanceToEnd = bestDistanceToEnd;
                    bestEndNode = node;
                    bestDistanceToEnd = distanceToEnd;
                }
                else if (distanceToEnd < secondBestDistanceToEnd) {
                    secondBestDistanceToEnd = distanceToEnd;
                }
            }

            AssertEarlyBestEndOrStartNodeIsNotNull(bestEndNode, bestStartNode);

            // The parameter is added to both costs so that a zero best cost cannot dominate the
            // ratio.
            double likelihoodToSucceedGreedily = _readingOrderParameters.SmallDistanceForLikelihoodRatio;
            double reachRatioStart = (secondBestDistanceToStart + likelihoodToSucceedGreedily) / (bestDistanceToStart + likelihoodToSucceedGreedily) / _nodesWithZeroInDegree.Count;
            double reachRatioEnd = (secondBestDistanceToEnd + likelihoodToSucceedGreedily) / (bestDistanceToEnd + likelihoodToSucceedGreedily) / _nodesWithZeroOutDegree.Count;

            // With the parameter at 10, start costs 5 and 50 over 2 candidates give 60 / 15 / 2 =
            // 2. End costs 20 and 30 over 3 candidates give 40 / 30 / 3 ≈ 0.44, so the start node
            // is placed.
            if (reachRatioStart > reachRatioEnd) {
                return new GreedyCandidate(true, bestStartNode);
            }

            return new GreedyCandidate(false, bestEndNode);
        }

        /// <summary>
        /// Requires both best nodes to be found and both frontier lists to be non-empty before the
        /// ratios are computed.
        /// </summary>
        private void AssertEarlyBestEndOrStartNodeIsNotNull(int bestEndNode, int bestStartNode) 
        {
            Assert.That(bestEndNode != -1 && bestStartNode != -1, "requiring bestEndNode and bestStartNode to be set ");
            Assert.That(_nodesWithZeroInDegree.Count != 0  && _nodesWithZeroOutDegree.Count != 0, "requiring more than zero NodesWithZeroInDegree and NodesWithZeroOutDegree");

            // When either list is empty, throws CyclicGraphException naming it, rather than
            // computing the ratios with a zero count.
            if (_nodesWithZeroInDegree.Count == 0  ||  _nodesWithZeroOutDegree.Count == 0)
            {
                var errorMessageComponents = new List<string>();
                if (_nodesWithZeroInDegree.Count == 0) errorMessageComponents.Add("NodesWithZeroInDegree");
                if (_nodesWithZeroOutDegree.Count == 0) errorMessageComponents.Add("NodesWithZeroOutDegree");

                if (!errorMessageComponents.Any()) return;

                throw new CyclicGraphException(string.Join(", ", errorMessageComponents) + " is/are equal to 0. We must have a cycle which will lead to a DivideByZero exception.");
            }
            
        }

        /// <summary>
        /// Repeats rounds until every node is placed. Each round places forced nodes, then a greedy
        /// batch from the second round on, then solves for a Hamiltonian path and keeps its usable
        /// ends.
        /// </summary>
        internal void OrderUsingMatching()
        {
            int queriesMadeToMatching = 0;

            while (BeginningOfTotalOrder.Count + EndOfTotalOrder.Count < OrderableBounds)
            {
                // Single-candidate frontiers are placed first, so each round starts with real
                // choices on both sides.
                OrderForcedNodes();

                if (BeginningOfTotalOrder.Count + EndOfTotalOrder.Count == OrderableBounds) break;

                // After forced placement with nodes remaining, each frontier must hold two or more
                // candidates.
                Assert.That(_nodesWithZeroOutDegree.Count > 1 && _nodesWithZeroInDegree.Count > 1, "NodesWithZeroOutDegree.Count > 1 && NodesWithZeroInDegree.Count > 1");

                // The first round goes straight to the solver. Each later round first places a
                // greedy batch whose size grows with the number of solver calls.
                if (queriesMadeToMatching > 0) {
                    OrderAdditionalGreedyCandidates(queriesMadeToMatching);
                    OrderForcedNodes();
                }

                if (BeginningOfTotalOrder.Count + EndOfTotalOrder.Count == OrderableBounds) break;

                Assert.That(_nodesWithZeroOutDegree.Count > 1 && _nodesWithZeroInDegree.Count > 1, "NodesWithZeroOutDegree.Count > 1 && NodesWithZeroInDegree.Count > 1");

                // The path covers all unordered nodes. Only its leading and trailing stretches
                // that are legal placements are applied below.
                List<int> hamiltonianSuccessors = FindHamiltonianOrder();
                queriesMadeToMatching++;

                // The degree and consistency checks follow every application of a path.
                ApplyHamiltonianOrder(hamiltonianSuccessors);
                AssertDegreeInvariants();
                AssertTotalOrderIsConsistent();
            }
        }

        /// <summary>
        /// Places one greedy candidate per iteration until no unordered node remains.
        /// </summary>
        internal void OrderGreedily()
        {
            while (BeginningOfTotalOrder.Count + EndOfTotalOrder.Count < OrderableBounds) OrderNextGreedyCandidate();

            AssertDegreeInvariants();
            AssertTotalOrderIsConsistent();
        }

        /// <summary>Blocks placed from the start, in reading order.</summary>
        internal IReadOnlyList<int> PresentBlocks => BeginningOfTotalOrder;

        /// <summary>Blocks placed from the end, last-read first; read them reversed.</summary>
        internal IReadOnlyList<int> AbsentBlocks => EndOfTotalOrder;

        /// <summary>Blocks beyond the orderable ones (none are passed in without text here).</summary>
        internal IEnumerable<int> NonTextInterleavedBlocks => Enumerable.Range(OrderableBounds, _bounds.Length - OrderableBounds);

        /// <summary>Orders every block, using minimum-weight matching between greedy steps.</summary>
        internal void Solve() => OrderUsingMatching();

        /// <summary>Orders the blocks still unordered one greedy step at a time.</summary>
        internal void UseGreedySolution() => OrderGreedily();

        /// <summary>Keeps the blocks in the order they were drawn (their input order).</summary>
        internal void UseRenderingOrder() => UseInputOrder();

        /// <summary>The itemised reading-order penalty of reading current right after previous.</summary>
        internal Dictionary<string, int> ComputePenaltiesBetween(int previous, int current) => ExtendedDistanceBetween(previous, current);

        /// <summary>
        /// Appends every index, 0 up to the array length, to the front in input order. It leaves
        /// degrees, frontier lists and _nodeIsOrdered untouched, so it does not combine with the
        /// other ordering methods.
        /// </summary>
        internal void UseInputOrder() {
            BeginningOfTotalOrder.AddRange(Enumerable.Range(0, _bounds.Length));
        }

        /// <summary>
        /// Placing a forced node can leave exactly one candidate again, hence the loops. End
        /// candidates are drained before start candidates.
        /// </summary>
        private void OrderForcedNodes()
        {
            while (_nodesWithZeroOutDegree.Count == 1) OrderOnlyEndNode();
            while (_nodesWithZeroInDegree.Count == 1) OrderOnlyStartNode();

            AssertDegreeInvariants();
        }

        /// <summary>
        /// Places the path's prefix at the front and its suffix at the back, each only while the
        /// next node is a legal candidate.
        /// </summary>
        private void ApplyHamiltonianOrder(IReadOnlyList<int> hamiltonianSuccessors) {
            if (hamiltonianSuccessors.Count == 0) return;

            int i = 0;
            int j = hamiltonianSuccessors.Count - 1;
            // For path a, b, c, d: a is a start candidate and is placed, which frees b. If c still
            // has another unordered predecessor, the front stops before c.
            for (; i <= j && MarkStartNodeAsUsed(hamiltonianSuccessors[i]); i++) { }
            // Continuing from the back: d is placed if it is an end candidate, which can free c to
            // be placed from the back as well. The two sides meet when i passes j.
            for (; i <= j && MarkEndNodeAsUsed(hamiltonianSuccessors[j]); j--) { }
        }

        /// <summary>
        /// Places the node chosen by SelectGreedyCandidate. It throws InvalidOperationException if
        /// that node cannot be placed at its chosen end.
        /// </summary>
        private void OrderNextGreedyCandidate() {
            var currentQuery = SelectGreedyCandidate();

            if (currentQuery.IsStart) {
                if (!MarkStartNodeAsUsed(currentQuery.Node)) {
                    Assert.That(false, "Invalid candidate returned by greedy candidate selection.");
                    throw new InvalidOperationException("Invalid candidate returned by greedy candidate selection.");
                }
            }
            else {
                if (!MarkEndNodeAsUsed(currentQuery.Node)) {
                    Assert.That(false, "Invalid candidate returned by greedy candidate selection.");
                    throw new InvalidOperationException("Invalid candidate returned by greedy candidate selection.");
                }
            }
        }

        /// <summary>
        /// Places a batch of greedy nodes whose size depends on how many solver calls have been
        /// made.
        /// </summary>
        private void OrderAdditionalGreedyCandidates(int queriesMadeToMatching)
        {
            if (queriesMadeToMatching == 0) return;

            int totalOrderableBounds = OrderableBounds - BeginningOfTotalOrder.Count - EndOfTotalOrder.Count;
            if (totalOrderableBounds == 0) return;

            int n;
            // Batch sizes: 1 after the first and second calls, up to 3 after the third, min(8, r /
            // 3) after the fourth, min(21, r / 2) after the fifth, r / 2 through the tenth, and
            // all r remaining after that. With 30 remaining after four calls, 8 are placed.
            switch (queriesMadeToMatching)
            {
                case 1:
                case 2:
                    n = 1;
                    break;

                case 3:
                    n = Math.Min(3, totalOrderableBounds);
                    break;

                case 4:
                    n = Math.Min(8, totalOrderableBounds / 3);
                    break;

                case 5:
                    n = Math.Min(21, totalOrderableBounds / 2);
                    break;

                default:
                    Assert.That(queriesMadeToMatching > 5, "queriesMadeToMatching > 5");

                    if (queriesMadeToMatching <= 10) n = totalOrderableBounds / 2;
                    else n = totalOrderableBounds;

                    break;
            }

            // Each step scores frontiers that the previous step just changed.
            for (int i = 0; i < n; i++) OrderNextGreedyCandidate();
        }

        /// <summary>
        /// Depth-first visit that recurses along relation edges, so recursion depth grows with the
        /// longest chain of relations.
        /// </summary>
        private void VisitForCycles(int i, ref bool[] visited, ref bool[] onStack, List<int> path)
        {
            // Reaching a node already on the current stack means an edge closes a cycle.
            if (onStack[i])
            {
                path.SkipWhile(j => j != i).Concat(new[] { i }).ToList();

                // The page number is 1-based in the message, and the nullable side is included as
                // it is.
                string error = $"The topological relations on page {_pageIndex + 1} of the {_side} document are cyclic.";
                Assert.That(false, error);
            }
            // A node already fully explored is not searched again, so each node's edges are walked
            // once.
            if (visited[i]) return;

            visited[i] = true;
            onStack[i] = true;
            path.Add(i);

            int topologyStartIndex = _topological.EdgeStartingIndices[i];
            int topologyEndIndex = _topological.EdgeStartingIndices[i + 1];
            for (int j = topologyStartIndex; j < topologyEndIndex; j++)
            {
                VisitForCycles(_topological.Edges[j].To, ref visited, ref onStack, path);
            }

            onStack[i] = false;
            path.RemoveAt(path.Count - 1);
        }

        /// <summary>
        /// Lowest incoming and outgoing edge cost per remaining original node, plus the counts used
        /// to judge staleness.
        /// </summary>
        private sealed class NodePotentials
        {
            public readonly int NodeCount;
            public readonly int RemainingNodeCount;
            public readonly Dictionary<int, int> MinIncomingCost;
            public readonly Dictionary<int, int> MinOutgoingCost;

            private NodePotentials(int nodeCount, int remainingNodeCount, Dictionary<int, int> minIncomingCost, Dictionary<int, int> minOutgoingCost)
            {
                NodeCount = nodeCount;
                RemainingNodeCount = remainingNodeCount;
                MinIncomingCost = minIncomingCost;
                MinOutgoingCost = minOutgoingCost;
            }

            /// <summary>
            /// Scans every edge once and keeps the smaller cost at each real endpoint. Only the
            /// real-node end of an edge touching phantom index remainingNodeCount is recorded.
            /// </summary>
            public static NodePotentials Create(int nodeCount, int remainingNodeCount, IEnumerable<BipartiteEdge> edges, int[] unembedding)
            {
                Assert.That(unembedding.Length == remainingNodeCount, "unembedding.Length == remainingNodeCount");
                Assert.That(unembedding.All(node => node.IsBetween(0, nodeCount)), "unembedding.All(node => node.IsBetween(0, nodeCount))");

                var minIncomingCost = new Dictionary<int, int>(remainingNodeCount);
                var minOutgoingCost = new Dictionary<int, int>(remainingNodeCount);
                foreach (var edge in edges)
                {
                    Assert.That(edge.Left.IsBetween(0, remainingNodeCount + 1), "edge.Left.IsBetween(0, remainingNodeCount + 1)");
                    Assert.That(edge.Right.IsBetween(0, remainingNodeCount + 1), "edge.Right.IsBetween(0, remainingNodeCount + 1)");

                    // Left is the source of an edge. For edges 0→1 costing 4 and phantom→1 costing
                    // 2, node unembedding[1] gets MinIncomingCost 2, and node unembedding[0] gets
                    // MinOutgoingCost 4.
                    if (edge.Left < remainingNodeCount)
                    {
                        int nodeA = unembedding[edge.Left];
                        if (!minOutgoingCost.TryGetValue(nodeA, out int prevCost) || prevCost > edge.Cost) minOutgoingCost[nodeA] = edge.Cost;
                    }
                    // Nodes with no edge on a side get no entry in that dictionary.
                    if (edge.Right < remainingNodeCount)
                    {
                        int nodeB = unembedding[edge.Right];
                        if (!minIncomingCost.TryGetValue(nodeB, out int prevCost) || prevCost > edge.Cost) minIncomingCost[nodeB] = edge.Cost;
                    }
                }
                return new NodePotentials(nodeCount, remainingNodeCount, minIncomingCost, minOutgoingCost);
            }
        }

        /// <summary>
        /// IsStart true means Node is placed through MarkStartNodeAsUsed; false means through
        /// MarkEndNodeAsUsed.
        /// </summary>
        private struct GreedyCandidate
        {
            public readonly bool IsStart;
            public readonly int Node;

            public GreedyCandidate(bool isStart, int node)
            {
                IsStart = isStart;
                Node = node;
            }
        }
    }
}
