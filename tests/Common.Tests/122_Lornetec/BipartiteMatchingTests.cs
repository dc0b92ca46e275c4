/*
 * The tests cover Hungarian minimum-weight perfect matching, HamiltonianPath's successor analysis
 * and minimum-weight path, BlockMatching's alignment, and BipartiteMatchingModule's native library
 * set-up. The static constructor loads the native libraries once for the class. Complete turns a
 * cost matrix into a full edge list. Results come back as arrays indexed by node: a matching gives
 * each left node its right node, and a path gives each node its successor.
 */
using System.Collections.Generic;
using System.Reflection;
using Autofac;
using Lornetec.CDiff;
using Lornetec.Ioc;
using Lornetec.BipartiteMatching;
using Lornetec.BipartiteMatching.Algorithms;
using Lornetec.BipartiteMatching.Graph;
using Lornetec.Utilities.NetCore;
using Lornetec.Utilities.NetStandard.NativeLibraries;
using Xunit;

namespace Lornetec.Common.Tests;

public class BipartiteMatchingTests
{
    static BipartiteMatchingTests()
    {
        CompareNativeLibraries.Initialize(new NativeLibraryLoader());
    }

    /// <summary>
    /// There is one edge per (left, right) pair, with its cost taken from row l, column r.
    /// </summary>
    private static List<BipartiteEdge> Complete(int[,] costs)
    {
        var edges = new List<BipartiteEdge>();
        for (var l = 0; l < costs.GetLength(0); l++)
            for (var r = 0; r < costs.GetLength(1); r++)
                edges.Add(new BipartiteEdge(l, r, costs[l, r]));
        return edges;
    }

    [Fact]
    public void MinimumWeightPerfectMatching_FindsOptimalAssignment()
    {
        // Greedy row minima would take (0,1) and (1,1); the optimum is 1 + 2 + 2 = 5.
        var costs = new[,] { { 4, 1, 3 }, { 2, 0, 5 }, { 3, 2, 2 } };

        var matching = Hungarian.MinimumWeightPerfectMatching(3, Complete(costs));

        // Left 0 takes right 1, left 1 takes right 0 and left 2 takes right 2.
        Assert.Equal(new[] { 1, 0, 2 }, matching);
    }

    [Fact]
    public void MinimumWeightPerfectMatching_AvoidsLocallyCheapestPair()
    {
        // Taking the cheapest pair (0,0) at cost 1 forces a 100. The optimum is 0 to 1 (2), 1 to 0
        // (2) and 2 to 2 (1), a total of 5.
        var costs = new[,] { { 1, 2, 100 }, { 2, 100, 100 }, { 100, 100, 1 } };

        Assert.Equal(new[] { 1, 0, 2 }, Hungarian.MinimumWeightPerfectMatching(3, Complete(costs)));
    }

    [Fact]
    public void MinimumWeightPerfectMatching_ReturnsNullWithoutPerfectMatching()
    {
        // Both left nodes can only use right node 0.
        var edges = new[] { new BipartiteEdge(0, 0, 1), new BipartiteEdge(1, 0, 1) };

        // With no perfect matching the result is null.
        Assert.Null(Hungarian.MinimumWeightPerfectMatching(2, edges));
    }

    [Fact]
    public void IdentifyPotentialSuccessors_ExcludesNodesForcedApart()
    {
        // 0 -> 1 -> 2 must be kept in that order; 3 is free.
        var constraints = new int[4, 4];
        // constraints[a, b] = 1 means a must come before b. The pair 0 before 2 is listed as well
        // as the two steps that imply it.
        constraints[0, 1] = 1;
        constraints[1, 2] = 1;
        constraints[0, 2] = 1;

        // successors[a, b] is 1 when b may directly follow a, and 0 otherwise.
        var successors = HamiltonianPath.IdentifyPotentialSuccessors(4, constraints);

        Assert.Equal(1, successors[0, 1]);
        Assert.Equal(0, successors[0, 2]); // 1 has to come between 0 and 2
        Assert.Equal(0, successors[1, 0]); // 1 can never precede 0
        Assert.Equal(1, successors[0, 3]);
        Assert.Equal(1, successors[3, 0]);
        Assert.Equal(0, successors[2, 2]);
    }

