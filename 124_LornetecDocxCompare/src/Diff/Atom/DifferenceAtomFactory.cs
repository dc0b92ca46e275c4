/*
 * Builds each kind of diff atom from the source Atoms. Plain DifferenceAtoms carry only the side
 * they describe, MoveAtoms pair one side with a move id, and MoveRangeAtoms mark move boundaries
 * using a neighbouring atom.
 */
using Lornetec.Docx.Compare.Config;
using Lornetec.Docx.Compare.DiffElements;
using Lornetec.Docx.Format.Ids;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Diagnostics;

namespace Lornetec.Docx.Compare.Diff.Atom
{
    internal static class DifferenceAtomFactory
    {
        public static IDifferenceAtom FromMatch(Atom left, Atom right, CaseSensitivity caseSensitivity)
        {
            // Characters must be identical, or equal after ToUpperInvariant when case is ignored;
            // for example 'a' and 'A' pass under IgnoreCase but fail otherwise.
            Assert.That(left.Value == right.Value || (caseSensitivity == CaseSensitivity.IgnoreCase && char.ToUpperInvariant(left.Value) == char.ToUpperInvariant(right.Value)),
                $"{nameof(left)}.{nameof(Atom.Value)} == {nameof(right)}.{nameof(Atom.Value)}\r\n{"                    || (caseSensitivity == CaseSensitivity.IgnoreCase && char.ToUpperInvariant(left.Value) == char.ToUpperInvariant(right.Value))"}");
            // The right character becomes the value, so with left 'a' and right 'A' under
            // IgnoreCase the match carries 'A', the right document's casing.
            return new DifferenceAtom(right.Value, ChangeType.Match, left, right);
        }
        /// <summary>
        /// The missing side is null, which matches the side DifferenceAtom.Ancestors reads for
        /// Delete (left) and Insert (right).
        /// </summary>
        public static IDifferenceAtom FromDelete(Atom left) => new DifferenceAtom(left.Value, ChangeType.Delete, left, null);
        public static IDifferenceAtom FromInsert(Atom right) => new DifferenceAtom(right.Value, ChangeType.Insert, null, right);

        /// <summary>
        /// Cut keeps the left atom and Paste the right; passing the same moveId to both ties the
        /// two halves of one move together.
        /// </summary>
        public static IDifferenceAtom FromCut(Atom left, RevisionId moveId) =>
            new MoveAtom(ChangeType.Cut, left.Value, left, moveId);

        public static IDifferenceAtom FromPaste(Atom right, RevisionId moveId) =>
            new MoveAtom(ChangeType.Paste, right.Value, right, moveId);

        /// <summary>
        /// The neighbouring atom only supplies the paragraph ancestry the range marker is placed
        /// under; its character is not kept.
        /// </summary>
        public static IDifferenceAtom MoveFromRangeStart(Atom left, string moveName, RevisionId moveId) =>
            new MoveRangeAtom(XNames.W.moveFromRangeStart, left, moveName, moveId);

        public static IDifferenceAtom MoveFromRangeEnd(Atom left, string moveName, RevisionId moveId) =>
            new MoveRangeAtom(XNames.W.moveFromRangeEnd, left, moveName, moveId);

        public static IDifferenceAtom MoveToRangeStart(Atom right, string moveName, RevisionId moveId) =>
            new MoveRangeAtom(XNames.W.moveToRangeStart, right, moveName, moveId);

        public static IDifferenceAtom MoveToRangeEnd(Atom right, string moveName, RevisionId moveId) =>
            new MoveRangeAtom(XNames.W.moveToRangeEnd, right, moveName, moveId);

        /// <summary>
        /// These variants keep a single side like Delete and Insert, but their distinct change
        /// types let later stages treat them apart from plain edits.
        /// </summary>
        public static IDifferenceAtom FromDeleteAsMatched(Atom left) => new DifferenceAtom(left.Value, ChangeType.DeleteAsMatch, left, null);
        public static IDifferenceAtom FromDeleteAsNull(Atom left) => new DifferenceAtom(left.Value, ChangeType.DeleteAsNull, left, null);
        public static IDifferenceAtom FromInsertAsMatched(Atom right) => new DifferenceAtom(right.Value, ChangeType.InsertAsMatch, null, right);
    }
}
