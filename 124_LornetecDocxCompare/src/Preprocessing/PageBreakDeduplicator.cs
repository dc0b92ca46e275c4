/*
 * Walks the body of a compared document in order and flattens paragraphs and tables into a
 * sequence of items: page breaks tagged with the comparison side they belong to, and markers for
 * content shared by both sides. Deduplicate scans that sequence and pairs adjacent breaks from
 * opposite sides. DeduplicatePair then neutralises one break of each pair through the break
 * record's own Neutralise, which removes a w:br or w:pageBreakBefore or makes a section start
 * continuous. When a first-coming Left break is neutralised, empty deleted paragraphs lying
 * between it and the Right break move after the survivor. Last, the sourcePageBreaks attributes
 * read during enumeration are stripped.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Lornetec.Docx.Compare.DiffElements;
using Lornetec.Docx.Compare.Preprocessing.Steps;
using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Preprocessing
{
    /// <summary>
    /// Removes explicit page breaks that are co-anchored with a page break
    /// on the other side of the comparison: a Left-only break directly
    /// followed (with no matched content in between) by a Right-only break,
    /// or vice versa. Only one of such a pair is neutralised, so the merged
    /// document renders a single page break where each side has one.
    /// <para/>
    /// Page breaks are <c>w:br w:type="page"</c>, a paragraph's own
    /// <c>w:pageBreakBefore</c>, and section breaks that start a new page.
    /// A section break is neutralised by converting it to a continuous
    /// section break where the layout stays equivalent.
    /// </summary>
    internal static class PageBreakDeduplicator
    {
        public static void Deduplicate(DocxDocument document)
        {
            var body = document.MainDocxPart.XRoot.Element(XNames.W.body).AssertNotNull();
            // Section properties inside w:sectPrChange are excluded. The list keeps document
            // order, which CreateSectionStart relies on when it looks up the next section by
            // index.
            var sectPrs = body.Descendants(XNames.W.sectPr)
                .Where(sectPr => sectPr.Parent.Name != XNames.W.sectPrChange)
                .ToList();

            PageBreak? previous = null;
            // The lazy enumeration is materialised first, so the element removals made by
            // DeduplicatePair do not disturb the walk.
            foreach (var item in EnumerateBodyItems(body, sectPrs).ToList()) {
                // Shared content and breaks present on both sides reset pairing, so Left br,
                // shared text, Right br yields no pair.
                if (item is not PageBreak pageBreak
                    || pageBreak.Side is not (ParagraphSide.Left or ParagraphSide.Right)) {
                    previous = null;
                }
                else if (previous != null && previous.Side != pageBreak.Side) {
                    DeduplicatePair(previous, pageBreak);
                    // Resetting stops a third break from reusing the second: in Left, Right, Left
                    // only the first two pair.
                    previous = null;
                }
                else {
                    // A same-side break replaces the pending one, so in Left, Left, Right the
                    // second Left pairs with the Right.
                    previous = pageBreak;
                }
            }

            // Removed only after enumeration, because CreateSectionStart reads this attribute to
            // learn a section break's side.
            foreach (var sectPr in sectPrs) {
                sectPr.Attribute(DR.sourcePageBreaks)?.Remove();
            }
        }

        private static void DeduplicatePair(PageBreak first, PageBreak second)
        {
            var left = first.Side == ParagraphSide.Left ? first : second;
            var right = ReferenceEquals(left, first) ? second : first;

            // Left is tried first. By default only Left breaks can be neutralised, but a
            // SectionStart uses its own flag, so a Right section start may be chosen. If neither
            // can be neutralised, both breaks stay.
            var neutralised = new[] { left, right }.FirstOrDefault(pageBreak => pageBreak.CanNeutralise);
            if (neutralised == null)
                return;

            neutralised.Neutralise();

            // The Left break came first and is gone: empty deleted paragraphs
            // between it and the surviving Right break move after the latter.
            if (neutralised == left && left == first) {
                var leftParagraph = left.Paragraph;
                // Paragraph is null for a pageBreakBefore on a first child. CanPlaceAfter holds
                // only where nothing follows the surviving break inside its paragraph.
                if (leftParagraph != null && right.CanPlaceAfter) {
                    right.Paragraph.AddAfterSelf(DetachDeletedParagraphsBetween(leftParagraph, right.Paragraph));
                }
            }
        }

        private static List<XElement> DetachDeletedParagraphsBetween(XElement from, XElement to)
        {
            // Only siblings are handled; the same paragraph, or different parents, move nothing.
            if (from == to || from.Parent != to.Parent)
                return new List<XElement>();

            var between = from.ElementsAfterSelf().TakeWhile(element => element != to).ToList();
            // Any sibling in between that is neither a paragraph nor a zero-weight element, such
            // as a table, cancels the whole move.
            if (between.Any(element => element.Name != XNames.W.p
                    && !element.Name.IsAnyOf(MarkupClass.ZeroWeightElements))) {
                return new List<XElement>();
            }

            // Non-matching paragraphs stay in place. The matches are detached here, before the
            // caller re-adds them.
            var deleted = between.Where(IsEmptyDeletedParagraph).ToList();
            foreach (var paragraph in deleted) {
                paragraph.Remove();
            }

            return deleted;
        }

        private static bool IsEmptyDeletedParagraph(XElement paragraph)
        {
            // A paragraph is moved only if it is marked deleted, carries no section break (moving
            // it would shift a section boundary) and has no visible content outside deletions.
            return paragraph.Attribute(DR.pgMarkerChangeType)?.Value == "Delete"
                && paragraph.Element(XNames.W.pPr)?.Element(XNames.W.sectPr) == null
                && !paragraph.Descendants()
                    .Any(leaf => IsContent(leaf) && GetSide(leaf) != ParagraphSide.Left);
        }

        private static IEnumerable<Item> EnumerateBodyItems(XElement body, List<XElement> sectPrs)
        {
            foreach (var element in body.Descendants(null, e => !e.Name.IsAnyOf(XNames.W.p, XNames.W.tbl))) {
                // A table counts as shared content unless every row has a w:del or w:ins row
                // marker; a table with no rows counts as fully revised.
                if (element.Name == XNames.W.tbl && !AllRowsRevised(element)) {
                    yield return MatchedContent.Instance;
                    continue;
                }

                if (element.Name != XNames.W.p)
                    continue;

                foreach (var item in EnumerateParagraphItems(element, sectPrs)) {
                    yield return item;
                }
            }
        }

        private static IEnumerable<Item> EnumerateParagraphItems(XElement paragraph, List<XElement> sectPrs)
        {
            var pPr = paragraph.Element(XNames.W.pPr);
            var pageBreakBefore = pPr?.Element(XNames.W.pageBreakBefore);
            if (pageBreakBefore != null && IsOn(pageBreakBefore)) {
                // Anything other than Delete or Insert gives both sides, which never pairs.
                var side = paragraph.Attribute(DR.changeType)?.Value switch {
                    "Delete" => ParagraphSide.Left,
                    "Insert" => ParagraphSide.Right,
                    _ => ParagraphSide.Left | ParagraphSide.Right,
                };
                // Paragraph is the preceding sibling. If this is the first-coming Left break, that
                // makes the break's own paragraph the first candidate for
                // DetachDeletedParagraphsBetween.
                yield return new PageBreakBefore(side, paragraph.ElementsBeforeSelf().LastOrDefault(), pageBreakBefore);
            }

            var leaves = paragraph
                .Descendants(null, e => !e.Name.IsAnyOf(XNames.W.pPr, XNames.W.drawing, XNames.W.pict, XNames.W.@object))
                .ToList();
            for (var i = 0; i < leaves.Count; i++) {
                var leaf = leaves[i];
                var side = GetSide(leaf);

                if (leaf.Name == XNames.W.br && leaf.Attribute(XNames.W.type)?.Value == "page") {
                    // EndsParagraph holds when no visible content follows the br; whitespace-only
                    // text does not count.
                    yield return new BrBreak(side, paragraph, leaf, !leaves.Skip(i + 1).Any(IsContent));
                    continue;
                }

                // Only content outside revisions separates breaks, so Left br, deleted text, Right
                // br still pairs.
                if (side == (ParagraphSide.Left | ParagraphSide.Right) && IsContent(leaf)) {
                    yield return MatchedContent.Instance;
                }
            }

            var sectPr = pPr?.Element(XNames.W.sectPr);
            if (sectPr == null)
                yield break;

            // A paragraph-level sectPr ends a section; the next sectPr describes the section whose
            // start may force a page. The final sectPr has no successor and yields nothing.
            var nextIndex = sectPrs.IndexOf(sectPr) + 1;
            if (nextIndex < sectPrs.Count) {
                var sectionStart = CreateSectionStart(paragraph, sectPrs, nextIndex);
                if (sectionStart != null) {
                    yield return sectionStart;
                }
            }
        }

        private static SectionStart? CreateSectionStart(XElement paragraph, List<XElement> sectPrs, int index)
        {
            var previousSectPr = sectPrs[index - 1];
            var nextSectPr = sectPrs[index];

            var type = nextSectPr.Element(XNames.W.type)?.Attribute(XNames.W.val)?.Value;
            // A missing type means nextPage; continuous and nextColumn starts force no page and
            // yield no item.
            if (type is not (null or "nextPage" or "oddPage" or "evenPage"))
                return null;

            var sourcePageBreaks = nextSectPr.Attribute(DR.sourcePageBreaks);
            // Without the attribute, the break counts for both sides and cannot pair.
            var side = sourcePageBreaks != null
                ? Enum.Parse<ParagraphSide>(sourcePageBreaks.Value)
                : ParagraphSide.Left | ParagraphSide.Right;

            // A break can be neutralised when the next sectPr sits in a deleted paragraph, or
            // every earlier one does, and the switch to continuous keeps the layout equivalent.
            var neutralisable =
                (SectionBreakCleanup.IsInDeletedParagraph(nextSectPr)
                    || sectPrs.Take(index).All(s => SectionBreakCleanup.IsInDeletedParagraph(s)))
                && SectionBreakSemantics.IsConvertibleToContinuous(previousSectPr, nextSectPr);

            return new SectionStart(side, paragraph, nextSectPr, neutralisable);
        }

        private static ParagraphSide GetSide(XElement element)
        {
            // Deletion ancestors are checked first, so an insertion nested in a deletion counts as
            // Left.
            if (element.Ancestors().Any(a => a.Name.IsAnyOf(XNames.W.del, XNames.W.moveFrom)))
                return ParagraphSide.Left;

            if (element.Ancestors().Any(a => a.Name.IsAnyOf(XNames.W.ins, XNames.W.moveTo)))
                return ParagraphSide.Right;

            return ParagraphSide.Left | ParagraphSide.Right;
        }

        private static bool IsContent(XElement element)
        {
            // Text counts only if it has a non-whitespace character.
            if (element.Name.IsAnyOf(XNames.W.t, XNames.M.t))
                return element.Value.Any(c => !char.IsWhiteSpace(c));

            return element.Name.IsAnyOf(XNames.W.drawing, XNames.W.pict, XNames.W.@object, XNames.W.sym);
        }

        private static bool AllRowsRevised(XElement table)
        {
            return table.Descendants(XNames.W.tr).All(row => {
                var trPr = row.Element(XNames.W.trPr);
                return trPr != null
                    && trPr.Elements().Any(e => e.Name.IsAnyOf(XNames.W.del, XNames.W.ins));
            });
        }

        private static bool IsOn(XElement toggle)
        {
            var value = toggle.Attribute(XNames.W.val)?.Value;
            // A missing val means on; only "0", "false" and "off" turn the toggle off.
            return !(value is "0" or "false" or "off");
        }

        private abstract record Item;

        /// <summary>Content present on both sides; separates page breaks.</summary>
        private sealed record MatchedContent : Item
        {
            public static readonly MatchedContent Instance = new();
        }

        /// <summary>
        /// One page-forcing break on one side (or both) of the comparison.
        /// </summary>
        private abstract record PageBreak(
            ParagraphSide Side,
            XElement Paragraph) : Item
        {
            /// <summary>Removes or weakens the occurrence's forcing content.</summary>
            public abstract void Neutralise();

            /// <summary>
            /// By default only Left breaks are removable, so the Right side's page break survives a
            /// pair.
            /// </summary>
            public virtual bool CanNeutralise
                => this.Side == ParagraphSide.Left;

            /// <summary>Whether content may be placed after the break's paragraph.</summary>
            public virtual bool CanPlaceAfter
                => false;
        }

        private sealed record BrBreak(
            ParagraphSide Side,
            XElement Paragraph,
            XElement Br,
            bool EndsParagraph) : PageBreak(Side, Paragraph)
        {
            public override void Neutralise()
                => Br.Remove();

            /// <summary>
            /// Paragraphs may be placed after this break only when it is the last visible thing in
            /// its paragraph.
            /// </summary>
            public override bool CanPlaceAfter
                => EndsParagraph;
        }

        private sealed record PageBreakBefore(
            ParagraphSide Side,
            XElement Paragraph,
            XElement Property) : PageBreak(Side, Paragraph)
        {
            public override void Neutralise()
                => Property.Remove();
        }

        private sealed record SectionStart(
            ParagraphSide Side,
            XElement Paragraph,
            XElement NextSectPr,
            bool Neutralisable) : PageBreak(Side, Paragraph)
        {
            public override bool CanNeutralise
                => Neutralisable;

            /// <summary>
            /// Writes a continuous w:type into the sectPr, replacing any existing type and keeping
            /// schema element order.
            /// </summary>
            public override void Neutralise()
                => NextSectPr.InsertOrReplaceInWmlOrder(
                    new XElement(XNames.W.type, new XAttribute(XNames.W.val, "continuous")),
                    XNames.W.CT_SectPr);

            /// <summary>
            /// A section break closes its paragraph, so anything placed after that paragraph
            /// follows the break.
            /// </summary>
            public override bool CanPlaceAfter
                => true;
        }
    }
}
