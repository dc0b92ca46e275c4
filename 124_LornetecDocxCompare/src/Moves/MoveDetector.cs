using Lornetec.BipartiteMatching;
using Lornetec.CDiff;
using Lornetec.Collections;
using Lornetec.Compare.Common;
using CharacterOptions = Lornetec.Docx.Compare.Diff.CharacterOptions;
using Lornetec.Compare.Common.Moves;
using Lornetec.Docx.Compare.Config;
using Lornetec.Docx.Compare.Diff;
using Lornetec.Docx.Compare.Diff.Atom;
using Lornetec.Docx.Compare.DiffElements;
using Lornetec.Docx.Compare.Preprocessing;
using Lornetec.Docx.Compare.State;
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Xml;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Lornetec.Docx.Compare.Moves;

/// <summary>
/// Finds moved passages between the original and modified segments and rewrites only the segments
/// whose aligned atoms contain move markup.
/// </summary>
internal sealed class MoveDetector
{
    private readonly DocxCompareConfig _config;

    public MoveDetector(DocxCompareConfig config)
    {
        _config = config;
    }

    public void DetectMoves(DocxDocument document, ComparisonState state)
    {
        UuidUtils.AddUuidsToMarkupInElement(document.MainDocxPart.XRoot);

        SegmentFactory segmentFactory = new(document, state);
        (PaddedSegmentCollection originalSegments, PaddedSegmentCollection modifiedSegments) =
            segmentFactory.GetSegmentsInDocument();

        // With no segments on either side there is nothing to pair, so the document is left
        // untouched.
        if (!originalSegments.Any() || !modifiedSegments.Any())
        {
            return;
        }

        EditScript edits = CreateMoveEditScript(originalSegments, modifiedSegments, state);
        // Distant short moves are turned back into delete/insert pairs before noise cleanup, so
        // cleanup only sees moves that survived alignment.
        AlignSegmentsForMoving(edits, originalSegments, modifiedSegments);

        if (!_config.DetectMovesIntoLargerEdits)
        {
            CleanupMoveNoise(edits);
        }

        IEnumerable<IDifferenceAtom> diffAtoms = new OperationToDiffAtomConverter(
                edits,
                originalSegments.AsAtoms(),
                modifiedSegments.AsAtoms(),
                state)
            .ToDifferenceAtoms();

        using DiffAtomToSegmentAligner diffAtomToSegmentAligner = new(originalSegments, modifiedSegments, diffAtoms);
        foreach ((Segment segment, List<IDifferenceAtom> atoms) in diffAtomToSegmentAligner.AlignSegments())
        {
            state.CancellationToken?.ThrowIfCancellationRequested();

            // Segments without any move atom keep their existing markup; replacing them would only
            // re-encode the same content.
            if (atoms.Any(a => a is MoveRangeAtom or MoveAtom))
            {
                IEnumerable<XElement> xElements = state.XElementCodec
                    .Decode(atoms)
                    .SelectMany(de => de.ToXElements(state));
                segment.ReplaceWith(xElements);
            }
        }
    }

    private static EditScript CreateMoveEditScript(
        PaddedSegmentCollection a,
        PaddedSegmentCollection b,
        ComparisonState c)
    {
        // Padding characters act as word and paragraph boundaries so a match cannot run across the
        // padding between two segments.
        char[] charsForPadding = [a.PaddingCharacter, b.PaddingCharacter];
        CharacterOptions characterOptions = CharacterOptionBuilder.FromState(c);
        characterOptions = characterOptions with
        {
            AdditionalWordBoundaries = characterOptions.AdditionalWordBoundaries
                .Concat(charsForPadding)
                .ToArray(),
            ParagraphDelimiters = characterOptions.ParagraphDelimiters
                .Concat(charsForPadding)
                .ToArray()
        };

        EditScript edits = SuffixAutomaton.DiffWithAdvancedMovesExtended(
            a.AsString(),
            b.AsString(),
            characterOptions.Sentinels,
            characterOptions.AdditionalWordBoundaries,
            LocalCleanupStrategy.CharacterLevel,
            20, // Avoid small unimportant changes counted as moves.
            characterOptions.BlockMarkers);

        // Uses the same minimum length of 20 as the diff, so groups shorter than that are not
        // turned into moves.
        return new MatchToMoveConverter(20, characterOptions).GroupMatchesIntoMoves(edits);
    }

