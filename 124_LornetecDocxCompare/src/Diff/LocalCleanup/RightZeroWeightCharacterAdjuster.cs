using System.Collections.Generic;
using System.Linq;
using Lornetec.Collections;
using Lornetec.Utilities.NetStandard.Diagnostics;

namespace Lornetec.Docx.Compare.Diff.LocalCleanup
{
    /// <summary>
    /// Re-inserts removed zero-weight characters into an edit script, attaching each to the
    /// right-hand side of a split point, as inserted text.
    /// </summary>
    internal class RightZeroWeightCharacterAdjuster : ZeroWeightCharacterAdjuster
    {
        public RightZeroWeightCharacterAdjuster(char[] zeroWeightChars) : base(zeroWeightChars)
        {
        }

        ///  Overwrite the Del/Ins chunks with inserted chars
        public IEnumerable<Operation> InsertRight(ICollection<Operation> operations)
        {
            /* If we are inserting a comma right, to the right of a space:
             * - the deletion of the space will be removed
             * - the following ins of a comma will be expanded to contain the " ," - note that the space is copied during this process */

            if (!Removals.Any())
            {
                // Nothing to do: keep the edit script as it stands
                foreach (var operation in operations)
                {
                    yield return operation;
                }

                yield break;
            }

            // With removals pending but no operations, the whole script is one insertion of the
            // single removed string; more than one removal here fails the assertion.
            if (!operations.Any())
            {
                Assert.That(Removals.Count == 1, "Removals.Count == 1");
                yield return new DelIns(null, Removals.First().RemovedString);
                yield break;
            }

            // Reset remaining insert pc
            ResetIndices();

            // Enumerate over existing EditScripts inserting spaces for the insCharIndex
            foreach (var operation in operations)
            {
                switch (operation)
                {
                    case Equal equal:
                        // Adjust equals to remove removal strings that appear in them
                        // split removal from existing equal
                        foreach (var (builder, ins) in Splice(equal.Eq))
                        {
                            if (builder.Length > 0)
                            {
                                yield return new Equal(builder);
                            }

                            if (!string.IsNullOrEmpty(ins))
                            {
                                // add new ins at insCharIndex
                                yield return new DelIns(null, ins);
                            }
                        }

                        break;

                    case DelIns delIns:
                        // Only the inserted side is interlaced; the deleted text is kept
                        // unchanged.
                        yield return new DelIns(delIns.Del, Interlace(delIns.Ins));
                        break;

                    case Move move:
                        // The rebuilt move takes its last argument as null, whatever the original
                        // held.
                        yield return new Move(move.Del, Interlace(move.Ins), move.Id, null);
                        break;
                }
            }
        }
    }
}
