using System.Text.RegularExpressions;
using Lornetec.BipartiteMatching.Algorithms;
using Lornetec.Docx.Common.Utilities;
using Lornetec.Docx.Compare.Preprocessing;
using Lornetec.Utilities.NetStandard.Chars;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;
using Lornetec.Docx.Schema;
using Lornetec.Docx.Schema.XNames;
using XName = Lornetec.Xml.XName;

namespace Lornetec.Docx.Compare.Utils
{
    internal static class BookmarkAnchorAligner
    {
#pragma warning disable ET002
        /// <summary>
        /// Works on clones so the caller's trees stay unchanged; only the clones get the renamed
        /// labels that matched entries share.
        /// </summary>
        public static AnchorRemapResult RemapAnchorsInTableOfContents(IReadOnlyXElement tocLeft, IReadOnlyXElement tocRight)
        {
            Assert.That(tocLeft.Name == DR.tableOfContents, nameof(tocLeft.Name) + " == " + nameof(DR.tableOfContents));
            Assert.That(tocRight.Name == DR.tableOfContents, nameof(tocRight.Name) + " == " + nameof(DR.tableOfContents));

            // Clone before aligning the links
            var clonedLeft = tocLeft.Clone();
            var clonedRight = tocRight.Clone();

            XElement? cfLeft = clonedLeft.Descendants(DR.complexField).FirstOrDefault();
            XElement? cfRight = clonedRight.Descendants(DR.complexField).FirstOrDefault();

            // Without a complex field on both sides there is nothing to align, so the unchanged
            // clones come back with empty maps.
            if (cfLeft == null || cfRight == null)
            {
                // This happens when TOC is not direct descendant of block, but when it is in some other
                // node like an SDT or FootnoteRef or alike
                return new AnchorRemapResult(null, null, clonedLeft, clonedRight);
            }

            Assert.That(ComplexFieldTransformer.IsTableOfContents(cfLeft), nameof(ComplexFieldTransformer.IsTableOfContents) + "(" + nameof(cfLeft) + ")");
            Assert.That(ComplexFieldTransformer.IsTableOfContents(cfRight), nameof(ComplexFieldTransformer.IsTableOfContents) + "(" + nameof(cfRight) + ")");

            // Get all the paragraphs in the TOC
            List<XElement> leftParagraphs = cfLeft.Element(DR.complexFieldContent).AssertNotNull().Elements(W.p).ToList();
            List<XElement> rightParagraphs = cfRight.Element(DR.complexFieldContent).AssertNotNull().Elements(W.p).ToList();

            IEnumerable<string> stringifyLeft = leftParagraphs.Select(Stringify);
            IEnumerable<string> stringifyRight = rightParagraphs.Select(Stringify);

            // Match the paragraphs on the left with those on the right
            IEnumerable<MatchingEdge> paragraphMatching =
                StringDiffMatching.FindMaximalNonCrossingMatching(stringifyLeft, stringifyRight);

            // Generate new anchor labels for corresponding anchors
            var newAnchorId = new StringIdManager("_Toc" + RandomUtils.RandomAscii(8), StringIdFormat.Standard);

            var leftAnchorMap = new Dictionary<string, string>();
            var rightAnchorMap = new Dictionary<string, string>();

            // Only paragraphs paired by text similarity are considered; unpaired entries keep
            // their original labels.
            foreach (MatchingEdge matchingEdge in paragraphMatching)
            {
                XElement leftParagraph = leftParagraphs[matchingEdge.LeftIndex];
                XElement rightParagraph = rightParagraphs[matchingEdge.RightIndex];

                string? anchorLeft = FindAnchor(leftParagraph);
                string? anchorRight = FindAnchor(rightParagraph);

                // Equal labels already compare as equal, and a paragraph with no label on either
                // side has nothing to rename.
                if (anchorLeft != null && anchorRight != null && anchorLeft != anchorRight)
                {
                    // This is a rename pair, so don't want to mark as changed during diff.
                    // So update the anchor name to match in both documents
                    string newId = newAnchorId.GetNextId();

                    // A label occurring in several matched paragraphs is overwritten, so the map
                    // keeps the last id assigned to it.
                    leftAnchorMap[anchorLeft] = newId;
                    rightAnchorMap[anchorRight] = newId;

                    Update(clonedLeft, anchorLeft, newId);
                    Update(clonedRight, anchorRight, newId);
                }
            }

            return new AnchorRemapResult(leftAnchorMap, rightAnchorMap, clonedLeft, clonedRight);
        }

