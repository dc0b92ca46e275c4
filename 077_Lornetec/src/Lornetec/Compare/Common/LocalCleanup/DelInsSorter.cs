/*
 * Rewrites a sequence of diff operations by passing each Equal through unchanged and splitting a
 * DelIns into a series of smaller operations when both its deleted and inserted texts are
 * non-empty. The public Sort materialises the input and hands each DelIns to the private Sort,
 * together with the text of the Equal directly before and after it, if any. That method builds a
 * GrammarInfo for each side and pairs their chunks in order, from the first word chunk to the
 * last. Each chunk pair then passes through the string-level Sort, which peels off a shared
 * leading whitespace or punctuation character and a trailing newline as separate operations. All
 * results are produced lazily through iterators.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Collections;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Compare.Common.LocalCleanup
{
    /**
     * <summary>
     * Split the <see cref="DelIns"/> operations into smaller ones.
     * This has been designed to increase the chance that a <see cref="Collections.Modification"/> is created.
     *
     * <para>When a <see cref="DelIns"/> is split, the first and last <b>word</b>, <b>sentence</b> and <b>paragraph</b> chunks
     * of the deleted and inserted text are paired with each other.</para>
     *
     * <para>What is left in the middle is kept together in the middle.</para>
     * </summary>
     */
    public static class DelInsSorter
    {
        /**
         * <summary>
         * Sort the operations.
         * </summary>
         */
        public static IEnumerable<Operation> Sort(
                IEnumerable<Operation> operations,
                CharacterOptions baseCharacterOptions)
        {
            ExtendedCharacterOptions characterOptions = ExtendedCharacterOptions.From(baseCharacterOptions);
            // Materialising to an array lets the loop look up the neighbours by index; input that
            // is already an array is reused instead of being copied.
            var asArray = operations as Operation[] ?? operations.ToArray();
            int maxIndex = asArray.Length - 1;
            foreach ((Operation operation, int index) t in asArray.SelectWithIndex())
            {
                Operation operation = t.operation;
                int i = t.index;

                switch (operation)
                {
                    case Equal equal:
                        yield return equal;
                        continue;
                    default:
                        // Any operation that is not an Equal is cast to DelIns, so an operation of
                        // any other type makes this cast throw.
                        var delIns = (DelIns)operation;
                        // At either end of the array there is no neighbour, so null is used, and
                        // GetEq passes that on as null context.
                        Operation previousOperation = i > 0 ? asArray[i - 1] : null;
                        Operation nextOperation = i < maxIndex ? asArray[i + 1] : null;

                        string prevEq = GetEq(previousOperation);

                        string nextEq = GetEq(nextOperation);

                        foreach (Operation o in Sort(prevEq, delIns, nextEq, characterOptions))
                        {
                            yield return o;
                        }

                        break;
                }
            }

            yield break;
        }


        /// <summary>
        /// Yields the Equal's text, or null when the operation is missing or is itself a DelIns.
        /// </summary>
        private static string GetEq(Operation operation) => operation is Equal op ? op.Eq.ToString() : null;

        private static IEnumerable<Operation> Sort(
                string prevEq,
                DelIns delIns,
                string nextEq,
                ExtendedCharacterOptions characterOptions)
        {
            // A pure deletion or pure insertion has nothing to pair, so it is returned unchanged
            // as a single operation.
            if (delIns.Del.Length == 0 || delIns.Ins.Length == 0)
            {
                yield return delIns;
                yield break;
            }

            string delString = delIns.Del.ToString();
            string insString = delIns.Ins.ToString();


            // Both sides are analysed against the same surrounding Equal text, so their chunk
            // boundaries are judged in the same context.
            var delGrammarInfo = new GrammarInfo(prevEq, delString, nextEq, characterOptions);
            var insGrammarInfo = new GrammarInfo(prevEq, insString, nextEq, characterOptions);

            // Word chunks are emitted directly, without the whitespace or newline handling of the
            // string-level Sort; the pair is skipped only when both sides are empty.
            if (!delGrammarInfo.FirstWordChunk.IsNullOrEmpty() ||
                !insGrammarInfo.FirstWordChunk.IsNullOrEmpty())
            {
                yield return new DelIns(
                        delGrammarInfo.FirstWordChunk,
                        insGrammarInfo.FirstWordChunk);
            }

            foreach (Operation operation in Sort(
                      left: delGrammarInfo.FirstSentenceChunk,
                      right: insGrammarInfo.FirstSentenceChunk))
            {
                yield return operation;
            }

            foreach (Operation operation in Sort(
                      left: delGrammarInfo.FirstParagraphChunk,
                      right: insGrammarInfo.FirstParagraphChunk))
            {
                yield return operation;
            }

            // The middle chunks skip the trailing-newline split, although a shared leading
            // whitespace or punctuation character is still peeled off.
            foreach (Operation operation in Sort(
                      left: delGrammarInfo.Middle,
                      right: insGrammarInfo.Middle,
                      tryMatchTrailingNewLine: false))
            {
                yield return operation;
            }

            foreach (Operation operation in Sort(
                      left: delGrammarInfo.LastParagraphChunk,
                      right: insGrammarInfo.LastParagraphChunk))
            {
                yield return operation;
            }

            foreach (Operation operation in Sort(
                      left: delGrammarInfo.LastSentenceChunk,
                      right: insGrammarInfo.LastSentenceChunk))
            {
                yield return operation;
            }


            if (!delGrammarInfo.LastWordChunk.IsNullOrEmpty() ||
                !insGrammarInfo.LastWordChunk.IsNullOrEmpty())
            {
                yield return new DelIns(
                        delGrammarInfo.LastWordChunk,
                        insGrammarInfo.LastWordChunk);
            }
        }


        private static IEnumerable<Operation> Sort(string left,
                string right,
                bool tryMatchTrailingNewLine = true)
        {
            // A chunk pair that is empty on both sides produces no operations at all.
            if (left.IsNullOrEmpty() && right.IsNullOrEmpty())
            {
                yield break;
            }

            // Special handling of empty strings
            if (left.IsNullOrEmpty() ^ right.IsNullOrEmpty())
            {
                yield return new DelIns(left, right);
                yield break;
            }

            // Match a starting whitespace or punctuation
            if (left[0] == right[0] &&
                    (char.IsWhiteSpace(left[0]) || char.IsPunctuation(left[0])))
            {
                yield return new DelIns(string.Empty, string.Empty);
                yield return new Equal(left[0].ToString());

                left = left.Substring(1);
                right = right.Substring(1);
            }

            // Stripping the leading character can leave one side empty; for example, "," and ",x"
            // end up as DelIns("", "x"). This check also keeps the last-character indexing below
            // in range.
            if (!tryMatchTrailingNewLine ||
                    left.Length == 0 ||
                    right.Length == 0)
            {
                yield return new DelIns(left, right);
                yield break;
            }

            // For example, "a.\n" and "b\n" yield DelIns("a.", "b") followed by Equal("\n").
            if (left[left.Length - 1] == right[right.Length - 1] &&
                    right[right.Length - 1] == '\n')
            {
                left = left.Substring(0, left.Length - 1);
                right = right.Substring(0, right.Length - 1);

                yield return new DelIns(left, right);
                yield return new Equal('\n'.ToString());
            }
            else if (left[left.Length - 1] == '\n')
            {
                // This branch is reached only when the left side alone ends with a newline. The
                // right side must then contain no newline anywhere; the stripped newline is
                // emitted as a separate deletion after the main pair.
                Assert.That(!right.Contains('\n'), "!right.Contains(CharCode.NewLine)");

                left = left.Substring(0, left.Length - 1);

                yield return new DelIns(left, right);
                yield return new DelIns("\n", string.Empty);
            }
            else
            {
                // This covers the case where only the right side ends with a newline, so that
                // newline stays inside the inserted text.
                yield return new DelIns(left, right);
            }
        }
    }
}
