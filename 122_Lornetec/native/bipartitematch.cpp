// Native "bipartitematch" library used by Lornetec.BipartiteMatching (Hungarian, HamiltonianPath).
//
// Entry points (Cdecl):
//   BOOL HungarianMinimumWeightPerfectMatching(n, edgeCount, edges, matching)
//       Minimum-weight perfect matching of left nodes 0..n-1 to right nodes 0..n-1 over the given
//       edges (Kuhn-Munkres with potentials, O(n^3)). matching[left] = right. Pairs without an
//       edge cannot be matched; duplicate edges keep their smallest cost. Returns FALSE when no
//       perfect matching exists or an edge names a node outside 0..n-1.
//
//   void IdentifyPotentialSuccessorsFromTopologicalConstraints(n, constraints, potentialSuccessors)
//       constraints is a row-major n x n matrix; a non-zero [u, v] means u must come before v.
//       potentialSuccessors[i, j] is set to 1 when j can directly follow i in some order that
//       keeps all constraints: i != j, j does not have to come before i, and no third node has
//       to come between them (after i and before j). Otherwise it is 0.
//
//   BOOL HungarianMinimumWeightHamiltonianPath(n, edgeCount, edges, successors)
//       Edge (Left, Right, Cost) lets Right follow Left at that cost. A minimum-weight
//       successor assignment (cycle cover) is found with the Hungarian algorithm, and its cycles
//       are then patched together where the edges allow it, always taking the cheapest patch.
//       successors[i] is the node that follows i. When the cycles cannot all be joined the
//       result still holds cycles; FALSE is returned only when no cycle cover exists at all.
//       Callers close the path with a phantom node, so one cycle through it is one path.

#include <algorithm>
#include <cstdint>
#include <limits>
#include <vector>

#if defined(_WIN32)
#define BM_EXPORT extern "C" __declspec(dllexport)
#define BM_CALL __cdecl
#else
#define BM_EXPORT extern "C" __attribute__((visibility("default")))
#define BM_CALL
#endif

