namespace Lornetec.Utilities.NetStandard
{
    public static class TrigramUtil
    {
        /// <summary>
        /// Hashes of the text's character trigrams, in text order; a text shorter than three
        /// characters gives the hash of the whole text (none when empty).
        /// </summary>
        public static IEnumerable<int> TrigramHashes(this string text)
        {
            if (string.IsNullOrEmpty(text)) yield break;
            if (text.Length < 3)
            {
                yield return StringComparer.Ordinal.GetHashCode(text);
                yield break;
            }
            for (var i = 0; i + 3 <= text.Length; i++)
            {
                yield return StringComparer.Ordinal.GetHashCode(text.Substring(i, 3));
            }
        }

        /// <summary>
        /// Dice coefficient of two sorted hash lists taken as multisets: twice the shared count over
        /// the total count; 0 when both are empty.
        /// </summary>
        public static float DiceCoefficient(IReadOnlyList<int> sortedA, IReadOnlyList<int> sortedB)
        {
            var total = sortedA.Count + sortedB.Count;
            if (total == 0) return 0f;
            int i = 0, j = 0, shared = 0;
            while (i < sortedA.Count && j < sortedB.Count)
            {
                if (sortedA[i] == sortedB[j]) { shared++; i++; j++; }
                else if (sortedA[i] < sortedB[j]) i++;
                else j++;
            }
            return 2f * shared / total;
        }
    }
}