    private static void AlignSegmentsForMoving(
        EditScript edits,
        PaddedSegmentCollection originalSegments,
        PaddedSegmentCollection modifiedSegments)
    {
        // The goal now is to map the contents of one segment to ranges to the other segment.
        // To achieve this we need the moves to align the segments. In case of documents, segments
        // are usually smaller than the number of contents and small moves are more likely to appear
        // in places that do not make sense. Therefore, the following code removes moves that have
        // a large positional offset between original and modified and where the moved content
        // is short. The corresponding content is stored as delete and insert pair respectively.
        ISkipListNode<Key, Operation>[] moves = edits.Where(n => n.Value is Move { Ins.Length: 0 }).ToArray();
        // A move appears as two nodes sharing an Id: the source has empty Ins and the target has
        // empty Del; the dictionary finds the target for each source.
        Dictionary<int, ISkipListNode<Key, Operation>> movesById =
            edits.Where(n => n.Value is Move { Del.Length: 0 }).ToDictionary(n => ((Move)n.Value).Id);

        foreach (ISkipListNode<Key, Operation> m in moves)
        {
            ISkipListNode<Key, Operation> other = movesById[((Move)m.Value).Id];

            // Count ignorable content, which is content unlikely to be affected by other edits.
            int intersection = System.Math.Min(GetIgnorableCount(m.Value.Del), GetIgnorableCount(other.Value.Ins));

            // The source is located by its Left key and the target by its Right key, each mapped
            // back to document content positions.
            int posOriginal = originalSegments.ApproxPositionInDocument(m.Key.Left);
            int posModified = modifiedSegments.ApproxPositionInDocument(other.Key.Right);

            // Both halves are removed together so no move is left with only one side.
            if (!DoesMoveSpanRegionsThatNeedProtection(System.Math.Abs(posOriginal - posModified), intersection))
            {
                RemoveMove(edits, m);
                RemoveMove(edits, other);
            }
        }
    }

    /// <summary>
    /// Drops moves that are under 30% of a surrounding edit of at least 200 characters, e.g. a
    /// 50-character move inside a 300-character deletion run.
    /// </summary>
    private static void CleanupMoveNoise(EditScript edits)
    {
        // Collected by Id so that both halves of a noisy move are removed, even if only one half
        // sat inside a large edit.
        HashSet<int> detectedNoise = [];

        // Find delete-noise around edits.
        foreach (List<ISkipListNode<Key, Operation>> range in GetAroundEditRanges(edits, op => op.Del?.Length ?? 0))
        {
            int length = range.Sum(n => n.Value.Del.Length);
            if (length < 200)
            {
                continue;
            }

            foreach (ISkipListNode<Key, Operation> n in range)
            {
                Operation op = n.Value;
                if (op is not Move move)
                {
                    continue;
                }

                // Is the move a small part of the surrounding edit?
                if (op.Ins is { Length: 0 } && n.Value.Del.Length < length * 0.3)
                {
                    detectedNoise.Add(move.Id);
                }
            }
        }

        // Find insert-noise around edits.
        foreach (List<ISkipListNode<Key, Operation>> range in GetAroundEditRanges(edits, op => op.Ins?.Length ?? 0))
        {
            int length = range.Sum(n => n.Value.Ins.Length);
            if (length < 200)
            {
                continue;
            }

            foreach (ISkipListNode<Key, Operation> n in range)
            {
                Operation op = n.Value;
                if (op is not Move move)
                {
                    continue;
                }

                // Is the move a small part of the surrounding edit?
                if (op.Del is { Length: 0 } && n.Value.Ins.Length < length * 0.3)
                {
                    detectedNoise.Add(move.Id);
                }
            }
        }

        // Remove the detected noise.
        foreach (ISkipListNode<Key, Operation> n in edits.Where(n => n.Value is Move && detectedNoise.Contains(((Move)n.Value).Id)).ToArray())
        {
            RemoveMove(edits, n);
        }
    }