namespace {

// Must match Lornetec.BipartiteMatching.Graph.BipartiteEdge: Left, Right, Cost as three ints.
struct BipartiteEdge
{
    int32_t left;
    int32_t right;
    int32_t cost;
};

static_assert(sizeof(BipartiteEdge) == 12, "BipartiteEdge must be three packed ints");

constexpr int64_t NoEdge = std::numeric_limits<int64_t>::max();
constexpr int64_t Infinity = std::numeric_limits<int64_t>::max();

// Dense n x n cost matrix; NoEdge marks pairs without an edge.
bool BuildCostMatrix(int32_t n, int32_t edgeCount, const BipartiteEdge* edges, std::vector<int64_t>& cost)
{
    cost.assign(size_t(n) * size_t(n), NoEdge);
    for (int32_t e = 0; e < edgeCount; ++e)
    {
        const BipartiteEdge& edge = edges[e];
        if (edge.left < 0 || edge.left >= n || edge.right < 0 || edge.right >= n) return false;
        int64_t& cell = cost[size_t(edge.left) * size_t(n) + size_t(edge.right)];
        cell = std::min<int64_t>(cell, edge.cost);
    }
    return true;
}

// Kuhn-Munkres with row and column potentials over a possibly sparse matrix. Fills
// rowToColumn; returns false when no perfect matching exists.
bool SolveAssignment(int32_t n, const std::vector<int64_t>& cost, std::vector<int32_t>& rowToColumn)
{
    // 1-based internally; column 0 is the virtual start column.
    std::vector<int64_t> u(size_t(n) + 1, 0), v(size_t(n) + 1, 0), minv(size_t(n) + 1);
    std::vector<int32_t> p(size_t(n) + 1, 0), way(size_t(n) + 1, 0);
    std::vector<char> used(size_t(n) + 1);

    for (int32_t i = 1; i <= n; ++i)
    {
        p[0] = i;
        int32_t j0 = 0;
        std::fill(minv.begin(), minv.end(), Infinity);
        std::fill(used.begin(), used.end(), 0);
        do
        {
            used[size_t(j0)] = 1;
            int32_t i0 = p[size_t(j0)];
            int64_t delta = Infinity;
            int32_t j1 = -1;
            const int64_t* row = &cost[size_t(i0 - 1) * size_t(n)];
            for (int32_t j = 1; j <= n; ++j)
            {
                if (used[size_t(j)]) continue;
                int64_t c = row[j - 1];
                if (c != NoEdge)
                {
                    int64_t cur = c - u[size_t(i0)] - v[size_t(j)];
                    if (cur < minv[size_t(j)])
                    {
                        minv[size_t(j)] = cur;
                        way[size_t(j)] = j0;
                    }
                }
                if (minv[size_t(j)] < delta)
                {
                    delta = minv[size_t(j)];
                    j1 = j;
                }
            }
            // No free column can be reached from the rows in the tree: no perfect matching.
            if (j1 < 0 || delta == Infinity) return false;
            for (int32_t j = 0; j <= n; ++j)
            {
                if (used[size_t(j)])
                {
                    u[size_t(p[size_t(j)])] += delta;
                    v[size_t(j)] -= delta;
                }
                else if (minv[size_t(j)] != Infinity)
                {
                    minv[size_t(j)] -= delta;
                }
            }
            j0 = j1;
        } while (p[size_t(j0)] != 0);

        do
        {
            int32_t j1 = way[size_t(j0)];
            p[size_t(j0)] = p[size_t(j1)];
            j0 = j1;
        } while (j0 != 0);
    }

    rowToColumn.assign(size_t(n), -1);
    for (int32_t j = 1; j <= n; ++j)
    {
        if (p[size_t(j)] != 0) rowToColumn[size_t(p[size_t(j)] - 1)] = j - 1;
    }
    for (int32_t i = 0; i < n; ++i)
    {
        int32_t j = rowToColumn[size_t(i)];
        if (j < 0 || cost[size_t(i) * size_t(n) + size_t(j)] == NoEdge) return false;
    }
    return true;
}

// Joins the cycles of a successor assignment: arcs a->succ[a] and c->succ[c] from two different
// cycles are replaced by a->succ[c] and c->succ[a] when both edges exist. The cheapest such
// patch is applied until one cycle remains or no patch is possible.
void PatchCycles(int32_t n, const std::vector<int64_t>& cost, std::vector<int32_t>& successor)
{
    std::vector<int32_t> cycle(static_cast<size_t>(n), -1);
    while (true)
    {
        std::fill(cycle.begin(), cycle.end(), -1);
        int32_t cycleCount = 0;
        for (int32_t start = 0; start < n; ++start)
        {
            if (cycle[size_t(start)] >= 0) continue;
            int32_t node = start;
            while (cycle[size_t(node)] < 0)
            {
                cycle[size_t(node)] = cycleCount;
                node = successor[size_t(node)];
            }
            ++cycleCount;
        }
        if (cycleCount <= 1) return;

        int64_t bestDelta = Infinity;
        int32_t bestA = -1, bestC = -1;
        for (int32_t a = 0; a < n; ++a)
        {
            int32_t sa = successor[size_t(a)];
            int64_t costA = cost[size_t(a) * size_t(n) + size_t(sa)];
            for (int32_t c = 0; c < n; ++c)
            {
                if (cycle[size_t(c)] == cycle[size_t(a)]) continue;
                int32_t sc = successor[size_t(c)];
                int64_t ac = cost[size_t(a) * size_t(n) + size_t(sc)];
                int64_t ca = cost[size_t(c) * size_t(n) + size_t(sa)];
                if (ac == NoEdge || ca == NoEdge) continue;
                int64_t delta = ac + ca - costA - cost[size_t(c) * size_t(n) + size_t(sc)];
                if (delta < bestDelta)
                {
                    bestDelta = delta;
                    bestA = a;
                    bestC = c;
                }
            }
        }
        if (bestA < 0) return;
        std::swap(successor[size_t(bestA)], successor[size_t(bestC)]);
    }
}

} // namespace

