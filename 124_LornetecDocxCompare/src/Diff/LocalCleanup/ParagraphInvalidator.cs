/*
 * Finds the paragraph-sized ranges of an edit script where the sentence-level diff is mostly
 * scattered short matches, and rewrites them. Each delimiter-bearing node gets a range running
 * from just past the nearest earlier paragraph-end character to just past its own first newline or
 * form feed. Ranges judged usable only get a shared trailing newline pulled out of their final
 * DelIns. Unusable ranges collapse into one DelIns. Partially usable ranges collapse the same way
 * but keep a leading and trailing Equal. Each handler returns the node the scan resumes from, so
 * the order of the replacements matters.
 */
using System.Text;
using Lornetec.CDiff.LocalCleanup;
using Lornetec.Collections;
using Lornetec.Docx.Compare.Codecs;
using Lornetec.Docx.Compare.Diff.Atom;
using Lornetec.Docx.Compare.State;
using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Format.Numbering;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.Compare.Diff.LocalCleanup
{
    /// <summary>
    /// Invalidates paragraphs where sentence diff yields an unusable result and shifts paragraph marks towards the
    /// beginning of the paragraph.
    /// </summary>
    internal class ParagraphInvalidator
    {
        /// <summary>
        /// Characters that close a paragraph; used both to find where a range ends and, through the
        /// paragraph-end set, where it starts.
        /// </summary>
        private static readonly char[] ParagraphDelimiters = { '\n', '\f' };

        private readonly Atom.Atom[] _leftAtoms;
        private readonly Atom.Atom[] _rightAtoms;

        /// <summary>
        /// Built once in the constructor from the comparison state; the searches scan these arrays
        /// repeatedly.
        /// </summary>
        private readonly char[] _paragraphStarts;
        private readonly char[] _paragraphEnds;

        /// <summary>
        /// The special character standing for a numbering atom; Single() in the constructor throws
        /// unless the numbering codec maps to exactly one character.
        /// </summary>
        private readonly char _numberingChar;
        /// <summary>
        /// Passed to the statistics of each range being classified: bookmarks, comment references,
        /// sentinels, space and period.
        /// </summary>
        private readonly HashSet<char> _sentenceDiffNoisyChars;

        public ParagraphInvalidator(Atom.Atom[] leftAtoms, Atom.Atom[] rightAtoms, ComparisonState state)
        {
            _leftAtoms = leftAtoms;
            _rightAtoms = rightAtoms;

            // Encoded block-content characters also count as paragraph ends, so a range start can
            // fall just after a block as well as after a newline.
            CharSet encodedBlockContentChars = CodecClassifier.GetEncodedBlockContentChars(state);
            encodedBlockContentChars.UnionWith(ParagraphDelimiters);
            _paragraphEnds = encodedBlockContentChars.ToArray();

            SpecialCharacterManager scm = state.SpecialCharacterManager;

            _numberingChar =
                scm.GetSpecialCharactersForType<NumberingCodec>().Single();

            // Tabs, positional tabs, breaks, end-of-cell marks and ':' are the markers whose
            // presence in a range's leading Equal makes it a noisy prefix.
            CharSet paragraphStarts = CharSet.From(new IEnumerable<char>[]
            {
                scm.GetSpecialCharactersForType<TabCodec>(),
                scm.GetSpecialCharactersForType<PTabCodec>(),
                scm.GetSpecialCharactersForType<BreakCodec>(),
                scm.GetSpecialCharactersForType<TableEndOfCellCodec>(),
            });
            paragraphStarts.Add(':');

            _paragraphStarts = paragraphStarts.ToArray();

            _sentenceDiffNoisyChars = new HashSet<char>(CodecClassifier.GetBookmarks(state)
                .Concat(CodecClassifier.GetCommentRefs(state))
                .Concat(CodecClassifier.GetSentinels(state))
                .Concat(new[] { ' ' })
                .Concat(new[] { '.' }));
        }

        /// <summary>
        /// Outcome of ClassifyRange; each value picks one rewrite in InvalidateParagraphs.
        /// </summary>
        private enum RangeType
        {
            Valid,
            Invalid,
            PartiallyValid,
        }

        /// <summary>
        /// Invalidates paragraphs where sentence diff yields an unusable result and
        /// shifts paragraph marks towards the beginning of the paragraph.
        /// </summary>
        public EditScript InvalidateParagraphs(IEnumerable<Operation> operations)
        {
            EditScript editScript = new EditScript(operations, true);

            var node = editScript.FirstOrDefault();

            while (node is not null)
            {
                // Nodes with no newline or form feed end no paragraph and are passed over; for the
                // others, end is the key just past that delimiter.
                if (!NodeToLastRelevantKey(node, out Key end))
                {
                    node = node.Next;
                    continue;
                }

                // Walks back to the nearest earlier node holding a paragraph-end character; with
                // none, the range starts at the beginning of both documents.
                Key start = ProceedingKeyOrStart(node);

                // An unchanged node whose paragraph is short or empty on either side is left as
                // is. Example: start (10,20) and end (60,200) give lengths 50 and 180; the larger
                // is at least 100, so the range is still classified.
                if (node.Value is Equal && CheckDiffRangeLength(start, end))
                {
                    node = node.Next;
                    continue;
                }

                EditScript range = editScript.GetRange(start, end);

                // Every handler returns a node inside or after the rewritten range; the Next below
                // then moves past it, so replaced nodes are not visited again.
                switch (ClassifyRange(range))
                {
                    case RangeType.Valid:
                        node = ShiftTerminalNewline(editScript, range, node);
                        break;

                    case RangeType.Invalid:
                        node = InvalidateRange(editScript, range);
                        break;

                    case RangeType.PartiallyValid:
                        node = InvalidateRangePartial(editScript, range);
                        break;

                    default:
                        throw new InvalidCaseException(range);
                }

                node = node.Next;
            }

            return editScript;
        }

        /// <summary>
        /// Finds the last character of the sentence (may extend to multiple following paragraph marks) containing the
        /// provided node.
        /// </summary>
        private static bool NodeToLastRelevantKey(
            ISkipListNode<Key, Operation> node,
            out Key key)
        {
            switch (node.Value)
            {
                case Equal eq:
                    {
                        // Only the first delimiter in the node counts, so a node holding several
                        // paragraphs is handled one range at a time as the script is rewritten.
                        var foundKey = eq.Eq.TryFindIndexOfAny(ParagraphDelimiters, out var j);
                        key = node.Key + (j + 1);
                        return foundKey;
                    }

                case DelIns di:
                    {
                        var foundDel = di.Del.TryFindIndexOfAny(ParagraphDelimiters, out var delIndex);
                        var foundIns = di.Ins.TryFindIndexOfAny(ParagraphDelimiters, out var insIndex);
                        // A DelIns advances each side separately by its own delimiter position, so
                        // left and right may end at different offsets.
                        key = node.Key + new Key(delIndex + 1, insIndex + 1);
                        return foundDel || foundIns;
                    }
            }

            throw new ArgumentOutOfRangeException(nameof(node), node, "unhandled operation");
        }

        /// <summary>
        /// Finds the first character of the sentence containing the provided node (if found).
        /// </summary>
        private Key ProceedingKeyOrStart(ISkipListNode<Key, Operation> node)
        {
            for (var prev = node.Prev; prev is not null; prev = prev.Prev)
            {
                if (NodeToFirstRelevantKey(prev, out var key))
                {
                    return key;
                }
            }

            // If we got here there is no trimmable terminal in our range...

            return new Key(0, 0); // Start of file.
        }

        /// <summary>
        /// Finds the first applicable character of the node value (if found).
        /// </summary>
        private bool NodeToFirstRelevantKey(
            ISkipListNode<Key, Operation> node,
            out Key key)
        {
            switch (node.Value)
            {
                case Equal eq:
                    {
                        // Uses the last paragraph-end character in the node, so the range starts
                        // as close to the current node as possible.
                        var foundKey = eq.Eq.TryFindLastIndexOfAny(_paragraphEnds, out var j);
                        key = node.Key + (j + 1);
                        return foundKey;
                    }

                case DelIns di:
                    {
                        var foundDel = di.Del.TryFindLastIndexOfAny(_paragraphEnds, out var delIndex);
                        var foundIns = di.Ins.TryFindLastIndexOfAny(_paragraphEnds, out var insIndex);
                        key = node.Key + new Key(delIndex + 1, insIndex + 1);
                        return foundDel || foundIns;
                    }
            }

            throw new ArgumentOutOfRangeException(nameof(node), node, "unhandled operation");
        }

        private static bool CheckDiffRangeLength(Key start, Key end)
        {
            int lengthLeft = end.Left - start.Left;
            int lengthRight = end.Right - start.Right;

            const int minLengthRangeToCheck = 100;
            // Returns true when the range may be skipped: one side is empty, or both sides are
            // shorter than 100 characters.
            return lengthLeft == 0 || lengthRight == 0 || System.Math.Max(lengthLeft, lengthRight) < minLengthRangeToCheck;
        }

        private RangeType ClassifyRange(EditScript rangeScript)
        {
            var rangeStats = new ExtendedEditScriptStats(rangeScript, _sentenceDiffNoisyChars);

            // The match threshold grows with the range: a total length of 1000 allows 40 matched
            // characters, while 300 gives 12 and so stays at the floor of 25.
            double largestPermittedMatchLength = System.Math.Max(25, 0.04 * rangeStats.TotalLength);

            // Any of these conditions keeps the sentence diff; the rest of the method runs only
            // for ranges that are large, changed on both sides and mostly unmatched.
            if (rangeStats.DelLength is 0 // Range contains no changes.
                || rangeStats.InsLength is 0 // Range contains no changes.
                || rangeStats.TotalLength < 100 // Range is too small.
                || rangeStats.EqLength > 0.2 * rangeStats.TotalLength // Range (left form) has too much matched content.
                || rangeStats.LargestMatch > largestPermittedMatchLength) // Range contains long matched sequence
            {
                return RangeType.Valid;
            }

            // A poorly matched range becomes one DelIns unless its leading Equal looks like a
            // prefix worth keeping or the numbering test below holds.
            if (!ContainsNoisyPrefix(rangeScript) && !NumberingChanged(rangeScript))
            {
                return RangeType.Invalid;
            }

            return RangeType.PartiallyValid;
        }

        private bool ContainsNoisyPrefix(EditScript rangeScript)
        {
            if (rangeScript.FirstOrDefault()?.Value is not Equal first)
            {
                return false;
            }

            // TryFindIndexOfAny searches the whole leading Equal, so a paragraph-start marker
            // anywhere in it qualifies, not only at its start.
            if (first.Eq.TryFindIndexOfAny(_paragraphStarts, out _))
            {
                return true;
            }

            return first.Eq.Length >= 25;
        }

        private bool NumberingChanged(EditScript rangeScript)
        {
            var start = rangeScript.Start;

            var (leftText, rightText) = rangeScript.LeftAndRightText();

            // Offsets within the range text are turned into atom indexes by adding the range start
            // on the matching side.
            int left = leftText.IndexOf(_numberingChar);
            if (left == -1)
            {
                return false;
            }

            int right = rightText.IndexOf(_numberingChar);
            if (right == -1)
            {
                return false;
            }

            // Only the first numbering character on each side is read.
            var leftNumbering = ReadNumbering(_leftAtoms[start.Left + left]);

            if (leftNumbering.IsNullOrEmpty())
            {
                return false;
            }

            var rightNumbering = ReadNumbering(_rightAtoms[start.Right + right]);

            if (rightNumbering.IsNullOrEmpty())
            {
                return false;
            }

            // True only when both numbering texts exist, are non-empty and are equal.
            return leftNumbering == rightNumbering;
        }

        /// <summary>
        /// AssertNotNull makes a numbering element without a value fail rather than return null.
        /// </summary>
        private static string ReadNumbering(Atom.Atom numberingAtom) =>
            NumberingInstance.From(numberingAtom.Element).Value.AssertNotNull();

        /// <summary>
        /// Applies a "universal" unwind to the given range.
        /// </summary>
        private static ISkipListNode<Key, Operation> InvalidateRange(EditScript edits, EditScript range)
        {
            // The replacement starts at the same keys as the range, so ReplaceRange puts it
            // exactly where the old operations were.
            EditScript rangeReplacement = new EditScript(range.Start.Left, range.Start.Right);

            var (left, right) = range.LeftAndRightText();

            // All text of each side, matched or not, goes into a single delete and a single
            // insert.
            rangeReplacement.AppendDelIns(left, right);

            return edits.ReplaceRange(rangeReplacement);
        }

        /// <summary>
        /// Invalidates a range with boundary considerations, the first static (Equal) script (if one exists) and the
        /// last will not be invalidated.
        /// </summary>
        private static ISkipListNode<Key, Operation> InvalidateRangePartial(EditScript edits, EditScript range)
        {
            // Adding an Equal to a Key moves the start past that Equal. Example: start (100,200)
            // with a leading Equal of 30 characters becomes (130,230).
            Key start = range.Start;
            if (range.FirstOrDefault()?.Value is Equal s0)
            {
                start += s0;
            }

            Key end = range.End;
            if (range.LastOrDefault()?.Value is Equal s1)
            {
                end -= s1;
            }

            // Without a leading or trailing Equal there is nothing to keep, so the whole range is
            // collapsed.
            if (start == range.Start && end == range.End)
            {
                return InvalidateRange(edits, range);
            }

            // The narrower range is read from the full script again so that ReplaceRange works on
            // the real nodes.
            var smallerRange = edits.GetRange(start, end);

            var unwindRange = InvalidateRange(edits, smallerRange);

            // When a trailing Equal was kept, the node after the replacement is returned so the
            // scan continues from there.
            return end == range.End
                ? unwindRange
                : unwindRange.Next.AssertNotNull(); // Do not unwind the last sentence so it will be shifted later.
        }

        private static ISkipListNode<Key, Operation> ShiftTerminalNewline(
            EditScript edits,
            EditScript range,
            ISkipListNode<Key, Operation> current)
        {
            // Only the range's final operation is examined; earlier DelIns operations are not
            // changed.
            var script = range.Last().Value;

            if (
                script is not DelIns delIns ||
                !HasTerminalNewline(delIns.Del) ||
                !HasTerminalNewline(delIns.Ins))
            {
                return current;
            }

            // The replacement starts at the last node's key, so only that final DelIns is
            // replaced.
            EditScript shiftedEquals = new EditScript(range.Last().Key.Left, range.Last().Key.Right);

            // When both sides are exactly "\n", the DelIns becomes a plain Equal newline with no
            // DelIns before it.
            bool appendEquals = !(delIns.Del.Length == 1 && delIns.Ins.Length == 1);

            if (appendEquals)
            {
                // Example: Del "abc\n" and Ins "xy\n" become DelIns("abc","xy") followed by
                // Equal("\n").
                var delLeft = delIns.Del.ToString().Substring(0, delIns.Del.Length - 1);
                var delRight = delIns.Ins.ToString().Substring(0, delIns.Ins.Length - 1);

                shiftedEquals.AppendDelIns(delLeft, delRight);
            }

            shiftedEquals.AppendEqual("\n");

            var replaced = edits.ReplaceRange(shiftedEquals);

            // Returns the new Equal newline node when a DelIns was put before it, so the caller
            // resumes after the newline.
            return appendEquals ? replaced.Next! : replaced;
        }

        private static bool HasTerminalNewline(StringBuilder text) =>
            text.Length != 0 && text[text.Length - 1] == '\n';
    }
}
