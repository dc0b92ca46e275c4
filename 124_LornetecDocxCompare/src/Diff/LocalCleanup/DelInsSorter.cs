/*
 * Reorders a diff so that each replacement is split into smaller, grammar-aligned pieces. Sort
 * walks the operation array and passes Equal operations through unchanged. Any other operation is
 * treated as a DelIns and handed to OrderDelIns, together with the text of the Equal neighbours on
 * each side. OrderDelIns builds a GrammarInfo for the deleted text and one for the inserted text,
 * both with the same context. It then emits paired pieces in a fixed order: first word, first
 * sentence, first paragraph, middle, last paragraph, last sentence, last word. SplitPunctuation
 * moves a shared leading punctuation or whitespace character, or a shared trailing newline, out
 * into an Equal.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Collections;
using Lornetec.Utilities.NetStandard.Chars;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.Compare.Diff.LocalCleanup
{
    internal static class DelInsSorter
    {
        /**
         * Ordering:
         * - 1. Sentence order
         * - 2. Words per sentence order
         * - 3. Other implied order
         */
        public static IEnumerable<Operation> Sort(IEnumerable<Operation> operations, CharacterOptions baseCharacterOptions)
        {
            var characterOptions = ExtendedCharacterOptions.From(baseCharacterOptions);
            // The array gives index access to both neighbours, and it avoids enumerating the
            // source more than once.
            var operationsArray = operations as Operation[] ?? operations.ToArray();
            var maxIndex = operationsArray.Length - 1;
            foreach(var (op, index) in operationsArray.SelectWithIndex())
            {
                if (op is Equal equal)
                {
                    yield return equal;
                    continue;
                }

                var delIns = (DelIns) op;
                var previous = index > 0 ? operationsArray[index - 1] : null;
                var next = index < maxIndex ? operationsArray[index + 1] : null;

                // A missing neighbour, or one that is not an Equal, becomes null, which
                // GrammarInfo treats as having no context on that side.
                var prevEq = ToStringIfEqual(previous);
                var nextEq = ToStringIfEqual(next);
                foreach (var ordered in OrderDelIns(prevEq, delIns, nextEq, characterOptions))
                {
                    yield return ordered;
                }
            }
        }

        private static string ToStringIfEqual(Operation op) => (op as Equal)?.Eq.ToString();

        #pragma warning disable SA1600

        private static IEnumerable<Operation> OrderDelIns(string prevEq, DelIns delIns, string nextEq, ExtendedCharacterOptions characterOptions)
        {
            // A pure deletion or a pure insertion has no counterpart to align with, so it is
            // emitted whole.
            if (delIns.Del.Length == 0 || delIns.Ins.Length == 0)
            {
                yield return delIns;
                yield break;
            }

            var del = delIns.Del.ToString();
            var ins = delIns.Ins.ToString();

            // Both infos get the same prev and next text, so their chunk boundaries are computed
            // against the same context and can be paired.
            var delInfo = new GrammarInfo(prevEq, del, nextEq, characterOptions);
            var insInfo = new GrammarInfo(prevEq, ins, nextEq, characterOptions);

            if (!delInfo.FirstWordChunk.IsNullOrEmpty() || !insInfo.FirstWordChunk.IsNullOrEmpty())
            {
                // One side of the pair may be empty, for example when only the deleted text splits
                // a word with its neighbour.
                yield return new DelIns(delInfo.FirstWordChunk, insInfo.FirstWordChunk, DelInsLabel.Default);
            }

            foreach (var op in SplitPunctuation(delInfo.FirstSentenceChunk, insInfo.FirstSentenceChunk))
            {
                yield return op;
            }

            foreach (var op in SplitPunctuation(delInfo.FirstParagraphChunk, insInfo.FirstParagraphChunk))
            {
                yield return op;
            }

            // Only the middle piece skips the trailing newline match. Every boundary chunk tries
            // it.
            foreach (var op in SplitPunctuation(delInfo.Middle, insInfo.Middle, tryMatchTrailingNewLine: false))
            {
                yield return op;
            }

            foreach (var op in SplitPunctuation(delInfo.LastParagraphChunk, insInfo.LastParagraphChunk))
            {
                yield return op;
            }

            foreach (var op in SplitPunctuation(delInfo.LastSentenceChunk, insInfo.LastSentenceChunk))
            {
                yield return op;
            }

            if (!delInfo.LastWordChunk.IsNullOrEmpty() || !insInfo.LastWordChunk.IsNullOrEmpty())
            {
                yield return new DelIns(delInfo.LastWordChunk, insInfo.LastWordChunk, DelInsLabel.Default);
            }
        }

        private static IEnumerable<Operation> SplitPunctuation(string left, string right, bool tryMatchTrailingNewLine = true)
        {
            if (left.IsNullOrEmpty() && right.IsNullOrEmpty())
            {
                yield break;
            }

            // If exactly one side is empty, nothing can be shared, so the pair is emitted as is.
            if (left.IsNullOrEmpty() ^ right.IsNullOrEmpty())
            {
                yield return new DelIns(left, right, DelInsLabel.Default);
                yield break;
            }

            // Example: ". Foo" against ". Bar" yields an empty DelIns, then Equal ".", then
            // continues with " Foo" and " Bar". Only one leading character is stripped.
            if (left[0] == right[0])
            {
                if (char.IsWhiteSpace(left[0]) || char.IsPunctuation(left[0]))
                {
                    yield return new DelIns(string.Empty, string.Empty, DelInsLabel.Default);
                    yield return new Equal(left[0].ToString());
                    left = left.Substring(1);
                    right = right.Substring(1);
                }
            }

            // Stripping the first character can leave one side empty, so the trailing character
            // cannot be compared.
            if (!tryMatchTrailingNewLine || left.Length == 0 || right.Length == 0)
            {
                yield return new DelIns(left, right, DelInsLabel.Default);
                yield break;
            }

            // Example: "abc\n" against "xy\n" yields DelIns("abc", "xy") followed by Equal("\n").
            if (left[left.Length - 1] == right[right.Length - 1] && right[right.Length - 1] == CharCode.NewLine)
            {
                left = left.Substring(0, left.Length - 1);
                right = right.Substring(0, right.Length - 1);
                yield return new DelIns(left, right, DelInsLabel.Default);
                yield return new Equal(CharCode.NewLine.ToString());
                yield break;
            }

            yield return new DelIns(left, right, DelInsLabel.Default);
        }
        
        #pragma warning restore SA1600
    }
}
