/*
 * Removes runs of zero-weight characters from a string, then maps later diff text back to the
 * original positions so the runs can be put back. Strip records each maximal run together with its
 * start index in the unstripped input. Splice and Interlace then consume diff text in order,
 * sharing two cursors: _index, the position in the original string, and _removedIndex, the next
 * pending removal. Subclasses call ResetIndices before each pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Lornetec.CDiff;
using Lornetec.Collections;
using Lornetec.Docx.Compare.Utils;
using Lornetec.Utilities.NetStandard.Collections;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.Compare.Diff.LocalCleanup
{
    internal abstract class ZeroWeightCharacterAdjuster
    {
        /// <summary>
        /// Each maximal run of these characters in the input becomes one Removal.
        /// </summary>
        private readonly char[] _zeroWeightChars;

        protected readonly List<Removal> Removals;

        /// <summary>
        /// Position in the original, unstripped string where the next piece of diff text starts; it
        /// advances by the text's length plus any run put back after it.
        /// </summary>
        private int _index = 0;

        /// <summary>
        /// Index into Removals of the next run that has not yet been put back.
        /// </summary>
        private int _removedIndex = 0;

        protected ZeroWeightCharacterAdjuster(char[] zeroWeightChars)
        {
            _zeroWeightChars = zeroWeightChars;
            Removals = new List<Removal>();
        }

        public string Strip(string target)
        {
            var sb = new StringBuilder();
            var currentPosition = 0;

            while (currentPosition < target.Length)
            {
                var currentRemovalIndex = target.IndexOfAny(_zeroWeightChars, currentPosition);

                if (currentRemovalIndex == -1)
                    break;

                //  All special characters are typically adjacent to each other - e.g. "\n\n" - so
                //  we have to track all removals as one unit else it gets *very* slow
                //  due to the alternate diff running through large blocks of parentheses characters
                //      ie. "((((((((((((((((((((((((((((((((((((((((((((((((())))))))))))))))))))))))))))))))))))))))))))))))))"
                //          where inflated counts are containing spaces - adjustments move the spaces around every character
                //          in the sequence - which has to be evaluated by the encompassing Diff match patch diff as well as
                //          the alternate diff
                var specialCharacters = target
                    .Skip(currentRemovalIndex)
                    .TakeWhile(IsZeroWeight)
                    .StringConcat();

                // OriginalIndex is the run's start in the unstripped input. For example, "ab"
                // followed by two newlines and then "cd" records Removal(2, the two newlines) and
                // returns "abcd".
                Removals.Add(new Removal(currentRemovalIndex, specialCharacters));

                sb.Append(target.AsSpan(currentPosition, currentRemovalIndex - currentPosition));

                currentPosition = currentRemovalIndex + specialCharacters.Length;
            }

            // Adds the tail after the last run, or the whole input when no run was found.
            sb.Append(target.AsSpan(currentPosition));

            return sb.ToString();
        }

        protected void ResetIndices()
        {
            _index = 0;
            _removedIndex = 0;
        }

        protected class Removal
        {
            public Removal(int originalIndex, string removedString)
            {
                OriginalIndex = originalIndex;
                RemovedString = removedString;
            }

            public int OriginalIndex { get; }

            public string RemovedString { get; }

            public override string ToString()
            {
                return $"Removal({OriginalIndex}, {RemovedString})";
            }
        }

        /// <summary>
        /// Splits a piece of stripped text at every pending removal it reaches, pairing each slice
        /// with the run that follows it, or null for the final slice. A removal exactly at the end
        /// of the text is attached to that text. For example, "abcd" at _index 0 with Removal(2,
        /// newline) yields ("ab", newline), moving _index to 3, then ("cd", null), leaving _index
        /// at 5.
        /// </summary>
        protected IEnumerable<(StringBuilder Text, string SingleRemoval)> Splice(StringBuilder target)
        {
            var current = Removals.ElementAtOrDefault(_removedIndex);

            // This fast path applies when no pending removal falls inside the text or exactly at
            // its end.
            if (current == null || _index + target.Length < current.OriginalIndex)
            {
                _index += target.Length;
                yield return (target, null);
                yield break;
            }

            Assert.That(_index <= current.OriginalIndex, "_index <= current.OriginalIndex");

            var value = target.ToString();
            var startPosition = 0;

            // _index + target.Length - startPosition is the original position where the
            // not-yet-sliced rest of the text ends.
            while (current != null && current.OriginalIndex <= _index + target.Length - startPosition)
            {
                // The length is zero when the removal starts at _index, which yields an empty
                // slice.
                var length = current.OriginalIndex - _index;

                var text = value[startPosition..(startPosition + length)];
                startPosition += text.Length;

                _index += (text.Length + current.RemovedString.Length);
                yield return (new StringBuilder(text), current.RemovedString);

                current = Removals.ElementAtOrDefault(++_removedIndex);
            }

            // Nothing is yielded for an empty remainder, so a text ending exactly at a removal
            // produces no trailing empty slice.
            var remaining = value[startPosition..];

            if (remaining.Length == 0)
                yield break;

            _index += remaining.Length;

            yield return (new StringBuilder(remaining), null);
        }

        /// <summary>
        /// Returns the text with pending runs put back at their original positions. When none falls
        /// inside, it returns the same builder after advancing _index. A null run from Splice
        /// appends nothing.
        /// </summary>
        protected StringBuilder Interlace(StringBuilder target)
        {
            var next = Removals.ElementAtOrDefault(_removedIndex);

            if (next == null || _index + target.Length < next.OriginalIndex)
            {
                _index += target.Length;
                return target;
            }

            var sb = new StringBuilder();

            foreach (var (text, removedChars) in Splice(target))
            {
                sb.Append(text);
                sb.Append(removedChars);
            }

            return sb;
        }

        private bool IsZeroWeight(char c)
        {
            return c.IsAnyOf(_zeroWeightChars);
        }
    }
}
