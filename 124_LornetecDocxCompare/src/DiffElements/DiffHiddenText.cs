/*
 * Wraps the child elements of a run of difference atoms into one hiddenText element per side and,
 * when output is requested, turns them into revision markup. From decides the change type by which
 * sides end up with content. ToXElements then sends a match to XElementComparer, an insert to
 * XElementInserter and a delete to XElementDeleter, each using the parts held in the comparison
 * state. Every w:r in the result is then flagged as hidden text. ToXElement is not supported, so
 * callers must go through ToXElements.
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
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.DiffElements
{
    /// <summary>
    ///     Diff element for hidden text.
    /// </summary>
    internal class DiffHiddenText : DiffElement
    {
        #region Construction

        // Construct from children pass element.
        private DiffHiddenText(
            IEnumerable<IDiffElement> children,
            IReadOnlyXElement leftParent,
            IReadOnlyXElement rightParent,
            ChangeType changeType)
            : base(children, leftParent, rightParent, changeType)
        {
        }

        /// <summary>
        ///     Create a <see cref="DiffHiddenText" /> from a set of atoms.
        /// </summary>
        public static DiffHiddenText From(IEnumerable<IDifferenceAtom> atoms)
        {
            // The atoms are walked twice below, once per side, so they are turned into a list
            // first.
            var atomsList = atoms.AsList();
            
            // Atoms with no left atom or no element add nothing; the children of the rest are
            // concatenated in atom order under one new container.
            var leftHiddenText = new XElement(
                DR.hiddenText,
                atomsList.Select(a => a.LeftAtom?.Element).WhereNotNull().SelectMany(
                    e => e.Elements().ToArray()));

            var rightHiddenText = new XElement(
                DR.hiddenText,
                atomsList.Select(a => a.RightAtom?.Element).WhereNotNull().SelectMany(
                    e => e.Elements().ToArray()));

            // For example, atoms carrying only right elements leave the left container empty and
            // give Insert; if both containers are empty the case is invalid and throws.
            var changeType = (leftHiddenText.Elements().Any(), rightHiddenText.Elements().Any()) switch
            {
                (true, true) => ChangeType.Match,
                (true, false) => ChangeType.Delete,
                (false, true) => ChangeType.Insert,
                _ => throw new InvalidCaseException((leftHiddenText, rightHiddenText))
            };

            // No child diff elements are kept; the two built containers act as the parents that
            // ToXElements later reads.
            return new DiffHiddenText(
                children: null,
                leftParent: leftHiddenText,
                rightParent: rightHiddenText,
                changeType);
        }

        #endregion

        #region IDiffElement

        /// <summary>
        ///     Not supported for hidden text, use <see cref="ToXElements" /> instead.
        /// </summary>
        /// <inheritdoc />
        protected override XElement ToXElement(ComparisonState state)
        {
            // The hidden text result is a sequence of elements rather than one, so only the
            // multi-element form is supported.
            throw new NotSupportedException();
        }

        /// <inheritdoc />
        public override IEnumerable<XElement> ToXElements(ComparisonState state)
        {
            // Each branch asserts that the side it reads is present; the result is listed so that
            // the loop below changes the same elements that are returned.
            var resultElements = ChangeType switch
            {
                ChangeType.Match => CompareHiddenText(LeftParent.AssertNotNull(), RightParent.AssertNotNull(), state).ToList(),
                ChangeType.Insert => InsertHiddenText(RightParent.AssertNotNull(), state).ToList(),
                ChangeType.Delete => DeleteHiddenText(LeftParent.AssertNotNull(), state).ToList(),
                _ => throw new InvalidCaseException(ChangeType)
            };

            // For hidden text, we also need to mark every r inside as hiddenText.
            // This means we need to add an attribute for every run inside the hidden text element.
            foreach (var r in resultElements.SelectMany(r => r.DescendantsAndSelf(XNames.W.r)))
            {
                // DescendantsAndSelf reaches runs at the top level and runs nested deeper, and
                // setting the value overwrites any earlier one.
                r.SetAttributeValue(DR.hiddenText, "1");
            }

            return resultElements;
        }

        #endregion

        #region Operations

        // Delete hidden text.
        private static IEnumerable<XElement> DeleteHiddenText(
            IReadOnlyXElement hiddenText,
            State.ComparisonState state)
        {
            Assert.That(hiddenText.Name == DR.hiddenText, "expected hidden text");

            // A deletion reads only the left part; the revision part is passed on as it is,
            // without a null check.
            var left = state.PartContext.LeftPart.AssertNotNull();
            var revision = state.PartContext.RevisionPart;
            return XElementDeleter.DeleteChildren(hiddenText, left, revision, state);
        }

        // Insert hidden text.
        private static IEnumerable<XElement> InsertHiddenText(
            IReadOnlyXElement hiddenText,
            State.ComparisonState state)
        {
            Assert.That(hiddenText.Name == DR.hiddenText, "expected hidden text");

            // An insertion reads only the right part; as with deletion, the revision part is
            // passed on without a null check.
            var right = state.PartContext.RightPart.AssertNotNull();
            var revision = state.PartContext.RevisionPart;
            return XElementInserter.InsertChildren(hiddenText, right, revision, state);
        }

        // Compare hidden text.
        private static IEnumerable<XElement> CompareHiddenText(
            IReadOnlyXElement leftHiddenText,
            IReadOnlyXElement rightHiddenText,
            State.ComparisonState state)
        {
            Assert.That(leftHiddenText.Name == DR.hiddenText, "expected hidden text");
            Assert.That(rightHiddenText.Name == DR.hiddenText, "expected hidden text");

            var left = state.PartContext.LeftPart.AssertNotNull();
            var right = state.PartContext.RightPart.AssertNotNull();
            var revision = state.PartContext.RevisionPart;
            // Only the children of the comparer's result are returned, so the surrounding
            // container does not appear in the output.
            return XElementComparer.Compare(leftHiddenText, rightHiddenText, left, right, revision, state).Elements();
        }

        #endregion
    }
}
