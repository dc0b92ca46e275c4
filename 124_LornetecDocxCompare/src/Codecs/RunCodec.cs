/*
 * Turns a run element into atoms and turns difference atoms back into runs and revisions. Encode
 * pushes the run onto the shared ancestors stack and encodes each child through the core, so every
 * child atom records this run as an ancestor. Decode splits the atoms into runs, decodes each
 * run's contents one level deeper, then groups neighbouring runs by change type into Del, Ins,
 * MoveFrom or MoveTo wrappers.
 */
using Lornetec.Docx.Compare.Diff.Atom;
using Lornetec.Docx.Compare.DiffElements;
using Lornetec.Docx.Compare.Preprocessing;
using Lornetec.Docx.Format;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Schema.XNames;

namespace Lornetec.Docx.Compare.Codecs
{
    internal class RunCodec : IXElementCodec
    {
        public IEnumerable<Atom> Encode(
            XElementCodecCore codecCore,
            IReadOnlyXElement element,
            Stack<IReadOnlyXElement> ancestors,
            IReadOnlyDocxPart part
        )
        {
            Assert.That(element.Name == W.r, "element.Name == W.r");

            // Because Encode is an iterator, the pop below only runs once the sequence has been
            // enumerated to its end, so callers must consume it fully to keep the stack balanced
            // for sibling elements.
            ancestors.Push(element);

            foreach (var child in element.Elements())
            {
                foreach (var atom in codecCore.Encode(child, ancestors, part))
                {
                    yield return atom;
                }
            }

            ancestors.Pop();
        }

        public IEnumerable<IDiffElement> Decode(
            XElementCodecCore codecCore,
            IEnumerable<IDifferenceAtom> dAtoms,
            int depth
        )
        {
            // Example: atoms A and B share run X and C sits in run Y. If all three match, this
            // yields two DiffRuns unchanged. If only C is inserted, the result is X's DiffRun
            // followed by one Ins wrapping Y. DeleteAsNull groups produce nothing.
            return dAtoms
                .GroupAdjacent((prev, next) => RunIsAtDepth(prev, next, depth))
                .Select(run => DiffRun.From(codecCore.Decode(run, depth + 1), run, depth))
                .GroupAdjacentBy(diffRun => diffRun.ChangeType)
                .SelectMany<EnumerableExtensions.IExtendedGrouping<ChangeType, DiffRun>, IDiffElement>(
                    revision => revision.Key switch
                    {
                        ChangeType.Match => revision,
                        ChangeType.Delete => Del.From(revision).ToEnumerable(),
                        ChangeType.Insert => Ins.From(revision).ToEnumerable(),
                        ChangeType.Cut => MoveFrom.From(revision).ToEnumerable(),
                        ChangeType.Paste => MoveTo.From(revision).ToEnumerable(),
                        ChangeType.DeleteAsNull => Enumerable.Empty<IDiffElement>(),
                        ChangeType.DeleteAsMatch => revision,
                        ChangeType.InsertAsMatch => revision,
                        _ => throw new InvalidCaseException(revision.Key)
                    }
                );
        }

        /// <summary>
        /// Two neighbouring atoms stay in one run only if their left ancestors and their right
        /// ancestors share an identifier at index depth, any move atoms carry the same MoveId, and
        /// both have the same change type.
        /// </summary>
        private static bool RunIsAtDepth(IDifferenceAtom a, IDifferenceAtom b, int depth)
        {
            if (!AtomExistsAndHasSameUuidAtIndex(a.LeftAtom, b.LeftAtom, depth))
            {
                return false;
            }

            if (!AtomExistsAndHasSameUuidAtIndex(a.RightAtom, b.RightAtom, depth))
            {
                return false;
            }

            if (a is MoveAtom firstMoveAtom && b is MoveAtom secondMoveAtom)
            {
                // MoveAtoms have a MoveId property that must also be the same
                if (firstMoveAtom.MoveId != secondMoveAtom.MoveId)
                {
                    return false;
                }
            }

            return a.ChangeType == b.ChangeType;
        }

        /// <summary>
        /// Example: a deleted atom has no right atom, so its right-side check passes and only the
        /// left ancestors are compared. Ancestors must hold at least index + 1 entries.
        /// </summary>
        private static bool AtomExistsAndHasSameUuidAtIndex(Atom atom1, Atom atom2, int index)
        {
            if (atom1 == null || atom2 == null)
            {
                // If one is deleted, we can still group it.
                return true;
            }

            return atom1.Ancestors[index].GetUuid() == atom2.Ancestors[index].GetUuid();
        }
    }
}