BM_EXPORT int32_t BM_CALL HungarianMinimumWeightPerfectMatching(int32_t n, int32_t edgeCount,
                                                                const BipartiteEdge* edges, int32_t* matching)
{
    try
    {
        if (n < 0 || edgeCount < 0 || (edges == nullptr && edgeCount > 0) || (matching == nullptr && n > 0)) return 0;
        std::vector<int64_t> cost;
        if (!BuildCostMatrix(n, edgeCount, edges, cost)) return 0;
        std::vector<int32_t> rowToColumn;
        if (!SolveAssignment(n, cost, rowToColumn)) return 0;
        std::copy(rowToColumn.begin(), rowToColumn.end(), matching);
        return 1;
    }
    catch (...)
    {
        return 0;
    }
}

BM_EXPORT void BM_CALL IdentifyPotentialSuccessorsFromTopologicalConstraints(int32_t n, const int32_t* constraints,
                                                                             int32_t* potentialSuccessors)
{
    if (n <= 0) return;
    const size_t size = size_t(n);
    const size_t words = (size + 63) / 64;

    // reach[i] = nodes reachable from i by a path of one or more constraints.
    std::vector<uint64_t> reach(size * words, 0);
    for (size_t i = 0; i < size; ++i)
        for (size_t j = 0; j < size; ++j)
            if (constraints[i * size + j] != 0) reach[i * words + j / 64] |= uint64_t(1) << (j % 64);

    for (size_t k = 0; k < size; ++k)
    {
        const uint64_t* rk = &reach[k * words];
        for (size_t i = 0; i < size; ++i)
        {
            if (!(reach[i * words + k / 64] >> (k % 64) & 1)) continue;
            uint64_t* ri = &reach[i * words];
            for (size_t w = 0; w < words; ++w) ri[w] |= rk[w];
        }
    }

    // between[i] = nodes reachable from i by a path of two or more constraints, i.e. nodes that
    // have another node forced between them and i.
    std::vector<uint64_t> between(size * words, 0);
    for (size_t i = 0; i < size; ++i)
    {
        uint64_t* bi = &between[i * words];
        const uint64_t* ri = &reach[i * words];
        for (size_t k = 0; k < size; ++k)
        {
            if (!(ri[k / 64] >> (k % 64) & 1)) continue;
            const uint64_t* rk = &reach[k * words];
            for (size_t w = 0; w < words; ++w) bi[w] |= rk[w];
        }
    }

    for (size_t i = 0; i < size; ++i)
    {
        for (size_t j = 0; j < size; ++j)
        {
            bool jBeforeI = reach[j * words + i / 64] >> (i % 64) & 1;
            bool separated = between[i * words + j / 64] >> (j % 64) & 1;
            potentialSuccessors[i * size + j] = (i != j && !jBeforeI && !separated) ? 1 : 0;
        }
    }
}

BM_EXPORT int32_t BM_CALL HungarianMinimumWeightHamiltonianPath(int32_t n, int32_t edgeCount,
                                                                const BipartiteEdge* edges, int32_t* matchingOut)
{
    try
    {
        if (n < 0 || edgeCount < 0 || (edges == nullptr && edgeCount > 0) || (matchingOut == nullptr && n > 0)) return 0;
        std::vector<int64_t> cost;
        if (!BuildCostMatrix(n, edgeCount, edges, cost)) return 0;
        std::vector<int32_t> successor;
        if (!SolveAssignment(n, cost, successor)) return 0;
        PatchCycles(n, cost, successor);
        std::copy(successor.begin(), successor.end(), matchingOut);
        return 1;
    }
    catch (...)
    {
        return 0;
    }
}
