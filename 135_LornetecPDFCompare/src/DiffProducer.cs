using System.Linq;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Lornetec.Collections;
using Lornetec.PDF.Compare.Changes;
using Lornetec.PDF.PDFiumTextExtraction;
using Lornetec.Utilities.NetStandard.Collections;
using Lornetec.Utilities.NetStandard.Algorithms;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.PDF.Compare;

/// <summary>
///  DiffProducer captures the current state of both TextElementIterators
///  that advance through the content.  Then, for each operation that happens,
///  the state is used to build all the changes.
///
///  When the operation is an Equal, it consumes from each TextElementIterator,
///  then creates a change for the returned text. The returned text is based on
///  paragraphs in the text, so an operation may be split into several changes.
///  Each text that is returned is matched against the other text to create
///  a change that matches.
///
///  The end result of updating the iterator based on all operations
///  are many changes that describe the content of the left and right documents.
/// </summary>
internal sealed class DiffProducer
{
    private readonly ChangeBuilder _changeBuilder;
    
    // if we have rearrangements, we need to read where we should consume
    // intersecting changes
    private IDictionary<int, CutPasteAlignment> _moveAlignments;
    
    private TextElementIterator _leftIterator;
    private TextElementIterator _rightIterator;
    private List<Change> _changes;
    
    public DiffProducer(ChangeBuilder c)
    {
        _changeBuilder = c;
    }

    /// <summary>
    /// Walks the operations in order against fresh left and right iterators, so each call starts
    /// from the beginning of both documents. Every operation must consume exactly its own left and
    /// right text, or the next operation reads from the wrong position.
    /// </summary>
    public IEnumerable<Change> Run(
        IReadOnlyCollection<Operation> ops,
        IReadOnlyCollection<LabeledTextElement> leftPageTextElements,
        IReadOnlyCollection<LabeledTextElement> rightPageTextElements,
        IDictionary<int, CutPasteAlignment> moveAlignments = null
    )
    {
        _leftIterator = new TextElementIterator(leftPageTextElements);
        _rightIterator = new TextElementIterator(rightPageTextElements);
        // Only Move operations read this map; it may stay null when the operation list holds no
        // moves.
        _moveAlignments = moveAlignments;
        _changes = new List<Change>();
        
        // Operation types other than Equal, DelIns and Move match no case and are skipped without
        // consuming text, which would then make the final text check fail.
        foreach (var op in ops)
        {
            switch (op)
            {
                case Equal equal:
                    ProcessEqual(equal);
                    break;
                case DelIns delIns:
                    ProcessDelIns(delIns);
                    break;
                case Move cut:
                    ProcessCutOrPaste(cut);
                    break;
            }
        }
        
        // find and return any delete/insert pairs that are close enough
        // together that they should be a replace instead
        _changes = ReplacementMatcher.FindReplacements(_changes).ToList();

        // The concatenated effective texts of all changes must rebuild the concatenated operation
        // texts on each side. This also catches replacement matching that drops or duplicates
        // text.
        Assert.That(EnsureChangesHaveExpectedText(_changes, ops.ToList()), "invalid change list");

        return _changes;
    }

    private static bool EnsureChangesHaveExpectedText(
        ICollection<Change> changes,
        ICollection<Operation> operations
    )
    {
        var changesLeft = changes.ToString(ch => ch.EffectiveLeftText);
        var changesRight = changes.ToString(ch => ch.EffectiveRightText);
        
        var opsLeft = operations.ToString(op => op.LeftText);
        var opsRight = operations.ToString(op => op.RightText);

        return changesLeft == opsLeft && changesRight == opsRight;
    }
    
