/*
 * Wraps a left and a right Atom into one diff result tagged with a ChangeType. The tag decides
 * which side's XML ancestry is exposed, so callers can inspect the element chain without knowing
 * which document the character came from.
 */
using System;
using System.Collections.Generic;
using Lornetec.Docx.Compare.DiffElements;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Diff.Atom
{
    internal class DifferenceAtom : IDifferenceAtom
    {
        public char Value { get; }
        public ChangeType ChangeType { get; }
        public Atom LeftAtom { get; }
        public Atom RightAtom { get; }

        /// <summary>
        /// Inserted atoms take the right-hand ancestry, deleted ones the left, and Match uses the
        /// right, so a matched character is placed under the right document's markup; the chosen
        /// side goes through AssertNotNull before its ancestors are read, and any other change type
        /// throws.
        /// </summary>
        private IReadOnlyList<IReadOnlyXElement> Ancestors => (ChangeType switch
        {
            ChangeType.Match => RightAtom,
            ChangeType.Insert => RightAtom,
            ChangeType.InsertAsMatch => RightAtom,
            ChangeType.Delete => LeftAtom,
            ChangeType.DeleteAsMatch => LeftAtom,
            ChangeType.DeleteAsNull => LeftAtom,
            _ => throw new InvalidCaseException(
                ChangeType)
        }).AssertNotNull().Ancestors;

        public XName GetAncestorType(int depth) => Ancestors[depth].Name;
        public int AncestorCount => Ancestors.Count;

        /// <summary>
        /// No check ties the arguments to the change type; callers such as DifferenceAtomFactory
        /// must leave the unused side null and pass the side that the Ancestors switch will read.
        /// </summary>
        public DifferenceAtom(char value, ChangeType changeType, Atom left, Atom right)
        {
            this.Value = value;
            this.ChangeType = changeType;
            this.LeftAtom = left;
            this.RightAtom = right;
        }

        /// <summary>
        /// Only Match, Delete and Insert have a label here, so calling this on an InsertAsMatch,
        /// DeleteAsMatch or DeleteAsNull atom throws ArgumentOutOfRangeException.
        /// </summary>
        public override string ToString() =>
            ChangeType switch
            {
                ChangeType.Match => $"Mat: {LeftAtom.AssertNotNull().Value}",
                ChangeType.Delete => $"Del: {LeftAtom.AssertNotNull().Value}",
                ChangeType.Insert => $"Ins: {RightAtom.AssertNotNull().Value}",
                _ => throw new ArgumentOutOfRangeException(nameof(ChangeType), ChangeType,
                    $"unexpected {nameof(ChangeType)}")
            };
    }
}
