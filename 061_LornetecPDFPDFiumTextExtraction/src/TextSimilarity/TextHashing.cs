using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.PDF.PDFiumTextExtraction.TextSimilarity;

internal static class TextHashing
{
    /// <summary>
    /// Both lists must be sorted ascending; a merge walk then counts shared hashes in O(n + m). Two
    /// empty lists score 0, not 1.
    /// </summary>
    public static float GetHashSimilarity(IReadOnlyList<int> leftHashes, IReadOnlyList<int> rightHashes)
    {
        Lornetec.Utilities.NetStandard.Diagnostics.Assert.That(leftHashes.Ordered<int>().SequenceEqual(leftHashes), "leftHashes.Ordered().SequenceEqual(leftHashes)");
        Lornetec.Utilities.NetStandard.Diagnostics.Assert.That(rightHashes.Ordered<int>().SequenceEqual(rightHashes), "rightHashes.Ordered().SequenceEqual(rightHashes)");
        // Dividing by the longer count keeps the score in 0..1, e.g. 3 matches against lengths 4
        // and 6 gives 0.5.
        int c = Math.Max(leftHashes.Count, rightHashes.Count);
        if (c == 0)
            return 0.0f;
        // count the number of items in both lists: sum over both sets: O(n + m)
        int d1 = 0;
        int d2 = 0;
        int d3 = 0;
        while (d2 < leftHashes.Count && d3 < rightHashes.Count)
        {
            int num1 = leftHashes[d2];
            int num2 = rightHashes[d3];
            if (num1 == num2)
            {
                // Each match consumes one entry from each side, so duplicated hashes only pair up
                // as often as both lists hold them.
                ++d1;
                ++d2;
                ++d3;
            }
            else if (num1 < num2)
            {
                ++d2;
            }
            else
            {
                ++d3;
            }
        }
        // normalise the count as in 1 = same and 0 = different
        return d1 / (float)c;
    }

    /// <summary>
    /// Returns sorted hashes ready for GetHashSimilarity; a text of n normalised characters yields
    /// n + 2 entries when n is at least 3.
    /// </summary>
    public static IEnumerable<int> ComputeTripletHashes(string text)
    {
        List<int> list = NormalizeCharacters(text).Select(ch => ch.GetHashCode()).ToList<int>(text.Length + 2);
        List<int> ints = new List<int>(list.Count + 2);
        // The first two and last two single-character hashes are added so the text edges weigh as
        // much as the middle.
        if (list.Count > 0)
            ints.Add(list[0]);
        if (list.Count > 1)
            ints.Add(list[1]);
        // We consider triplets and compute a hash of those 3 characters, this way we
        // just need to worry about integer hashes rather than strings.
        foreach ((int num1, int num2, int num3) in list.SelectTriplewise<int>())
        {
            // Multiplying by 397 before xor makes the triplet hash depend on character order;
            // overflow just wraps.
            int num4 = (num1 * 397 ^ num2) * 397 ^ num3;
            ints.Add(num4);
        }
        if (list.Count > 2)
            ints.Add(list[list.Count - 2]);
        if (list.Count > 1)
            ints.Add(list[list.Count - 1]);
        ints.Capacity = ints.Count;
        return ints.Ordered<int>();
    }

    /// <summary>
    /// Removes one "cont", "continued", "cont.", "cont'd" or "cont'" marker, and its brackets when
    /// written as "(cont...)". Always returns lowercase text.
    /// </summary>
    private static string RemoveContinuationMarker(string text)
    {
        string lower = text.ToLowerInvariantQuiet();
        int num1 = lower.IndexOf("cont", StringComparison.InvariantCulture);
        if (num1 == -1)
            return lower;
        bool flag = num1 > 0 && text[num1 - 1] == '(';
        string str = lower.Substring(num1 + 4);
        foreach (string matchingCase in new string[4]
        {
            "inued",
            ".",
            "'d",
            "'"
        })
        {
            if (str.StartsWithMatchingCase(matchingCase))
            {
                int index = matchingCase.Length;
                if (flag)
                {
                    // A bracketed marker is removed only when its closing bracket follows
                    // directly; otherwise the next suffix is tried.
                    if (index >= str.Length || str[index] != ')')
                        continue;
                    --num1;
                    index += 2;
                }
                int num2 = num1 + 4 + index;
                return $"{MemoryExtensions.AsSpan(lower, 0, num1)}{MemoryExtensions.AsSpan(lower, num2)}";
            }
        }
        return lower;
    }

    /// <summary>
    /// Whitespace is dropped, and every run of digits becomes at least three zeros, so "Page 7" and
    /// "Page 12" give the same characters.
    /// </summary>
    private static IEnumerable<char> NormalizeCharacters(string text)
    {
        // Here we filter out pagination.
        using CharEnumerator enumerator = RemoveContinuationMarker(text).GetEnumerator();
        while (enumerator.MoveNext())
        {
            char ch2 = enumerator.Current;
            int num1 = 0;
            while (char.IsDigit(ch2))
            {
                ++num1;
                if (enumerator.MoveNext())
                {
                    ch2 = enumerator.Current;
                }
                else
                {
                    // MinValue marks the end of input after a trailing digit run, so nothing
                    // further is emitted.
                    ch2 = char.MinValue;
                    break;
                }
            }
            if (num1 > 0)
            {
                for (int index = 0; index < Math.Max(3, num1); ++index)
                    yield return '0';
            }
            if (ch2 == char.MinValue || char.IsWhiteSpace(ch2))
            {
                continue;
            }

            yield return ch2;
        }
    }
}