        /// <summary>Search for anchors in the given paragraph</summary>
        private static string? FindAnchor(IReadOnlyXElement paragraph)
        {
            // A hyperlink anchor wins; only when there is none does the first page-reference
            // field's label count.
            return paragraph.Descendants(W.hyperlink).Select(h => h.Attribute(W.anchor)?.Value).FirstOrDefault(a => a != null)
                ?? paragraph.Descendants(DR.complexField).Select(cf => { ComplexFieldTransformer.IsPageReference(cf, out var pageLabel); return pageLabel; }).FirstOrDefault(a => a != null);
        }

        private static void Update(XElement xElement, string oldValue, string newValue)
        {
            // Word-boundary lookarounds keep a label from matching inside a longer one, e.g.
            // renaming "_Toc1" leaves "_Toc12" alone.
            var regex = new Regex("(?<=\\b)" + Regex.Escape(oldValue) + "(?=\\b)");

            // Replace the anchor names in the PAGEREF fields
            var instructions = xElement.Descendants(W.instrText).ToArray();
            foreach (XElement run in instructions)
            {
                // Only text that contains the label is rewritten, so other instruction text keeps
                // its value.
                if (regex.IsMatch(run.Value))
                    run.Value = regex.Replace(run.Value, newValue);
            }

            // Replace the anchor names in the hyperlinks
            var hyperlinks = xElement.Descendants(W.hyperlink);
            foreach (XElement hyperlink in hyperlinks)
            {
                XAttribute? anchorAttr = hyperlink.Attribute(W.anchor);
                // Hyperlink anchors must equal the label exactly, unlike the boundary match used
                // in instruction text.
                if (anchorAttr?.Value == oldValue)
                    anchorAttr.Value = newValue;
            }
        }

        /// <summary>
        /// Only text and tab elements count, so formatting and field codes do not affect the
        /// matching; a tab becomes '\t', keeping leader-tab positions in the comparison.
        /// </summary>
        private static string Stringify(IReadOnlyXElement paragraph)
        {
            Assert.That(paragraph.Name == W.p);

            var sb = new System.Text.StringBuilder();

            foreach (var e in paragraph.Descendants())
            {
                if (e.Name == W.t)
                {
                    sb.Append(e.Value);
                }
                else if (e.Name == W.tab)
                {
                    sb.Append('\t');
                }
            }

            return sb.ToString();
        }

        public class AnchorRemapResult
        {
            /// <summary>Contains both the original edits from left document, and the alignment renaming edits</summary>
            public Dictionary<string, string> LeftAnchorMap { get; }

            /// <summary>Contains both the original edits from right document, and the alignment renaming edits</summary>
            public Dictionary<string, string> RightAnchorMap { get; }

            /// <summary>
            /// Holds the cloned and relabelled TOC element, not the input.
            /// </summary>
            public IReadOnlyXElement LeftSdtContent { get; }
            public IReadOnlyXElement RightSdtContent { get; }

            public AnchorRemapResult(Dictionary<string, string>? leftAnchorRemap, Dictionary<string, string>? rightAnchorRemap, IReadOnlyXElement leftSdtContent, IReadOnlyXElement rightSdtContent)
            {
                // A null map becomes empty, so callers never have to check for null.
                LeftAnchorMap = leftAnchorRemap ?? new Dictionary<string, string>();
                RightAnchorMap = rightAnchorRemap ?? new Dictionary<string, string>();
                LeftSdtContent = leftSdtContent;
                RightSdtContent = rightSdtContent;
            }
        }
#pragma warning restore ET002
    }
}
