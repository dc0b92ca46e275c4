/*
 * Puts zero-weight character runs that were stripped from the left text back into a diff, as
 * deletions. If nothing was stripped, InsertLeft passes the operations through unchanged; if the
 * diff is empty, it returns the single stripped run as a deletion. Otherwise it resets the shared
 * cursors and walks the operations in order. Splice cuts Equal text around each removal point and
 * emits each removed run as its own DelIns, while Interlace weaves runs back into the deleted text
 * of DelIns and Move; inserted text is never touched.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.BipartiteMatching;
using Lornetec.CDiff;
using Lornetec.Collections;
using Lornetec.Docx.Compare.Utils;
using Lornetec.Utilities.NetStandard.Diagnostics;

namespace Lornetec.Docx.Compare.Diff.LocalCleanup;

/// <summary>
/// Takes a diff operations and moves the `inflated` zero weight characters to the front of the operation.
/// </summary>
internal class LeftZeroWeightCharacterAdjuster : ZeroWeightCharacterAdjuster
{
    public LeftZeroWeightCharacterAdjuster(char[] zeroWeightChars)
            : base(zeroWeightChars)
    {
    }

    /// <summary>
    /// The method is lazy: ResetIndices and every cursor update run only as the result is
    /// enumerated. It must therefore be enumerated once, fully and in order, after Strip has filled
    /// Removals from the left text.
    /// </summary>
    public IEnumerable<Operation> InsertLeft(ICollection<Operation> operations)
    {
        if (!Removals.Any())
        {
            foreach (var operation in operations)
                yield return operation;

            yield break;
        }

        if (!operations.Any())
        {
            // An empty diff means the stripped left text held nothing but one run, so exactly one
            // Removal is expected.
            Assert.That(Removals.Count == 1, "Removals.Count == 1");
            var single = Removals.First();

            yield return new DelIns(single.RemovedString, null);
            yield break;
        }

        // The cursors may hold positions from an earlier pass, and Removals' OriginalIndex values
        // count from the start of the left text.
        ResetIndices();

        foreach (var op in operations)
        {
            switch (op)
            {
                case Equal operation:
                    {
                        //  N.B. There are cases where a zero weight character can be split across multiple
                        //   equal operations.
                        foreach (var (text, singleRemoval) in Splice(operation.Eq))
                        {
                            // Splice yields an empty slice when a removal sits exactly at the
                            // current position, such as the start of this Equal, so no empty Equal
                            // is produced.
                            if (text.Length > 0)
                                yield return new Equal(text);

                            if (!string.IsNullOrEmpty(singleRemoval))
                                yield return new DelIns(singleRemoval, null);
                        }

                        break;
                    }

                case DelIns operation:
                    {
                        // Only the deleted side comes from the left text, so only it consumes
                        // removals and advances the cursors.
                        var deleted = Interlace(operation.Del);
                        yield return new DelIns(deleted, operation.Ins);
                        break;
                    }

                case Move operation:
                    {
                        var deleted = Interlace(operation.Del);
                        yield return new Move(deleted, operation.Ins, operation.Id);
                        break;
                    }
            }
        }
    }
}
