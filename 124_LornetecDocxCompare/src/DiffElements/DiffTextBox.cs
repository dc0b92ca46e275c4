using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Compare.Diff;
using Lornetec.Docx.Compare.Diff.Atom;
using Lornetec.Docx.Compare.State;
using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.DiffElements
{
    /// <summary>
    /// Represents a union of differences that occurred within a &lt;w:drawing&gt; element in word document. This can only
    /// have one difference which is an <c>&lt;tbx&gt;</c> but we don't take advantage of that fact apart from in the <see cref="DiffElement.ToSimpleString"/>
    /// method.
    /// </summary>
    internal class DiffTextBox : DiffElement
    {
        private DiffTextBox(IEnumerable<IDiffElement> children, IReadOnlyXElement leftParent, IReadOnlyXElement rightParent, ChangeType changeType) : base(children, leftParent, rightParent, changeType)
        { }

        /// <summary>
        /// Constructs a new <see cref="DiffTextBox"/> from a given <paramref name="dAtom"/>.
        /// </summary>
        /// <param name="dAtom">The <see cref="IDifferenceAtom"/> that has the <c>&lt;tbx&gt;</c> element</param>
        /// <returns>
        /// A <see cref="DiffTextBox"/> with this relevant data.
        /// </returns>
        public static DiffTextBox From(IDifferenceAtom dAtom)
        {
            // No child diff elements are kept; ToXElements redoes the comparison from the two
            // parent elements. On Insert the left side is null and on Delete the right side is
            // null.
            return new DiffTextBox(children: null, leftParent: dAtom.LeftAtom?.Element, rightParent: dAtom.RightAtom?.Element, changeType: dAtom.ChangeType);
        }

        /// <summary>
        /// Called only if the text box element does not need to be compared and differences calculated. For example, 
        /// if no <see cref="DifferenceAtom"/> in the lineage from root to drawing has differences, then there is no need
        /// to a comparison on the drawing elements.
        /// <para>
        /// In this method, we don't actually need to do differencing and we can build a new XElement from left or right parents.
        /// </para>
        /// <para>
        /// This method should never be called
        /// </para>
        /// </summary>
        protected override XElement ToXElement(ComparisonState state)
        {
            // Text boxes are always rendered through ToXElements, which this class overrides, so
            // the base single-element path is never reached.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Converts the known differences that happened between both drawing parts for a single &lt;w:drawing&gt;
        /// element. However DifferencingEngine does not give us a list of differences, it only gives us the 'container',
        /// a <see cref="DiffTextBox"/>, and the Left and Right parents. Hence, we perform the difference again between
        /// the paragraph parents. This is easy since there is no recursion once we reach a <c>&lt;w:txbxContent&gt;</c>.
        /// </summary>
        public override IEnumerable<XElement> ToXElements(ComparisonState state)
        {
            // Each case reads only the parent it needs, so a Match must carry both parents, an
            // Insert the right one and a Delete the left one.
            switch (ChangeType)
            {
                case ChangeType.Match:
                    return CompareTextBox(LeftParent, RightParent, state);
                case ChangeType.Insert:
                    return InsertTextBox(RightParent, state);
                case ChangeType.Delete:
                    return DeleteTextBox(LeftParent, state);
                default:
                    // Any other change type, including the AsMatch and AsNull variants that
                    // whitespace handles, is not supported for text boxes.
                    throw new InvalidCaseException(ChangeType);
            }
        }

        private static IEnumerable<XElement> DeleteTextBox(IReadOnlyXElement textbox, ComparisonState state)
        {
            Assert.That(textbox.Name == XNames.W.drawing, "textbox.Name == W.drawing");

            // Because this is an iterator, the assertion and the deletion run only when the caller
            // enumerates the result.
            yield return DrawingUtils.DeleteTextboxContent(state, textbox);
        }

        private static IEnumerable<XElement> InsertTextBox(IReadOnlyXElement textbox, ComparisonState state)
        {
            Assert.That(textbox.Name == XNames.W.drawing, "textbox.Name == W.drawing");

            yield return DrawingUtils.InsertTextboxContent(state, textbox);
        }

        /// <summary>
        /// Compares the <c>&lt;w:txbxContent&gt;</c> element of both text boxes.
        /// </summary>
        /// <param name="leftTextBox">The removed or old version of the textbox</param>
        /// <param name="rightTextBox">The added or new version of the textbox</param>
        /// <param name="state">The comparison state to resolve relationships and revisions</param>
        /// <returns>
        /// A <c>&lt;w:drawing&gt;</c> element that corresponds to the new drawing
        /// </returns>
        private static IEnumerable<XElement> CompareTextBox(IReadOnlyXElement leftTextBox, IReadOnlyXElement rightTextBox, ComparisonState state)
        {
            Assert.That(leftTextBox.Name == XNames.W.drawing, "leftTextBox.Name == W.drawing");
            Assert.That(rightTextBox.Name == XNames.W.drawing, "rightTextBox.Name == W.drawing");

            // All paragraphs in a a <c>&lt;w:txbxContent&gt;</c> are relationed to the RevisionPart and not to the Left/Right Drawing Part
            // So, instead of CompareTextBox(right, left, left, right), use revision, revision
            var leftPart = state.PartContext.LeftPart.AssertNotNull();
            var rightPart = state.PartContext.RightPart.AssertNotNull();
            // The revision part is used for relationship lookups in the compared content, because
            // txbxContent paragraphs resolve their relationships there rather than in either
            // drawing part.
            var revisionPart = state.PartContext.RevisionPart;

            IReadOnlyXElement[] leftContent;
            IReadOnlyXElement[] rightContent;

            leftContent = leftTextBox.Descendants(XNames.W.txbxContent).ToArray();
            rightContent = rightTextBox.Descendants(XNames.W.txbxContent).ToArray();
            // Pairing is positional, so both drawings must hold the same number of txbxContent
            // elements; a drawing with two text boxes cannot be matched against one with a single
            // box.
            Assert.That(leftContent.Length == rightContent.Length, "leftContent.Length == rightContent.Length");

            // Edits below go to this copy, so the right-hand source element never changes. Its
            // txbxContent descendants line up one-to-one with rightContent because they come from
            // the same tree.
            var result = rightTextBox.Clone();
            // The Clone.Descendants("txbxContent") here and the lines with the tuple "diff" are crucial for the program to work as expected
            // If clone is not used, we are modifying the orginal right Drawing Textbox
            var newTextBoxes = result.Descendants(XNames.W.txbxContent).ToArray();
            // Triples are taken by position: the n-th txbxContent on the left is compared with the
            // n-th on the right and written into the n-th in the clone. This relies on both
            // drawings listing their text boxes in the same order.
            foreach ((IReadOnlyXElement left, IReadOnlyXElement right, XElement diff) in leftContent.ZipThree(rightContent, newTextBoxes))
            {
                XElement txbxContent = XElementComparer.Compare(left, right, leftPart, rightPart, revisionPart, state);
                // Each clone element is swapped in place by its compared result, so the returned
                // drawing keeps the right-hand layout with only the text box content rewritten.
                diff.ReplaceWith(txbxContent);
            }

            yield return result;
        }
    }
}
