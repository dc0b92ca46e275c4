using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

internal static partial class ParagraphFrameBuilder
{
    internal sealed partial class ParagraphLineBreaker
    {
        // Mutation journal for speculative trial-and-rewind. A checkpoint is one int + one slot-token
        // reference + a few primitives; rewind undoes only the slot mutations made since it was taken,
        // so per-candidate restore cost scales with the number of mutations, not with the journal's length.
        public readonly struct Checkpoint
        {
            private readonly int _index;
            private readonly LineItem? _pending;
            private readonly bool _done;
            private readonly bool _openedBySoftWrap;
            private readonly int _consecutiveHyphens;
            private readonly int _journalCount;

            private Checkpoint(
                int index, LineItem? pending, bool done,
                bool openedBySoftWrap, int consecutiveHyphens, int journalCount)
            {
                _index = index;
                _pending = pending;
                _done = done;
                _openedBySoftWrap = openedBySoftWrap;
                _consecutiveHyphens = consecutiveHyphens;
                _journalCount = journalCount;
            }

            /// <summary>
            /// Records only the journal length, not its entries, so taking a checkpoint costs the
            /// same however long the journal grows.
            /// </summary>
            internal static Checkpoint Of(ParagraphLineBreaker breaker)
                => new(
                    breaker._pos, breaker._carry, breaker._done,
                    breaker._afterWrap, breaker._consecutiveHyphenatedLines,
                    breaker._itemEdits.Count);

            internal void RestoreTo(ParagraphLineBreaker breaker)
            {
                // Walk newest to oldest so a slot mutated several times since the checkpoint ends
                // at its earliest recorded original.
                for (int i = breaker._itemEdits.Count - 1; i >= _journalCount; i--)
                {
                    var (slot, original) = breaker._itemEdits[i];
                    breaker._items[slot] = original;
                }

                // Drop the undone entries so a later rewind to an older checkpoint does not replay
                // them again.
                breaker._itemEdits.RemoveRange(_journalCount, breaker._itemEdits.Count - _journalCount);
                breaker._pos = _index;
                breaker._carry = _pending;
                breaker._done = _done;
                breaker._afterWrap = _openedBySoftWrap;
                breaker._consecutiveHyphenatedLines = _consecutiveHyphens;
            }
        }

        // Full-journal snapshot: captures every journaled slot's current token alongside the
        // journal order so rewind can replay exactly.
        internal readonly struct JournalSnapshot
        {
            private readonly (int Slot, LineItem Original)[] _entries;
            private readonly LineItem[] _capturedSlotTokens;

            private JournalSnapshot(
                (int Slot, LineItem Original)[] entries,
                LineItem[] capturedSlotTokens)
            {
                _entries = entries;
                _capturedSlotTokens = capturedSlotTokens;
            }

            /// <summary>
            /// Pairs each journal entry with the slot's token at capture time; a slot journaled
            /// twice is captured twice with the same current token.
            /// </summary>
            internal static JournalSnapshot Of(ParagraphLineBreaker breaker)
                => new(
                    breaker._itemEdits.ToArray(),
                    breaker._itemEdits.Select(mutation => breaker._items[mutation.Index]).ToArray());

            internal void RestoreTo(ParagraphLineBreaker breaker)
            {
                // First unwind every journaled mutation back to the originals, leaving the slots
                // as they were before any entry was recorded.
                for (int i = breaker._itemEdits.Count - 1; i >= 0; i--)
                {
                    var (slot, original) = breaker._itemEdits[i];
                    breaker._items[slot] = original;
                }

                breaker._itemEdits.Clear();
                // Then reapply each captured token in journal order and rebuild the journal, so
                // both slot contents and undo history match the moment of capture.
                for (int i = 0; i < _entries.Length; i++)
                {
                    breaker._items[_entries[i].Slot] = _capturedSlotTokens[i];
                    breaker._itemEdits.Add(_entries[i]);
                }
            }
        }

        // Splits a run's text into case pieces: caps uppercase the whole text, plain text passes
        // through unchanged, and small caps alternate between converted and unconverted slices.
        private static IEnumerable<CasePiece> RunsOf(RunProperties style, string text, double metricsFontSize)
        {
            // Caps takes precedence: when both flags are set, small caps is never applied.
            if (style.Caps)
            {
                yield return new CasePiece(text.ToUpperInvariant(), style, metricsFontSize);
                yield break;
            }

            if (!style.SmallCaps)
            {
                yield return new CasePiece(text, style, metricsFontSize);
                yield break;
            }

            // Small caps: lowercase letters become uppercase at 80%; everything else keeps the original style.
            var smallStyle = style with { FontSize = style.FontSize * 0.8 };
            int index = 0;
            // Empty text yields no pieces in small-caps mode, while the caps and plain branches
            // still yield one empty piece.
            while (index < text.Length)
            {
                bool lower = IsLowerCase(text[index]);
                int start = index;
                // Gathers a maximal run of characters sharing the same lowercase state, so each
                // slice is converted or left whole.
                while (index < text.Length && IsLowerCase(text[index]) == lower)
                {
                    index++;
                }

                string slice = text[start..index];
                // Lowercase slices are uppercased and shaped at the reduced size; metricsFontSize
                // stays unchanged, so line metrics follow the full size.
                yield return lower
                    ? new CasePiece(slice.ToUpperInvariant(), smallStyle, metricsFontSize)
                    : new CasePiece(slice, style, metricsFontSize);
            }
        }
    }
}
