/*
 * Accepts the tracked changes in the leading part of an HTML document body, where reply headers
 * and an external-sender banner sit ahead of the quoted text. The body is flattened once into a
 * document-order list, and every helper works on indexes into that same list. BannerRegion finds
 * where the leading redlined run ends. The outermost reply headers inside it set an edit area,
 * which is widened past invisible blocks and a following banner. Each revisable element up to the
 * smaller of the two limits is accepted in place.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Html.Model;
using Lornetec.Html.Model.Elements;

namespace Lornetec.Html.Compare.AcceptReject
{
    internal static class LeadingReplyAcceptor
    {
        /// <summary>
        /// Returns the number of outermost reply headers whose changes were accepted, or 0 when the
        /// document has no leading redline or no header inside it.
        /// </summary>
        public static int Accept(HtmlDocument document)
        {
            // The list is a snapshot, so removing elements later does not shift indexes.
            // Descendants of a removed element are still listed, which is why the kept set is
            // needed below.
            List<HtmlElement> elements = document.Body.Descendants().ToList();
            int bannerEnd = BannerRegion(elements);
            if (bannerEnd < 0)
            {
                return 0;
            }

            List<int> headers = Enumerable.Range(0, bannerEnd + 1)
                .Where(index => ReplyHeader.Is(elements, index)).ToList();
            // Drops headers nested in an earlier header's subtree. For example, with headers at 3
            // (subtree ending at 9) and 5, only 3 remains, because 5 lies inside 3's subtree.
            List<int> finalHeaders = headers
                .Where(header => headers.All(outer => outer >= header || header > BodyBlocks.SubtreeEnd(elements, outer)))
                .ToList();
            if (finalHeaders.Count == 0)
            {
                return 0;
            }

            int editArea = QuoteStart(elements, BodyBlocks.SubtreeEnd(elements, finalHeaders[finalHeaders.Count - 1]));
            // A banner right after the edit area, either bare or wrapped in divs, is taken into
            // the edit area together with the invisible blocks after it.
            int background = BannerWrapper(elements, editArea);
            if (background >= 0)
            {
                editArea = QuoteStart(elements, BodyBlocks.SubtreeEnd(elements, background));
            }

            // Acceptance never passes the end of the leading redline run, even when the edit area
            // reaches further.
            int end = System.Math.Min(editArea, bannerEnd);
            HashSet<HtmlElement> kept = new HashSet<HtmlElement>();
            for (int index = 0; index <= end; index++)
            {
                // Elements in kept belong to a deleted container that was already removed whole,
                // or to a cell whose deletion is not carried out, so they are skipped.
                if (elements[index] is not IRevisable element || kept.Contains(elements[index]))
                {
                    continue;
                }

                Accept(elements, index, end, element, kept);
            }

            return finalHeaders.Count;
        }

        private static void Accept(
            List<HtmlElement> elements,
            int index,
            int end,
            IRevisable element,
            HashSet<HtmlElement> kept)
        {
            // Tells whether the element's whole subtree lies within the accepted range. Partly
            // covered tables, rows and containers are handled differently.
            bool whole = BodyBlocks.SubtreeEnd(elements, index) <= end;
            switch (element.ChangeType)
            {
                case ChangeType.None:
                    break;
                case ChangeType.Inserted:
                case ChangeType.InsertedRow:
                    // An inserted table, row or cell is accepted only when it lies wholly in
                    // range; any other inserted element is always accepted.
                    if (!(element is HtmlTableCell || element is HtmlTableRow || element is HtmlTable) || whole)
                    {
                        element.SetMatched();
                        if (element is HtmlParagraph paragraph)
                        {
                            // Copying the current list state into the previous one makes an
                            // accepted paragraph show no list change.
                            paragraph.PreviousListMarker = paragraph.ListMarker;
                            paragraph.PreviousListId = paragraph.ListId;
                        }
                    }

                    break;
                case ChangeType.Deleted:
                case ChangeType.DeletedRow:
                    if (element is HtmlTableCell cell)
                    {
                        // A deleted cell is never removed by itself. When its table is not
                        // deleted, its contents are skipped, so the table grid stays intact.
                        HtmlTable table = cell.Ancestors<HtmlTable>().FirstOrDefault();
                        if (table == null || !IsDeletion(table.ChangeType))
                        {
                            kept.UnionWith(cell.Descendants());
                        }

                        break;
                    }

                    if (elements[index] is HtmlContainer container)
                    {
                        // A deleted container is removed only when it lies wholly in range and
                        // every revisable element inside it is also deleted. Otherwise it stays,
                        // and its children are handled one by one later in the loop.
                        if (!whole ||
                            !container.Descendants<IRevisable>().All(inside => IsDeletion(inside.ChangeType)))
                        {
                            break;
                        }

                        kept.UnionWith(container.Descendants());
                    }

                    elements[index].Remove();
                    break;
            }
        }

        private static bool IsDeletion(ChangeType change) =>
            change == ChangeType.Deleted || change == ChangeType.DeletedRow;

        /// <summary>
        /// Scans in document order and extends the end over redlined text and invisible changed
        /// paragraphs. It stops at the first visible unchanged text.
        /// </summary>
        private static int BannerRegion(List<HtmlElement> elements)
        {
            int end = -1;
            for (int index = 0; index < elements.Count; index++)
            {
                // A banner holding no redlined text is jumped over whole, but only before any
                // redline has been found.
                if (end < 0 && ExternalSenderBanner.Is(elements, index))
                {
                    bool redlined = BodyBlocks.Inside(elements, index).OfType<HtmlTextElement>().Any(RedlineText);
                    if (!redlined)
                    {
                        index = BodyBlocks.SubtreeEnd(elements, index);
                        continue;
                    }
                }

                switch (elements[index])
                {
                    case HtmlTextElement text:
                        bool redline = RedlineText(text);
                        if (!BodyBlocks.IsBlank(text.Value) && !redline)
                        {
                            // Returns -1 here when visible unchanged text comes before any
                            // redline.
                            return end;
                        }

                        if (redline)
                        {
                            end = System.Math.Max(end, index);
                        }

                        break;
                    case HtmlParagraph paragraph when paragraph.ChangeType != ChangeType.None:
                        if (BodyBlocks.IsInvisible(elements, index))
                        {
                            end = System.Math.Max(end, BodyBlocks.SubtreeEnd(elements, index));
                        }

                        break;
                }
            }

            // Reached when the body has no visible unchanged text at all, so there is no quoted
            // part and nothing is accepted.
            return -1;
        }

        /// <summary>
        /// Text counts as redlined when it has its own change or sits inside any changed revisable
        /// ancestor.
        /// </summary>
        private static bool RedlineText(HtmlTextElement element) =>
            element.ChangeType != ChangeType.None
            || element.Ancestors().OfType<IRevisable>().Any(container => container.ChangeType != ChangeType.None);

        /// <summary>
        /// Moves past the invisible blocks that follow. For example, from 10, if 11 is invisible
        /// with subtree ending at 13 and 14 is visible, it returns 13.
        /// </summary>
        private static int QuoteStart(List<HtmlElement> elements, int index)
        {
            while (index + 1 < elements.Count && BodyBlocks.IsInvisible(elements, index + 1))
            {
                index = BodyBlocks.SubtreeEnd(elements, index + 1);
            }

            return index;
        }

        private static int BannerWrapper(List<HtmlElement> elements, int index)
        {
            return index + 1 >= elements.Count ? -1 : Banner(elements, index + 1);
        }

        /// <summary>
        /// Follows a chain of divs through each div's first visible child. It returns the banner's
        /// index, or -1 when the chain reaches a non-div that is not a banner.
        /// </summary>
        private static int Banner(List<HtmlElement> elements, int index)
        {
            if (ExternalSenderBanner.Is(elements, index))
            {
                return index;
            }

            if (BodyBlocks.TagOf(elements[index]) != "div")
            {
                return -1;
            }

            int child = BodyBlocks.Children(elements, index)
                .FirstOrDefault(child => !BodyBlocks.IsInvisible(elements, child), -1);
            return child < 0 ? -1 : Banner(elements, child);
        }
    }
}
