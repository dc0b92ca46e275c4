namespace Lornetec.Html.Compare.Comparison.RunContent;

using Lornetec.Utilities.NetStandard.Collections;
using Lornetec.Utilities.NetStandard.Extensions;

/// <summary>
/// Removes container start and end atoms left unpaired when divisible content moves between
/// containers.
/// </summary>
internal static class DivisibleRunContentAtomCleaner
{
    /// <summary>
    /// Works in place on the list; when the left containers are balanced, only the pairing pass
    /// runs.
    /// </summary>
    public static void Clean(List<DiffAtom> diffAtoms)
    {
        DefaultDictionary<Type, Stack<int>> matchedContainers = new();
        DefaultDictionary<Type, Stack<int>> unmatchedContainerOpenings = new();
        Dictionary<int, int> endIndexLookup = new();
        HashSet<int> indicesToRemove;

        // An unbalanced left side is taken to mean containers were moved.
        bool hasMoveChanges = !HasBalancedContainers(diffAtoms);

        // Remove eventual mismatched del-ins
        if (hasMoveChanges) {
            // Left-only container boundaries are dropped first, so the pairing pass sees fewer
            // stray boundaries.
            var indices = diffAtoms
                .SelectWithIndex()
                .Where(d => d.Item1.Left is DivisibleContainerStartAtom or DivisibleContainerEndAtom)
                .Where(d => d.Item1.Right == null)
                .Select(p => p.Item2)
                .ToHashSet();

            RemoveAtIndices(diffAtoms, indices);
        }

        // Indices refer to the list after the first removal, so they are collected only after it.
        indicesToRemove = new HashSet<int>();

        for (int index = 0; index < diffAtoms.Count; index++) {
            DiffAtom diffAtom = diffAtoms[index];
            // The container type comes from the significant atom's element, so different container
            // types pair separately.
            Type containerType = diffAtom.SignificantAtom.Element.GetType();

            switch (diffAtom.Left) {
                case DivisibleContainerStartAtom: {
                        // Record LastStart (Opening) so we can find it for the closing.
                        matchedContainers[containerType].Push(index);

                        // Lookup current unmatched opening
                        // Then record the find
                        if (unmatchedContainerOpenings.TryGetValue(containerType, out Stack<int>? openingIndices) && openingIndices.Count > 0) {
                            // Links this left start to the innermost open right start of the same
                            // type, marking it as crossing a move.
                            endIndexLookup[index] = openingIndices.Peek();
                        }
                        break;
                    }

                case DivisibleContainerEndAtom: {
                        // Pair this close with the most recent LastStart for its type.
                        int startIndex = matchedContainers[containerType].Pop();

                        // Only starts linked to a right opening count as moved; both boundaries go
                        // only if they have no right counterpart.
                        if (endIndexLookup.ContainsKey(startIndex)) {
                            // This is a move change.
                            
                            if (diffAtoms[startIndex].Right == null) {
                                indicesToRemove.Add(startIndex);
                            }

                            if (diffAtom.Right == null) {
                                indicesToRemove.Add(index);
                            }
                        }
                        break;
                    }
            }

            switch (diffAtom.Right) {
                case DivisibleContainerStartAtom: {
                        // Record LastEnd (Opening) so we can find it for the closing.
                        unmatchedContainerOpenings[containerType].Push(index);

                        // Lookup current matched opening
                        // Then record the find
                        if (matchedContainers.TryGetValue(containerType, out Stack<int>? openingIndices) && openingIndices.Count > 0) {
                            // A right start opening while a left start is open links that left
                            // start to this index, overwriting any earlier link.
                            endIndexLookup[openingIndices.Peek()] = index;
                        }
                        break;
                    }

                case DivisibleContainerEndAtom: {
                        // Pair this close with the most recent LastEnd for its type.
                        unmatchedContainerOpenings[containerType].Pop();

                        break;
                    }
            }
        }

        // Removal is deferred so that stored indices stay valid during the loop.
        RemoveAtIndices(diffAtoms, indicesToRemove);
    }

    /// <summary>
    /// Example: start, end, start, end is balanced; end, start fails at once because the balance
    /// drops below zero.
    /// </summary>
    static bool HasBalancedContainers(List<DiffAtom> diffAtoms)
    {
        IEnumerable<IAtom> atoms = diffAtoms.Select(d => d.Left).Where(m => m is
            DivisibleContainerStartAtom or
            DivisibleContainerEndAtom);

        int balance = 0;

        foreach (IAtom atom in atoms) {
            bool isStart = atom is DivisibleContainerStartAtom;

            balance += isStart ? 1 : -1;

            // If balance < 0, we see an "end" before any starts, which will only
            // happen if we have moved containers.
            if (balance < 0) {
                return false;
            }
        }

        // If the final balance is 0 we have a balanced set
        return balance == 0;
    }

    /// <summary>
    /// Compacts in one pass, keeping order; indices refer to positions before removal.
    /// </summary>
    private static void RemoveAtIndices<T>(List<T> list, HashSet<int> indicesToRemove)
    {
        int writeIndex = 0;
        for (int readIndex = 0; readIndex < list.Count; readIndex++) {
            if (indicesToRemove.Contains(readIndex)) {
                // Skip this element (don't copy it)
                continue;
            }

            // Copy element if it's not supposed to be removed
            list[writeIndex] = list[readIndex];
            writeIndex++;
        }

        // Remove extra elements at the end
        list.RemoveRange(writeIndex, list.Count - writeIndex);
    }
}