    /// <summary>
    /// The operation is part of the document in both the left and right.
    /// Each chunk becomes a match change, so no intersections, codification
    /// or other buidling will need to happen.
    /// </summary>
    private void ProcessEqual(Equal equal)
    {
        var text = equal.Eq.ToString();
        var lengthProcessed = 0;
        
        // A single Equal may span several paragraphs on either side, so it is cut at the nearer
        // paragraph end. For example, with 10 characters left in the left paragraph, 4 in the
        // right one and 7 left in the operation, a chunk of 4 is taken.
        while (lengthProcessed < text.Length)
        {
            // get maximum length based.  It may have already been part of
            // another change, so only get the rest of the relevant text
            var leftLen = _leftIterator.RemainingParagraphLength;
            var rightLen = _rightIterator.RemainingParagraphLength;

            // A null remaining length means an iterator has run out while equal text is still
            // pending.
            Assert.That(leftLen != null && rightLen != null, "remainingLeft != null && remainingRight != null");
            var opRemainingLen = text.Length - lengthProcessed;

            var chunkLength = MathExtensions.Min(
                // ! is fine because Assert.That(xLen != null ...)
                leftLen!.Value,
                rightLen!.Value,
                opRemainingLen
            );

            // Both iterators advance by the same length, so both stay aligned on the shared text.
            var leftChunk = _leftIterator.NextParagraph(chunkLength);
            var rightChunk = _rightIterator.NextParagraph(chunkLength);
            var leftText = ToString(leftChunk);
            var rightText = ToString(rightChunk);
            
            Assert.That(leftText == rightText, "leftText == rightText");
            Assert.That(leftText == text.Substring(lengthProcessed, chunkLength),
                "leftText == eqText.Substring(lengthProcessed, chunkLength)");
            
            _changes.Add(_changeBuilder.BuildMatch(leftText, leftChunk, rightChunk));
            lengthProcessed += chunkLength;
        }
        Assert.That(lengthProcessed == text.Length, "lengthProcessed == eqText.Length");
    }

    /// <summary>
    /// The operation is an insert/delete pair. It will be split into a delete
    /// and an insert part.
    /// </summary>
    private void ProcessDelIns(DelIns c)
    {
        ProcessDelete(c);
        ProcessInsert(c);
    }

    /// <summary>
    /// This method checks the deleted text from a delins operation. It will create
    /// a delete change for each, pulling off the content of the text element
    /// iterator.
    ///
    /// <example>
    /// The length of the delete text may be longer than the length of the first
    /// paragraph returned by the left iterator.  In that case, we continue to
    /// iterate over the iterator until the entire delete operation is consumed.
    /// </example>
    ///
    /// <remarks>
    /// This is STATEFUL because the TextElementIterator maintains an inernal
    /// right location so each subsequent call will pick up where the last
    /// call left off.
    /// </remarks>
    /// </summary>
    /// <param name="delIns">contains data for changes</param>
    private void ProcessDelete(DelIns delIns)
    {
        var delText = ((Operation)delIns).Del.ToString();
        
        if (delText.Length == 0) return;

        var lengthProcessed = 0;
        // Each NextParagraph call may return less than requested and stop at a paragraph end. The
        // loop therefore advances by the returned text length rather than by chunkLength.
        while (lengthProcessed < delText.Length)
        {
            var chunkLength = delText.Length - lengthProcessed;
            var chunk = _leftIterator.NextParagraph(chunkLength);
            
            var text = ToString(chunk);
            
            // If the iterator returns empty text, lengthProcessed never grows and the loop
            // repeats; this assertion is the only guard against that.
            Assert.That(delText.Substring(lengthProcessed, text.Length) == text, 
                "delText.Substring(lengthProcessed, text.Length) == text");

            lengthProcessed += text.Length;

            // One delete is built per paragraph piece, so a deletion across paragraphs becomes
            // several changes with the same label.
            var delete = _changeBuilder.BuildDelete(text, chunk, delIns.Label);
            _changes.Add(delete);
        }
        Assert.That(lengthProcessed == delText.Length, "lengthProcessed == delText.Length");        
    }

