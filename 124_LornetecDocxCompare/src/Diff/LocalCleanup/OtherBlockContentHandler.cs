/*
 * Strips block content delimiter characters out of the deleted and inserted text of a diff,
 * records where each one stood, and later splices them back at those positions. Offsets are
 * counted over the whole deleted-side or inserted-side text, with Equal text counting on both
 * sides. Removal is lazy, so its output must be fully enumerated before reinsertion reads the
 * recorded lists. The operations given to reinsertion must spell out the same stripped text on
 * each side for the offsets to line up. Operations that are neither Equal nor DelIns are dropped
 * by both passes.
 */
#nullable enable

using System.Text;

using Lornetec.Compare.Common;
using Lornetec.Collections;
using CharSet = Lornetec.Collections.CharSet;
using Lornetec.Utilities.NetStandard.Collections;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;

using Lornetec.Docx.Compare.State;

using Label = Lornetec.Collections.DelInsLabel;

namespace Lornetec.Docx.Compare.Diff.LocalCleanup;

internal class OtherBlockContentHandler
{
    private readonly CharSet _blockContentChars;

    /// <summary>
    /// Entries are appended in ascending offset order, and the reinsert passes walk them with one
    /// running index.
    /// </summary>
    private readonly List<(int Index, char CharValue)> _pendingDelBlockContentDelimiterCharsForReinsert = new();
    private readonly List<(int Index, char CharValue)> _pendingInsBlockContentDelimiterCharsForReinsert = new();

    public OtherBlockContentHandler(ComparisonState state)
    {
        _blockContentChars = CodecClassifier.GetEncodedBlockContentChars(state);
    }

    public IEnumerable<Operation> RemoveOtherBlockContentDelimiters(IEnumerable<Operation> operations)
    {
        var delIndex = 0;
        var insIndex = 0;
        foreach (var operation in operations)
        {
            if (operation is Equal eqOp)
            {
                delIndex += eqOp.Eq.Length;
                insIndex += eqOp.Eq.Length;
                yield return eqOp;
                continue;
            }

            if (operation is not DelIns op)
            {
                continue;
            }

            var transformedDel = new StringBuilder();
            // The offset also advances for stripped characters, so recorded positions refer to the
            // text as it was before stripping.
            foreach (var ch in op.Del.ToString())
            {
                if (ch.IsAnyOf(_blockContentChars))
                {
                    _pendingDelBlockContentDelimiterCharsForReinsert.Add((delIndex, ch));
                }
                else
                {
                    transformedDel.Append(ch);
                }

                delIndex++;
            }

            var transformedIns = new StringBuilder();
            foreach (var ch in op.Ins.ToString())
            {
                if (ch.IsAnyOf(_blockContentChars))
                {
                    _pendingInsBlockContentDelimiterCharsForReinsert.Add((insIndex, ch));
                }
                else
                {
                    transformedIns.Append(ch);
                }

                insIndex++;
            }

            // The result carries Label.NONE whatever label the input had.
            yield return new DelIns(transformedDel, transformedIns, label: Label.NONE);
        }
    }

    public IEnumerable<Operation> ReinsertOtherBlockContentDelimiters(IEnumerable<Operation> operations)
    {
        // Deleted-side delimiters go back first. The insertion pass then meets extra DelIns with
        // empty Ins text, which add nothing to its offset.
        operations = ReinsertDelBlockContentDelimiters(operations);
        return ReinsertInsBlockContentDelimiters(operations);
    }