    [Fact]
    public void MinimumWeightHamiltonianPath_ReturnsCheapestChainThroughPhantomNode()
    {
        // Nodes 0..3 with phantom node 4 closing the path, as the reading order code builds it.
        // The cheap chain is 2 -> 0 -> 3 -> 1.
        var edges = new List<BipartiteEdge>();
        // Only 0 to 3, 2 to 0 and 3 to 1 cost 1; every other pair costs 9. Phantom 4 enters node 2
        // and leaves node 1 at cost 0, and every other phantom edge costs 5. The path 4, 2, 0, 3,
        // 1, 4 therefore totals 3.
        var cost = new[,] { { 0, 9, 9, 1 }, { 9, 0, 9, 9 }, { 1, 9, 0, 9 }, { 9, 1, 9, 0 } };
        for (var i = 0; i < 4; i++)
            for (var j = 0; j < 4; j++)
                if (i != j) edges.Add(new BipartiteEdge(i, j, cost[i, j]));
        for (var i = 0; i < 4; i++)
        {
            edges.Add(new BipartiteEdge(4, i, i == 2 ? 0 : 5));
            edges.Add(new BipartiteEdge(i, 4, i == 1 ? 0 : 5));
        }

        var successors = HamiltonianPath.MinimumWeightHamiltonianPath(5, edges);

        Assert.NotNull(successors);
        var path = new List<int>();
        // Starting from the phantom node and following successors until it comes back lists the
        // path in order.
        for (var current = successors![4]; current != 4; current = successors[current]) path.Add(current);
        Assert.Equal(new[] { 2, 0, 3, 1 }, path);
    }

    [Fact]
    public void MinimumWeightHamiltonianPath_JoinsCyclesOfTheAssignment()
    {
        // The cheapest assignment is two 2-cycles {0,1} and {2,phantom 3}; patching must join them
        // into one path through the phantom node.
        var edges = new[]
        {
            new BipartiteEdge(0, 1, 0), new BipartiteEdge(1, 0, 0),
            new BipartiteEdge(2, 3, 0), new BipartiteEdge(3, 2, 0),
            new BipartiteEdge(1, 2, 3), new BipartiteEdge(3, 0, 3),
        };

        // Joining the cycles through 1 to 2 and 3 to 0, at cost 3 each, gives the cycle 3, 0, 1,
        // 2, 3.
        var successors = HamiltonianPath.MinimumWeightHamiltonianPath(4, edges);

        Assert.NotNull(successors);
        var path = new List<int>();
        for (var current = successors![3]; current != 3; current = successors[current]) path.Add(current);
        Assert.Equal(new[] { 0, 1, 2 }, path);
    }

    [Fact]
    public void FindOptimalAlignment_ChainsAnEdgeSharingARightToTheEdgeBeforeItsRun()
    {
        // (1,1) and (2,1) share Right 1 and left 1 is opaque, so (2,1) cannot follow (1,1), but it
        // can follow (0,0): the best alignment is (0,0) then (2,1), cost 6.
        var edges = new[] { new BipartiteEdge(0, 0, 1), new BipartiteEdge(1, 1, 1), new BipartiteEdge(2, 1, 5) };

        // Both predicates given here return false for every input. The result lists the chosen
        // edges in chain order.
        var aligned = BlockMatching.FindOptimalAlignment(edges, _ => false, _ => false);

        Assert.Equal(new[] { edges[0], edges[2] }, aligned);
    }

    private sealed class RecordingLoader : INativeLibraryLoader
    {
        /// <summary>
        /// Each Initialize call records the assembly it was given.
        /// </summary>
        public readonly List<Assembly?> Initialized = [];
        public void Initialize(Assembly? assembly = null) => Initialized.Add(assembly);
    }

    [Fact]
    public void Module_OnContainerStart_InitializesTheDiffAndMatchingAssemblies()
    {
        var loader = new RecordingLoader();
        var container = new IocContainer();
        // Registering this instance makes it the loader the module resolves from the container.
        container.Builder.RegisterInstance<INativeLibraryLoader>(loader);

        container.LoadAndStart(new BipartiteMatchingModule());

        // Both assemblies must be initialised, the diff assembly first and then the matching
        // assembly.
        Assert.Equal(new[] { typeof(SuffixAutomaton).Assembly, typeof(Hungarian).Assembly }, loader.Initialized);
    }
}
