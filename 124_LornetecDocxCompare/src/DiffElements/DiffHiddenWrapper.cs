/*
 * Gathers a run of difference atoms into one synthetic wrapper element per side, compares the two
 * wrappers as a unit, and flags every output run as hidden text. From merges the child elements of
 * each side's atom elements, in atom order, into a fresh wrapper named wrapperName, and derives
 * the change type from which sides ended up with content. ToXElements passes the wrappers to
 * XElementComparer, XElementInserter or XElementDeleter together with the parts from
 * state.PartContext. It then sets DR.hiddenText on each w:r in the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Compare.Diff;
using Lornetec.Docx.Compare.Diff.Atom;
using Lornetec.Docx.Compare.State;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using Lornetec.Xml;
using static Lornetec.Utilities.NetStandard.Diagnostics.Assert;
using static Lornetec.Utilities.NetStandard.Extensions.MiscExtensions;
using static Lornetec.Utilities.NetStandard.Extensions.EnumerableExtensions;

namespace Lornetec.Docx.Compare.DiffElements
{
    internal class DiffHiddenWrapper : DiffElement
    {
        /// <summary>
        /// Name given to both synthetic wrappers. The Delete, Insert and Compare helpers assert
        /// that their input carries this name.
        /// </summary>
        private readonly XName wrapperName;

        private DiffHiddenWrapper(XName wrapperName , IEnumerable<IDiffElement> children, IReadOnlyXElement leftParent, IReadOnlyXElement rightParent, ChangeType changeType) : base(children, leftParent, rightParent, changeType)
        {
            this.wrapperName = wrapperName;
        }

        public static DiffHiddenWrapper From(XName wrapperName, IEnumerable<IDifferenceAtom> atoms)
        {
            var list = atoms.AsList();
            // Atoms missing on a side are skipped. For example, atoms A (left only), B (both) and
            // C (right only) give a left wrapper holding A's and B's children and a right wrapper
            // holding B's and C's children.
            var left = new XElement(wrapperName, list.Select(a => a.LeftAtom?.Element).WhereNotNull().SelectMany(e => e.Elements().ToArray()));
            var right = new XElement(wrapperName, list.Select(a => a.RightAtom?.Element).WhereNotNull().SelectMany(e => e.Elements().ToArray()));

            // Both sides being empty means no atom had a child element on either side, and that
            // case is rejected with InvalidCaseException.
            var changeType = (left.Elements().Any(), right.Elements().Any()) switch
            {
                (true, true) => ChangeType.Match,
                (true, false) => ChangeType.Delete,
                (false, true) => ChangeType.Insert,

                _ => throw new InvalidCaseException((left, right))
            };

            return new DiffHiddenWrapper(wrapperName, null, left, right, changeType);
        }

        protected override XElement ToXElement(ComparisonState state)
        {
            throw new NotImplementedException();
        }

        public override IEnumerable<XElement> ToXElements(ComparisonState state)
        {
            // ToList materializes the result once, so the attributes set below are placed on
            // exactly the elements that are returned rather than on those of a separate
            // enumeration.
            var introducedElements = ChangeType switch
            {
                ChangeType.Match => Compare(LeftParent.AssertNotNull(), RightParent.AssertNotNull(), state).ToList(),
                ChangeType.Insert => Insert(RightParent.AssertNotNull(), state).ToList(),
                ChangeType.Delete => Delete(LeftParent.AssertNotNull(), state).ToList(),

                _ => throw new InvalidCaseException(ChangeType)
            };

            // DescendantsAndSelf reaches runs returned at the top level as well as runs nested at
            // any depth inside other returned elements.
            foreach (var w in introducedElements.SelectMany(r => r.DescendantsAndSelf(XNames.W.r)))
            {
                w.SetAttributeValue(DR.hiddenText, "1");
            }

            return introducedElements;
        }

        private IEnumerable<XElement> Delete(IReadOnlyXElement wrapper, ComparisonState state)
        {
            Assert.That(wrapper.Name == wrapperName, $"expected {wrapperName.LocalName}");

            // The left and right parts are asserted non-null, while the revision part is passed on
            // as it stands.
            var leftPart = state.PartContext.LeftPart.AssertNotNull();
            var revPart = state.PartContext.RevisionPart;

            return XElementDeleter.DeleteChildren(wrapper, leftPart, revPart, state);
        }

        private IEnumerable<XElement> Insert(IReadOnlyXElement wrapper, ComparisonState state)
        {
            Assert.That(wrapper.Name == wrapperName, $"expected {wrapperName.LocalName}");
            
            var rightPart = state.PartContext.RightPart.AssertNotNull();
            var revPart = state.PartContext.RevisionPart;

            return XElementInserter.InsertChildren(wrapper, rightPart, revPart, state);
        }

        private IEnumerable<XElement> Compare(IReadOnlyXElement leftWrapper, IReadOnlyXElement rightWrapper, ComparisonState state)
        {
            Assert.That(leftWrapper.Name  == wrapperName, $"expected {wrapperName.LocalName}");
            Assert.That(rightWrapper.Name == wrapperName, $"expected {wrapperName.LocalName}");

            var leftPart = state.PartContext.LeftPart.AssertNotNull();
            var rightPart = state.PartContext.RightPart.AssertNotNull();
            var revPart = state.PartContext.RevisionPart;

            // Only the children of the comparer's result element are returned, so the result
            // element itself does not appear in the output.
            return XElementComparer.Compare(leftWrapper, rightWrapper, leftPart, rightPart, revPart, state).Elements();
        }
    }
}
