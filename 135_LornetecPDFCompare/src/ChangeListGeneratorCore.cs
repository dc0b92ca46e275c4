/*
 * Turns a sequence of diff operations into a list of Change objects by walking the left and right
 * labeled text elements in step with each operation's text. GetChanges resets the shared
 * iterators, alignments and result list, then dispatches each operation: equal text consumes both
 * sides, deletions consume the left, insertions the right, and moves one side per alignment chunk.
 * Every handler builds one change per chunk through the ChangeBuilder and asserts that the element
 * text matches the operation text. Because the iterators and result are fields shared by all
 * handlers, operations must be handled in the given order, one GetChanges call at a time per
 * instance.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Lornetec.Collections;
using Lornetec.PDF.Compare.Changes;
using Lornetec.PDF.PDFiumTextExtraction;
using Lornetec.Utilities.NetStandard.Algorithms;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.PDF.Compare
{
    internal class ChangeListGeneratorCore
    {
        private readonly ChangeBuilder _changeBuilder;
        
        /// <summary>
        /// Alignment data keyed by move Id; may stay null when no Move operation occurs, since only
        /// HandleMove asserts that it is set.
        /// </summary>
        private IDictionary<int, MoveAlignments>? _moveAlignments;

        /// <summary>
        /// Every handler that consumes left-side text advances this cursor, so handler calls must
        /// follow the operation order exactly.
        /// </summary>
        private TextElementIterator _leftIterator;

        private TextElementIterator _rightIterator;

        /// <summary>
        /// Changes are appended in the order they are built, which mirrors the operation order.
        /// </summary>
        private List<Change> _result;

        public ChangeListGeneratorCore(ChangeBuilder changeBuilder)
        {
            _changeBuilder = changeBuilder;
        }

        public IEnumerable<Change> GetChanges(
            IReadOnlyCollection<Operation> operations,
            IReadOnlyCollection<LabeledTextElement> leftTextElements,
            IReadOnlyCollection<LabeledTextElement> rightTextElements,
            IDictionary<int, MoveAlignments>? moveAlignments = null)
        {
            // Fresh iterators and a fresh list on each call, so a reused instance starts again
            // from the first element of each side.
            _leftIterator = new TextElementIterator(leftTextElements);
            _rightIterator = new TextElementIterator(rightTextElements);
            _moveAlignments = moveAlignments;
            _result = new List<Change>();

            // Operations of any other type match no case and add no change.
            foreach (var op in operations)
            {
                switch (op)
                {
                    case Equal eq:
                        HandleEq(eq);
                        break;
                    case DelIns delIns:
                        HandleDelIns(delIns);
                        break;
                    case Move move:
                        HandleMove(move);
                        break;
                }
            }

            // Replacement matching runs once over the complete list, after every chunk has been
            // built.
            _result = ReplacementMatcher.FindReplacements(_result).ToList();
            // Guards that the post-processing neither lost nor duplicated text on either side.
            Assert.That(
                IsValidChangeList(_result, operations.ToList()),
                "invalid change list");

            return _result;
        }

        /// <summary>
        /// Returns true when the text built from every change's effective left and right text
        /// equals the text built from the operations' left and right text, so the changes cover
        /// exactly the operations' text.
        /// </summary>
        private static bool IsValidChangeList(
            ICollection<Change> changes,
            ICollection<Operation> operations)
        {
            var leftChangesText = changes.ToString(change => change.EffectiveLeftText);
            var rightChangesText = changes.ToString(change => change.EffectiveRightText);
            var leftOpsText = operations.ToString(op => op.LeftText);
            var rightOpsText = operations.ToString(op => op.RightText);

            return   
            (
                leftChangesText == leftOpsText
                &&
                rightChangesText == rightOpsText
            );
        }

        private void HandleEq(Equal eq)
        {
            var eqText = eq.Eq.ToString();
            var lengthProcessed = 0;

            while (lengthProcessed < eqText.Length)
            {
                var remainingLeft = _leftIterator.RemainingParagraphLength;
                var remainingRight = _rightIterator.RemainingParagraphLength;

                Assert.That(
                    remainingLeft != null && remainingRight != null,
                    "remainingLeft != null && remainingRight != null");

                var remainingEq = eqText.Length - lengthProcessed;
                // The chunk stops at the first boundary reached: with 10 equal characters, 4 left
                // in the left paragraph and 6 in the right, the chunk is 4; the next pass starts a
                // new left paragraph, so no match crosses a paragraph boundary on either side.
                var chunkLength = MathExtensions.Min(
                    remainingLeft.Value,
                    remainingRight.Value,
                    remainingEq);

                var leftElements = _leftIterator.NextParagraph(chunkLength);
                var rightElements = _rightIterator.NextParagraph(chunkLength);

                var leftText = ToString(leftElements);
                var rightText = ToString(rightElements);

                // Both sides must hold the same text, and that text must be the current slice of
                // the equal run.
                Assert.That(leftText == rightText,
                    "leftText == rightText");
                Assert.That(leftText == eqText.Substring(lengthProcessed, chunkLength),
                    "leftText == eqText.Substring(lengthProcessed, chunkLength)");

                _result.Add(_changeBuilder.BuildMatch(leftText, leftElements, rightElements));
                
                lengthProcessed += chunkLength;
            }

            Assert.That(lengthProcessed == eqText.Length,
                "lengthProcessed == eqText.Length");
        }

        /// <summary>
        /// Deletion changes are added before insertion changes; each half consumes only its own
        /// side's iterator.
        /// </summary>
        private void HandleDelIns(DelIns delIns)
        {
            HandleDelete(delIns);
            HandleInsert(delIns);
        }

        private void HandleDelete(DelIns del)
        {
            var delText = del.Del.ToString();
            // An empty deleted side adds nothing, as in a pure insertion.
            if (delText.Length == 0) return;
            
            var lengthProcessed = 0;

            while (lengthProcessed < delText.Length)
            {
                var remainingDel = delText.Length - lengthProcessed;
                // Asks for the whole remainder; the iterator may return less, and the loop
                // advances by the returned text length, giving one delete change per returned
                // piece.
                var leftElements = _leftIterator.NextParagraph(remainingDel);
                var text = ToString(leftElements);
                
                Assert.That(
                    delText.Substring(lengthProcessed, text.Length) == text,
                    "delText.Substring(lengthProcessed, text.Length) == text");
                lengthProcessed += text.Length;

                // Every piece of the deletion carries the same label.
                var change = _changeBuilder.BuildDelete(text, leftElements, del.Label);
                _result.Add(change);
            }

            Assert.That(lengthProcessed == delText.Length,
                "lengthProcessed == delText.Length");
        }

        private void HandleInsert(DelIns ins)
        {
            var insText = ins.Ins.ToString();
            if (insText.Length == 0) return;
            
            var lengthProcessed = 0;

            while (lengthProcessed < insText.Length)
            {
                var remainingIns = insText.Length - lengthProcessed;
                // Mirrors HandleDelete on the right side, one insert change per returned piece.
                var rightElements = _rightIterator.NextParagraph(remainingIns);
                var text = ToString(rightElements);
                
                Assert.That(
                    insText.Substring(lengthProcessed, text.Length) == text,
                    "insText.Substring(lengthProcessed, text.Length) == text");
                lengthProcessed += text.Length;

                var change = _changeBuilder.BuildInsert(text, rightElements, ins.Label);
                _result.Add(change);
            }

            Assert.That(lengthProcessed == insText.Length,
                "lengthProcessed == insText.Length");
        }

        private void HandleMove(Move move)
        {
            Assert.That(_moveAlignments is not null, "must provide move alignments");

            // A non-empty deleted text marks the cut half of a move; otherwise the move is handled
            // as the paste half, taken from Ins.
            if (move.Del.Length != 0)
            {
                HandleCut(move);
            }
            else
            {
                HandlePaste(move);
            }
        }

        private void HandleCut(Move move)
        {
            var cutText = move.Del.ToString();
            
            // The alignment entries are chunk lengths in order; their non-zero values must add up
            // to the cut text length, which is asserted after the loop.
            var cutAlignments = _moveAlignments![move.Id].CutAlignments;
            
            var lengthProcessed = 0;
            var currentSubMoveId = 0;
            
            foreach (var cutChunkLength in cutAlignments)
            {
                // A zero entry still consumes a sub-move id: for alignments [3, 0, 5] the chunks
                // of 3 and 5 characters get sub-move ids 0 and 2.
                if (cutChunkLength == 0)
                {
                    currentSubMoveId++;
                    continue;
                }
                
                var subCutText = cutText.Substring(lengthProcessed, cutChunkLength);
                var leftElements = _leftIterator.NextParagraph(cutChunkLength);
                Assert.That(ToString(leftElements) == subCutText, "elementText == subCutText");
                
                var change = _changeBuilder.BuildCut(subCutText, leftElements, move.Id, currentSubMoveId);
                
                _result.Add(change);
                lengthProcessed += cutChunkLength;
                currentSubMoveId++;
            }
            
            Assert.That(lengthProcessed == cutText.Length,
                "lengthProcessed == cutText.Length");
        }

        private void HandlePaste(Move move)
        {
            var pasteText = move.Ins.ToString();
            
            var pasteAlignments = _moveAlignments![move.Id].PasteAlignments;
            
            var lengthProcessed = 0;
            var currentSubMoveId = 0;
            
            foreach (var pasteChunkLength in pasteAlignments)
            {
                if (pasteChunkLength == 0)
                {
                    currentSubMoveId++;
                    continue;
                }
                
                var subPasteText = pasteText.Substring(lengthProcessed, pasteChunkLength);
                // Pasted text is read from the right iterator, since the paste half lives on the
                // right side.
                var leftElements = _rightIterator.NextParagraph(pasteChunkLength);
                Assert.That(ToString(leftElements) == subPasteText, "elementText == subCutText");
                
                var change = _changeBuilder.BuildPaste(subPasteText, leftElements, move.Id, currentSubMoveId);
                
                _result.Add(change);
                lengthProcessed += pasteChunkLength;
                currentSubMoveId++;
            }
            
            Assert.That(lengthProcessed == pasteText.Length,
                "lengthProcessed == pasteText.Length");
        }

        /// <summary>
        /// Builds one string from the elements' text; every text check in this class compares
        /// against it.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static string ToString(IEnumerable<LabeledTextElement> textElements)
            => textElements.ToString(e => e.TextElement.Text);
    }
}
