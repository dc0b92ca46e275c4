/*
 * Carries a soft hyphen through the comparison by copying the right document's element into the
 * output. From rejects Delete and Insert atoms through an assert, and ToXElements yields the right
 * element or nothing.
 */
using System;
using System.Collections.Generic;
using Lornetec.Docx.Compare.Diff.Atom;
using Lornetec.Docx.Compare.State;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.DiffElements
{
    internal class DiffSoftHyphen : DiffElement
    {
        private DiffSoftHyphen(IEnumerable<IDiffElement> children, IReadOnlyXElement leftParent, IReadOnlyXElement rightParent, ChangeType changeType)
            : base(children, leftParent, rightParent, changeType)
        {
        }

        public static DiffSoftHyphen From(IDifferenceAtom atom)
        {
            IReadOnlyXElement leftParent = atom.LeftAtom?.Element;
            IReadOnlyXElement rightParent = atom.RightAtom?.Element;
            ChangeType changeType = atom.ChangeType;
            // Other change types, such as Match or Cut, are accepted and reach ToXElements.
            Assert.That(changeType is not (ChangeType.Delete or ChangeType.Insert), "changeType is not (ChangeType.Delete or ChangeType.Insert)");
            return new DiffSoftHyphen(null, leftParent, rightParent, changeType);
        }

        protected override XElement ToXElement(ComparisonState state)
        {
            throw new NotSupportedException();
        }

        public override IEnumerable<XElement> ToXElements(ComparisonState state)
        {
            // A soft hyphen that exists only on the left, for example from a Cut or DeleteAsMatch
            // atom, produces no output.
            if (RightParent != null)
            {
                yield return RightParent.Clone();
            }
        }
    }
}
