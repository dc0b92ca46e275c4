/*
 * Scores how alike two strings are by turning each into integer hashes and counting the hashes
 * they share. ComputeTripletHashes lowercases the text, strips one continuation marker, turns
 * digit runs into zeros and drops whitespace. It then hashes the first two characters, each
 * triplet and the last two. GetHashSimilarity needs two such lists in ascending order and merges
 * them in one pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.PDF.PDFiumTextExtraction.TextSimilarity;

internal static class TextHashing
{
    /// <summary>
    /// Returns matches divided by the longer list's length, so the score runs from 0 to 1 and a
    /// length gap lowers it.
    /// </summary>
    public static float GetHashSimilarity(IReadOnlyList<int> leftHashes, IReadOnlyList<int> rightHashes)
    {
        Lornetec.Utilities.NetStandard.Diagnostics.Assert.That(leftHashes.Ordered<int>().SequenceEqual(leftHashes), "leftHashes.Ordered().SequenceEqual(leftHashes)");
        Lornetec.Utilities.NetStandard.Diagnostics.Assert.That(rightHashes.Ordered<int>().SequenceEqual(rightHashes), "rightHashes.Ordered().SequenceEqual(rightHashes)");
        int longerCount = Math.Max(leftHashes.Count, rightHashes.Count);
        if (longerCount == 0)
            return 0.0f;
        // count the number of items in both lists: sum over both sets: O(n + m)
        int matchCount = 0;
        int leftIndex = 0;
        int rightIndex = 0;
        // Sorted merge walk: the side holding the smaller hash advances, and equal hashes count
        // once and advance both sides. Example: [1,2,5] against [2,5,7,9] matches 2 and 5, giving
        // 2/4 = 0.5.
        while (leftIndex < leftHashes.Count && rightIndex < rightHashes.Count)
        {
            int leftHash = leftHashes[leftIndex];
            int rightHash = rightHashes[rightIndex];
            if (leftHash == rightHash)
            {
                ++matchCount;
                ++leftIndex;
                ++rightIndex;
            }
            else if (leftHash < rightHash)
            {
                ++leftIndex;
            }
            else
            {
                ++rightIndex;
            }
        }
        // normalise the count as in 1 = same and 0 = different
        return matchCount / (float)longerCount;
    }

    public static IEnumerable<int> ComputeTripletHashes(string text)
    {
        List<int> characterHashes = NormalizeCharacters(text).Select(ch => ch.GetHashCode()).ToList<int>(text.Length + 2);
        List<int> hashes = new List<int>(characterHashes.Count + 2);
        // For the four characters abcd the list holds a, b, abc, bcd, c and d: six hashes.
        if (characterHashes.Count > 0)
            hashes.Add(characterHashes[0]);
        if (characterHashes.Count > 1)
            hashes.Add(characterHashes[1]);
        // We consider triplets and compute a hash of those 3 characters, this way we
        // just need to worry about integer hashes rather than strings.
        foreach ((int first, int second, int third) in characterHashes.SelectTriplewise<int>())
        {
            // The multiply-and-xor combine depends on character order; in the default unchecked
            // context the products wrap on overflow.
            int tripletHash = (first * 397 ^ second) * 397 ^ third;
            hashes.Add(tripletHash);
        }
        if (characterHashes.Count > 2)
            hashes.Add(characterHashes[characterHashes.Count - 2]);
        if (characterHashes.Count > 1)
            hashes.Add(characterHashes[characterHashes.Count - 1]);
        hashes.Capacity = hashes.Count;
        return hashes.Ordered<int>();
    }

    /// <summary>
    /// Checks only the first "cont" in the lowered text and removes it together with a listed
    /// suffix, and with its brackets when bracketed. Example: "table 3 (cont.)" finds index 9 and
    /// matches "." then ")", so it widens to index 8 and length 7, leaving "table 3 ".
    /// </summary>
    private static string RemoveContinuationMarker(string text)
    {
        string lower = text.ToLowerInvariantQuiet();
        int markerIndex = lower.IndexOf("cont", StringComparison.InvariantCulture);
        if (markerIndex == -1)
            return lower;
        bool isBracketed = markerIndex > 0 && text[markerIndex - 1] == '(';
        string afterMarker = lower.Substring(markerIndex + 4);
        // Trying "'d" before "'" makes "cont'd" lose its d; a bracketed match lacking ")" falls
        // through, and no match returns the text unchanged.
        foreach (string matchingCase in new string[4]
        {
            "inued",
            ".",
            "'d",
            "'"
        })
        {
            if (afterMarker.StartsWithMatchingCase(matchingCase))
            {
                int suffixLength = matchingCase.Length;
                if (isBracketed)
                {
                    if (suffixLength >= afterMarker.Length || afterMarker[suffixLength] != ')')
                        continue;
                    --markerIndex;
                    suffixLength += 2;
                }
                int markerEnd = markerIndex + 4 + suffixLength;
                return $"{MemoryExtensions.AsSpan(lower, 0, markerIndex)}{MemoryExtensions.AsSpan(lower, markerEnd)}";
            }
        }
        return lower;
    }

    /// <summary>
    /// Each digit run becomes max(3, length) zeros, so "page 7" and "page 12" both yield "page000";
    /// char.MinValue marks end of input, so a literal NUL is dropped too.
    /// </summary>
    private static IEnumerable<char> NormalizeCharacters(string text)
    {
        // Here we filter out pagination.
        using CharEnumerator enumerator = RemoveContinuationMarker(text).GetEnumerator();
        while (enumerator.MoveNext())
        {
            char ch = enumerator.Current;
            int digitCount = 0;
            while (char.IsDigit(ch))
            {
                ++digitCount;
                if (enumerator.MoveNext())
                {
                    ch = enumerator.Current;
                }
                else
                {
                    ch = char.MinValue;
                    break;
                }
            }
            if (digitCount > 0)
            {
                for (int index = 0; index < Math.Max(3, digitCount); ++index)
                    yield return '0';
            }
            if (ch == char.MinValue || char.IsWhiteSpace(ch))
            {
                continue;
            }

            yield return ch;
        }
    }
}
