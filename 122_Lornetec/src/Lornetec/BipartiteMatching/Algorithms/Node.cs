/*
 * Immutable holder of a cost, a previous index and a best flag, each set only by the constructor.
 */
namespace Lornetec.BipartiteMatching.Algorithms
{
    readonly struct Node
    {
        public int Cost { get; }

        public int Previous { get; }

        public bool IsBest { get; }

        public Node(int cost, int previous, bool isBest)
        {
            Cost = cost;
            Previous = previous;
            IsBest = isBest;
        }
    }
}
