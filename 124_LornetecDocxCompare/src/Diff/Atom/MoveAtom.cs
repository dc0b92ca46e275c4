/*
 * Records one character of a moved span, either as the cut from the left document or the paste
 * into the right one, together with the revision id that links the two. Only Cut and Paste are
 * accepted, and the change type decides which side is stored and whose ancestry is exposed.
 */
using System.Collections.Generic;
using Lornetec.Docx.Compare.DiffElements;
using Lornetec.Docx.Format.Ids;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Diff.Atom
{
    internal class MoveAtom : IDifferenceAtom
    {
        public char Value { get; }
        public ChangeType ChangeType { get; }
        public Atom LeftAtom { get; }
        public Atom RightAtom { get; }
        public RevisionId MoveId { get; }

        /// <summary>
        /// Cut reads the left atom and Paste the right, the only side the constructor fills, so the
        /// lookup never reaches a null side for a valid instance.
        /// </summary>
        private IReadOnlyList<IReadOnlyXElement> Ancestors => ChangeType switch
        {
            ChangeType.Cut => LeftAtom.Ancestors,
            ChangeType.Paste => RightAtom.Ancestors,
            _ => throw new InvalidCaseException(
                ChangeType)
        };

        public XName GetAncestorType(int depth) => Ancestors[depth].Name;
        public int AncestorCount => Ancestors.Count;

        /// <summary>
        /// The one atom given is stored as left for Cut or right for Paste, leaving the other side
        /// null; any other change type throws here, so an invalid MoveAtom is never built.
        /// </summary>
        public MoveAtom(ChangeType changeType, char value, Atom atom, RevisionId moveId)
        {
            this.Value = value;
            this.ChangeType = changeType;
            this.MoveId = moveId;

            switch (ChangeType)
            {
                case ChangeType.Cut:
                    LeftAtom = atom;
                    break;
                case ChangeType.Paste:
                    RightAtom = atom;
                    break;
                default:
                    throw new InvalidCaseException(
                        ChangeType);
            }
        }

        /// <summary>
        /// The prefix shows the direction of the move and the value comes from the stored side.
        /// </summary>
        public override string ToString() =>
            ChangeType switch
            {
                ChangeType.Cut => $"Cut: {LeftAtom.AssertNotNull().Value}",
                ChangeType.Paste => $"Paste: {RightAtom.AssertNotNull().Value}",
                _ => throw new InvalidCaseException(ChangeType)
            };
    }
}