    private IEnumerable<Operation> ReinsertDelBlockContentDelimiters(IEnumerable<Operation> operations)
    {
        var delIndex = 0;
        var subIndex = 0;
        foreach (var operation in operations)
        {
            if (operation is Equal eqOp)
            {
                delIndex += eqOp.Eq.Length;
                yield return eqOp;
                continue;
            }

            if (operation is not DelIns op)
            {
                continue;
            }

            // delIndex advances through the rebuilt deleted-side text, counting reinserted
            // characters, so it stays aligned with the pre-strip offsets.
            var (pendingDel, transformedDel) = ApplyBlockContentSubstitutions(op.Del, ref delIndex, ref subIndex,
                _pendingDelBlockContentDelimiterCharsForReinsert);

            // Delimiters that fall exactly at the start of this operation come out as their own
            // DelIns with empty Ins, ahead of the rest.
            if (pendingDel is not null)
            {
                yield return new DelIns(pendingDel, new StringBuilder(), label: Label.NONE);
            }

            yield return new DelIns(transformedDel, op.Ins, label: Label.NONE);
        }
    }

    private IEnumerable<Operation> ReinsertInsBlockContentDelimiters(IEnumerable<Operation> operations)
    {
        var insIndex = 0;
        var subIndex = 0;
        foreach (var operation in operations)
        {
            if (operation is Equal eqOp)
            {
                insIndex += eqOp.Eq.Length;
                yield return eqOp;
                continue;
            }

            if (operation is not DelIns op)
            {
                continue;
            }

            var (pendingIns, transformedIns) = ApplyBlockContentSubstitutions(op.Ins, ref insIndex, ref subIndex,
                _pendingInsBlockContentDelimiterCharsForReinsert);

            if (pendingIns is not null)
            {
                yield return new DelIns(new StringBuilder(), pendingIns, label: Label.NONE);
            }

            yield return new DelIns(op.Del, transformedIns, label: Label.NONE);
        }
    }

    /// <summary>
    /// Splices recorded characters back into one operation's text. strIndex is the rebuilt offset
    /// where str begins and is moved to its end. subIndex is the next unused recording and carries
    /// across calls. Returns the characters that belong before str, or null, together with str with
    /// the other characters spliced in.
    /// </summary>
    private static (StringBuilder?, StringBuilder) ApplyBlockContentSubstitutions(
        StringBuilder str,
        ref int strIndex,
        ref int subIndex,
        List<(int Index, char CharValue)> substitutions
    )
    {
        var sub = GetSubstitution(substitutions, subIndex);
        // A recording at exactly strIndex + str.Length is still handled here, so a boundary
        // delimiter joins the end of this operation.
        if (sub is null || sub.Value.Index > strIndex + str.Length)
        {
            strIndex = strIndex + str.Length;
            return (null, str);
        }

        Assert.That(sub.Value.Index >= strIndex, "curr.Value.Index >= strIndex");
        var strSpan = str.ToString().AsSpan();
        StringBuilder? pending = null;
        // Each recording at the current offset belongs before str, and each one consumed moves the
        // offset by one.
        while (sub is not null && sub.Value.Index == strIndex)
        {
            pending ??= new StringBuilder();
            pending.Append(substitutions[subIndex].CharValue);
            sub = GetSubstitution(substitutions, ++subIndex);
            strIndex++;
        }

        var transformed = new StringBuilder();
        // strIndex + transformed.Length is where the unconsumed span starts in rebuilt
        // coordinates. Trace: recording (1,'¶') on str "ab" at strIndex 0 copies "a", adds '¶',
        // and leaves "b", giving "a¶b" and strIndex 3.
        while (sub is not null && sub.Value.Index <= strIndex + transformed.Length + strSpan.Length)
        {
            var substringLength = sub.Value.Index - strIndex - transformed.Length;
            transformed.Append(strSpan.Slice(0, substringLength));
            transformed.Append(sub.Value.CharValue);
            strSpan = strSpan.Slice(substringLength);
            sub = GetSubstitution(substitutions, ++subIndex);
        }

        transformed.Append(strSpan);
        strIndex = strIndex + transformed.Length;
        return (pending, transformed);
    }

    /// <summary>
    /// Returns null once every recording is used, which ends both loops above.
    /// </summary>
    private static (int Index, char CharValue)? GetSubstitution(
        List<(int Index, char CharValue)> substitutions,
        int subIndex
    )
        => subIndex < substitutions.Count ? substitutions[subIndex] : null;
}