    /// <summary>
    /// This method checks the inserted text from a delins operation. It will create
    /// an insert change for each, pulling off the content of the text element
    /// iterator.
    /// 
    /// See ProcessDelete.
    /// </summary>
    /// <param name="delIns">contains data for changes</param>
    private void ProcessInsert(DelIns delIns)
    {
        var insText = ((Operation)delIns).Ins.ToString();
        
        if (insText.Length == 0) return;

        var lengthProcessed = 0;
        // This mirrors ProcessDelete, but consumes from the right iterator.
        while (lengthProcessed < insText.Length)
        {
            var chunkLength = insText.Length - lengthProcessed;
            var chunk = _rightIterator.NextParagraph(chunkLength);
            var text = ToString(chunk);

            Assert.That(insText.Substring(lengthProcessed, text.Length) == text,
                "insText.Substring(lengthProcessed, text.Length) == text");

            lengthProcessed += text.Length;

            var insert = _changeBuilder.BuildInsert(text, chunk, delIns.Label);
            _changes.Add(insert);
        }
        Assert.That(lengthProcessed == insText.Length, "lengthProcessed == insText.Length");
    }

    /// <summary>
    /// Handles a Move operation, cutting or pasting as appropriate.
    /// </summary>
    /// <param name="c">the move operation</param>
    private void ProcessCutOrPaste(Move c)
    {
        Assert.That(_moveAlignments != null, "must provide move alignments");

        // A Move carries either cut text (Del) or paste text (Ins). An empty Del is treated as a
        // paste.
        if (((Operation)c).Del.Length != 0)
        {
            ProcessCutMove(c);
        }
        else
        {
            ProcessPasteMove(c);
        }
    }

    private void ProcessCutMove(Move cut)
    {
        var cutText = ((Operation)cut).Del.ToString();
        // The segment lengths must add up to the cut text length; zero-length entries are allowed.
        var cutTextSegments = _moveAlignments[cut.Id].GetOldLengths();
        
        var lengthProcessed = 0;

        var boundariesFound = 0;

        foreach (var subCutLen in cutTextSegments)
        {
            // A zero-length segment still takes a boundary index. This keeps the cut and paste
            // indices aligned with the same alignment boundaries even when one side is empty
            // there.
            if (subCutLen == 0)
            {
                // we don't need to call _leftIterator.NextParagraph(0),
                // but we need the boundaryFound to increase, so we add 1,
                // and don't update the label.
                boundariesFound++;
                continue;
            }
            
            var subCutText = cutText.Substring(lengthProcessed, subCutLen);
            var subCutTextElements = _leftIterator.NextParagraph(subCutLen);
            
            Assert.That(ToString(subCutTextElements) == subCutText, "elementText == subCutText");
        
            var subCut = _changeBuilder.BuildCut(
                subCutText, 
                subCutTextElements, 
                cut.Id, 
                boundariesFound 
            );
            _changes.Add(subCut);

            lengthProcessed += subCutLen;
            ++boundariesFound;
        }
        
        Assert.That(lengthProcessed == cutText.Length, "lengthProcessed == cutText.Length");
    }

    private void ProcessPasteMove(Move c)
    {
        var pasteText = ((Operation)c).Ins.ToString();
        
        var pasteTextSegments = _moveAlignments[c.Id].GetNewLengths();
        
        var lengthProcessed = 0;

        var boundariesFound = 0;

        foreach (var subPasteLen in pasteTextSegments)
        {
            // This is the same boundary counting as in ProcessCutMove, so paste index N pairs with
            // cut index N.
            if (subPasteLen == 0)
            {
                // we don't need to call _rightIterator.NextParagraph(0),
                // but we need the boundaryFound to increase, so we add 1,
                // and don't update the label.
                boundariesFound++;
                continue;
            }
            
            var subPasteText = pasteText.Substring(lengthProcessed, subPasteLen);
            var subPasteTextElements = _rightIterator.NextParagraph(subPasteLen);
            
            Assert.That(ToString(subPasteTextElements) == subPasteText, "elementText == subCutText");
        
            var subPaste = _changeBuilder.BuildPaste(
                subPasteText, 
                subPasteTextElements, 
                c.Id, 
                boundariesFound 
            );
            _changes.Add(subPaste);

            lengthProcessed += subPasteLen;
            ++boundariesFound;
        }
        
        Assert.That(lengthProcessed == pasteText.Length, "lengthProcessed == pasteText.Length");
    }
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static string ToString(IEnumerable<LabeledTextElement> textElements) =>
        textElements?.ToString(e => e.TextElement.Text) ?? string.Empty;
}