    /// <summary>
    /// Groups operations that have content into ranges. Ranges are split at large runs of eq.
    /// </summary>
    private static IEnumerable<List<ISkipListNode<Key, Operation>>> GetAroundEditRanges(
        EditScript edits,
        Func<Operation, int> contentLength,
        int maxGapLength = 10)
    {
        List<ISkipListNode<Key, Operation>> currentList = [];
        int currentGapLength = 0;
        foreach (ISkipListNode<Key, Operation> n in edits)
        {
            // Equal runs never join a range; they only add to the gap measured since the last
            // content operation.
            if (n.Value is Equal eq)
            {
                // Run of eq, continue.
                currentGapLength += eq.Eq.Length;
                continue;
            }

            // Operations with no content on the measured side neither join a range nor reset the
            // gap.
            if (contentLength(n.Value) == 0)
            {
                continue;
            }

            // A gap of more than maxGapLength equal characters, default 10, starts a new range.
            if (currentList.Count > 0 && currentGapLength > maxGapLength)
            {
                // Eq run is too large, yield and start a new list.
                yield return currentList;
                currentList = [];
            }

            currentGapLength = 0;
            currentList.Add(n);
        }

        if (currentList.Count > 0)
        {
            yield return currentList;
        }
    }

    /// <summary>
    /// Returns true to keep the move. No inner content keeps nothing; 200 or more inner characters
    /// always keep it; within 500 positions it is kept.
    /// </summary>
    private static bool DoesMoveSpanRegionsThatNeedProtection(int spanDistance, int sizeOfIgnorable)
    {
        if (sizeOfIgnorable == 0)
        {
            return false;
        }

        if (sizeOfIgnorable >= 200)
        {
            // Likely an intended move so do not remove.
            return true;
        }

        if (spanDistance <= 500)
        {
            // Nearby move, don't remove if there is any significant ignorable content.
            return true;
        }

        // Under 50 inner characters the move is kept only from 1000 positions on, so 700 removes
        // it and 1500 keeps it; otherwise it is kept below 3000 and removed from 3000.
        if (sizeOfIgnorable < 50)
        {
            // Short distant move, remove.
            return spanDistance < 1000;
        }

        // Remove if the distance is very large, otherwise don't remove.
        return spanDistance < 3000;
    }

    private static void RemoveMove(EditScript edits, ISkipListNode<Key, Operation> n)
    {
        // The replacement keeps the node's key, so the move becomes a plain delete/insert at the
        // same place.
        EditScript replacement = new(n.Key.Left, n.Key.Right);
        replacement.AppendDelIns(n.Value.Del, n.Value.Ins, DelInsLabel.None);
        edits.ReplaceRange(replacement);
    }

    /// <summary>
    /// Counts characters between the first and last non-ignorable character, e.g. "__ab c " gives
    /// 4; text made only of ignorable characters gives 0.
    /// </summary>
    private static int GetIgnorableCount(StringBuilder builder)
    {
        string str = builder.ToString();
        int leadingIgnorableCount = str.TakeWhile(IsIgnorableContent).Count();
        int trailingIgnorableCount = str.Reverse().TakeWhile(IsIgnorableContent).Count();
        return System.Math.Max(0, str.Length - leadingIgnorableCount - trailingIgnorableCount);
    }

    public static bool IsIgnorableContent(char c)
    {
        return c == '_' || char.IsWhiteSpace(c);
    }
}
