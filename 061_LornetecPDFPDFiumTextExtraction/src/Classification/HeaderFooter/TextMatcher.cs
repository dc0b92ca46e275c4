/*
 * Scores how alike two short texts are. Text is lowercased, stripped of a "continued" marker,
 * cleared of whitespace and has each digit run turned into zeros. It is then hashed per character,
 * combined into trigram hashes padded with single-character hashes at both ends, and sorted.
 * TrigramSimilarityScore walks two such sorted lists together to count shared hashes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.PDF.PDFiumTextExtraction.Classification.HeaderFooter
{
    internal static class TextMatcher
    {
        public static float TrigramSimilarityScore(IReadOnlyList<int> leftHashes, IReadOnlyList<int> rightHashes)
        {
            // Assert both lists are sorted - the caller assures us they are.
            Assert.That(leftHashes.Ordered().SequenceEqual(leftHashes), "leftHashes.Ordered().SequenceEqual(leftHashes)");
            Assert.That(rightHashes.Ordered().SequenceEqual(rightHashes), "rightHashes.Ordered().SequenceEqual(rightHashes)");

            // Dividing by the longer list's length keeps the score between 0 and 1 and penalises
            // length differences. [1,2,2,5] against [2,2,3] shares two hashes out of 4, giving
            // 0.5.
            int n = Math.Max(leftHashes.Count, rightHashes.Count);
            if (n == 0)
            {
                // Two empty lists score 0, not 1.
                return 0;
            }

            int numSharedHashes = 0;
            var leftIndex = 0;
            var rightIndex = 0;
            while(leftIndex < leftHashes.Count
                && rightIndex < rightHashes.Count)
            {
                int firstHash = leftHashes[leftIndex];
                int secondHash = rightHashes[rightIndex];
                // Sorted-merge walk: equal values advance both sides, so duplicates pair off one
                // to one; otherwise the side holding the smaller value advances.
                if (firstHash == secondHash)
                {
                    numSharedHashes++;
                    leftIndex++;
                    rightIndex++;
                }
                else if (firstHash < secondHash)
                {
                    leftIndex++;
                }
                else
                {
                    rightIndex++;
                }
            }

            return (float)numSharedHashes / n;
        }

        public static IEnumerable<int> GetOrderedTrigramHashes(string text)
        {
            var charHashes = GetTrigramChars(text)
                .Select(ch => ch.GetHashCode())
                .ToList(text.Length + 2);

            var hashes = new List<int>(charHashes.Count + 2);
            // The first two and last two characters also add single-character hashes, so edge
            // characters weigh more. A one-character text gets just one such hash from these
            // steps.
            if (charHashes.Count > 0)
            {
                hashes.Add(charHashes[0]);
            }

            if (charHashes.Count > 1)
            {
                hashes.Add(charHashes[1]);
            }

            foreach ((int left, int henceleft, int central) in charHashes.SelectTriplewise())
            {
                // Since * binds tighter than ^, this is ((left * 397) ^ henceleft) * 397 ^
                // central, so the order of the three hashes changes the result.
                int trigramCharHash = (left * 397 ^ henceleft) * 397 ^ central;
                hashes.Add(trigramCharHash);
            }

            if (charHashes.Count > 2)
            {
                hashes.Add(charHashes[charHashes.Count - 2]);
            }

            if (charHashes.Count > 1)
            {
                hashes.Add(charHashes[charHashes.Count - 1]);
            }

            hashes.Capacity = hashes.Count; // Trim the fat

            // Sorted output is what TrigramSimilarityScore asserts on.
            return hashes.Ordered();
        }

        /// <summary>
        /// Only the first "cont" is considered. If none of the listed suffixes follows it, as in
        /// "contents", the lowercased text is returned unchanged.
        /// </summary>
        private static string NormaliseHeaderText(string text)
        {
            var lowerText = text.ToLowerInvariantQuiet();
            int contIndex = lowerText.IndexOf("cont", StringComparison.InvariantCulture);
            if (contIndex == -1)
            {
                return lowerText;
            }

            // Contains trigger to remove "(continued)"
            bool canHaveWrappingParentheses = contIndex > 0 && text[contIndex - 1] == '(';
            string textAfterCont = lowerText.Substring(contIndex + 4);

            var continues = new List<string> { "inued", ".", "'", "'d" };
            foreach (string inituum in continues)
            {
                if (!textAfterCont.StartsWithMatchingCase(inituum))
                {
                    continue;
                }

                int suffixStubLength = inituum.Length;

                // A "(" before "cont" requires a ")" straight after the suffix, and then both
                // parentheses are cut too. "Chapter 3 (continued)" has contIndex 11, which moves
                // to 10 with a stub of 7, leaving "chapter 3 ".
                if (canHaveWrappingParentheses)
                {
                    if (textAfterCont.Length <= suffixStubLength
                        || textAfterCont[suffixStubLength] != ')')
                    {
                        // Without the closing parenthesis, this suffix is skipped and the next one
                        // is tried.
                        continue;
                    }

                    contIndex -= 1;
                    suffixStubLength += 2;
                }

                string trimmed = lowerText.Substring(0, contIndex)
                    + lowerText.Substring(contIndex + 4 + suffixStubLength);
                return trimmed;
            }

            return lowerText;
        }

        private static IEnumerable<char> GetTrigramChars(string text)
        {
            var normalisedText = NormaliseHeaderText(text);
            using var chars = normalisedText.GetEnumerator();

            while (chars.MoveNext())
            {
                char ch = chars.Current;

                // Each digit run becomes max(3, run length) zeros. So "Page 7" and "Page 12" both
                // give p,a,g,e,0,0,0, and only runs of four or more digits change the count.
                int digitCount = 0;
                while (char.IsDigit(ch))
                {
                    digitCount++;
                    if (chars.MoveNext())
                    {
                        ch = chars.Current;
                    }
                    else
                    {
                        // '\0' marks that the text ended inside a digit run, so nothing further is
                        // emitted.
                        ch = '\0';
                        break;
                    }
                }

                // Header 0 and Header 1 => 000 and 000-ish
                // But also 1000 and 0
                if (digitCount > 0)
                {
                    for (int i = 0; i < Math.Max(3, digitCount); i++)
                    {
                        yield return '0';
                    }
                }

                // The character that ended a digit run is emitted here as well; whitespace never
                // is.
                if (ch != '\0' && !char.IsWhiteSpace(ch))
                {
                    yield return ch;
                }
            }
        }
    }
}
