/*
 * Classifies w:drawing elements and builds redline output for the text boxes inside them. GetType
 * checks for text-box contents before checking for an image. The three textbox methods each work
 * on a clone of the input. The delete path runs XElementDeleter over every w:txbxContent and
 * copies the drawing's relationships from the left part to the revision part. The insert path runs
 * XElementInserter against the right part, and the compare path swaps pre-aligned elements for
 * their diffed versions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Compare.Diff;
using Lornetec.Docx.Compare.DiffElements;
using Lornetec.Docx.Compare.State;
using Lornetec.Docx.Format;
using Lornetec.Docx.Format.Ids;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

#nullable disable

namespace Lornetec.Docx.Compare.Utils
{
    internal static class DrawingUtils
    {
        /// <summary>
        /// A drawing holding both a text box and an embedded picture is reported as TextBox,
        /// because that check runs first.
        /// </summary>
        public static DrawingContentType GetType(IReadOnlyXElement drawingContent)
        {
            Assert.That(drawingContent.Name == XNames.W.drawing, "drawingContent.Name == W.drawing");

            if (HasTextBoxContents(drawingContent))
            {
                return DrawingContentType.TextBox;
            }

            if (IsImage(drawingContent))
            {
                return DrawingContentType.Image;
            }

            return DrawingContentType.Other;
        }

        /// <summary>
        /// Returns false when there is no a:blip; otherwise it returns true only if the first blip
        /// found carries an r:embed or r:link attribute, so a blip with neither does not count as
        /// an image.
        /// </summary>
        public static bool IsImage(this IReadOnlyXElement element)
        {
            IReadOnlyXElement? blip = element.Descendants(XNames.A.blip).FirstOrDefault();

            return blip?.Attributes().Any(a => a.Name.IsAnyOf(XNames.R.embed, XNames.R.link)) ?? false;
        }

        public static bool HasTextBoxContents(IReadOnlyXElement element)
        {
            return element.Descendants(XNames.WPS.txbx).Any();
        }

        public static XElement DeleteTextboxContent(ComparisonState state, IReadOnlyXElement textboxElement)
        {
            XElement textboxClone = textboxElement.Clone();

            // Swap each textbox content for a placeholder so that only the textbox itself
            // is copied with its relationships; the contents are redlined separately.
            XElement[] textBoxContents = [.. textboxClone.Descendants(XNames.W.txbxContent)];

            // The array is filled before this loop so that removing elements does not disturb the
            // enumeration; each removed content stays detached but is kept in the array for the
            // second loop.
            foreach (XElement textBoxContent in textBoxContents)
            {
                textBoxContent.AddAfterSelf(new XElement(DR.dummy));
                textBoxContent.Remove();
            }

            XElement textboxClone2
                = DocxUtils.CloneElementAndUpdateRelationships(
                    textboxClone,
                    state.PartContext.LeftPart!,
                    state.PartContext.RevisionPart,
                    true);

            // Placeholders come back in document order, matching the order of textBoxContents, so
            // the Zip below pairs the nth content with the nth placeholder.
            XElement[] dummies = [.. textboxClone2.Descendants(DR.dummy)];

            // Replace each dummy element with the content
            foreach ((XElement boxContent, XElement dummyContent) in EnumerableExtensions.Zip(textBoxContents, dummies))
            {
                // The deleter reads the box while it still holds its original children; those
                // children are then cleared and replaced by the deleter's output.
                IEnumerable<XElement> deleteChildren
                    = XElementDeleter.DeleteChildren(boxContent, state.PartContext.LeftPart.AssertNotNull(), state.PartContext.RevisionPart, state);

                boxContent.Descendants().Remove();
                boxContent.Add(deleteChildren);

                // Because boxContent was detached in the first loop, it is moved into the
                // relationship-updated clone in place of its placeholder rather than copied.
                dummyContent.AddBeforeSelf(boxContent);
                dummyContent.Remove();
            }

            return textboxClone2;
        }

        /// <summary>
        /// Each w:txbxContent in the clone has its children replaced by XElementInserter output
        /// built against the right part and revision part, and the rest of the drawing is returned
        /// as cloned.
        /// </summary>
        public static XElement InsertTextboxContent(ComparisonState state, IReadOnlyXElement textboxElement)
        {
            XElement content = textboxElement.Clone();

            foreach (XElement txbxContent in content.Descendants(XNames.W.txbxContent))
            {
                IEnumerable<XElement> insertChildren =
                    XElementInserter.InsertChildren(txbxContent,
                        state.PartContext.RightPart.AssertNotNull(),
                        state.PartContext.RevisionPart,
                        state);

                txbxContent.Descendants().Remove();
                txbxContent.Add(insertChildren);
            }

            return content;
        }

        /// <summary>
        /// The caller's element is left untouched; each pre-aligned element inside the clone is
        /// replaced by a comparison against its left-side partner taken from
        /// state.PreAlignedElements.
        /// </summary>
        public static XElement CompareTextboxContent(ComparisonState state, IReadOnlyXElement element)
        {
            XElement content = element.Clone();

            // Take all the our pre-aligned elements that are inside text boxes...
            IEnumerable<XElement> nestedMovedElements = content.Descendants(null, e => !state.PreAlignedElements.Contains(e)).Where(state.PreAlignedElements.Contains);

            // ToList takes a snapshot of the matches before any ReplaceWith changes the tree the
            // query walks.
            foreach (XElement nestedMovedElement in nestedMovedElements.ToList())
            {
                PreAlignedElements.Alignment alignment = state.PreAlignedElements.GetAlignment(nestedMovedElement);

                // ... and match any pre-aligned tables
                if (nestedMovedElement.Name == XNames.W.tbl)
                {
                    // DiffTable with ChangeType.Match can yield several elements, so the single
                    // table is replaced by all of them.
                    IEnumerable<XElement> diffTable = DiffTable
                        .From(alignment.Left!, nestedMovedElement, ChangeType.Match)
                        .ToXElements(state);

                    nestedMovedElement.ReplaceWith(diffTable.ToArray());
                }
                else
                {
                    // ... or do a diff back and forth on all the paired elements to create the "moved" version
                    XElement result = XElementComparer.Compare(
                        alignment.Left!, nestedMovedElement,
                        state.PartContext.LeftPart!.AssertNotNull(),
                        state.PartContext.RightPart!.AssertNotNull(),
                        state.PartContext.RevisionPart,
                        state);
                    
                    nestedMovedElement.ReplaceWith(result);
                }
            }

            return content;
        }
    }
}
