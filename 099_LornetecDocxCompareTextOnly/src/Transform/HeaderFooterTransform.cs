/*
 * Copies each page's header and footer content into the document body as ordinary paragraphs, then
 * empties every section's header/footer collection. Page layout maps each section's page range to
 * resolved headers and footers, keyed by page index. Headers go before the first body node that
 * starts on a page, and footers go after the last body node that ends on a page. Each page's entry
 * is removed once used, so a page is inlined at most once per pass, and clearing follows both
 * passes that clone out of those nodes.
 */
using Aspose.Words;
using Aspose.Words.Layout;
using Lornetec.Utilities.NetStandard.Collections;
using Lornetec.Utilities.NetStandard.Extensions;
using System.Collections.Generic;
using System.Linq;

namespace Lornetec.Docx.Compare.TextOnly.Transform
{
    /// <summary>
    /// Transform document by inlining header/footer content as block paragraphs and clearing out the HeadersFooters nodes so they're not rendered.
    /// </summary>
    public static class HeaderFooterTransform
    {        
        public static void InlineHeadersAndFooters(Document doc)
        {
            // Page indices come from the current layout, so the document's layout must already be
            // built, as TextOnlyTransformer does with UpdatePageLayout before calling this.
            var layoutCollector = new LayoutCollector(doc);

            var (pageHeaders, pageFooters) = GetHeadersAndFooters(doc, layoutCollector);
            
            var allSections = doc.Sections.Cast<Section>().ToList();
            // The node list is taken before any insertion, so the inlined paragraphs are never
            // visited themselves; only direct children of each body are listed.
            var allBodyNodes = allSections.SelectMany(s => s.Body.GetChildNodes(NodeType.Any, false)).ToList();

            InlineHeaders(allBodyNodes, pageHeaders, layoutCollector);
            InlineFooters(allBodyNodes, pageFooters, layoutCollector);

            foreach (var section in allSections)
            {
                section.HeadersFooters.Clear();
            }
        }
        
        private static (DefaultDictionary<int, List<HeaderFooter>> PageHeaders, DefaultDictionary<int, List<HeaderFooter>> PageFooters) GetHeadersAndFooters(
            Document doc, LayoutCollector layoutCollector)
        {
            var pageHeaders = new DefaultDictionary<int, List<HeaderFooter>>();
            var pageFooters = new DefaultDictionary<int, List<HeaderFooter>>();
            
            foreach (var section in doc.Sections.Cast<Section>())
            {
                var headersFooters = section.HeadersFooters;
                // A section without a HeadersFooters collection adds no pages to either map, so its
                // pages get nothing inlined.
                if (headersFooters == null)
                {
                    continue;
                }

                var startPageIndex = layoutCollector.GetStartPageIndex(section);
                var endPageIndex = layoutCollector.GetEndPageIndex(section);
                    
                // The range is inclusive, and a page shared by two sections collects entries from
                // both, which is how a list can reach two items.
                for (var pageIndex = startPageIndex; pageIndex <= endPageIndex; pageIndex++)
                {
                    var pageHeader = HeaderFooterResolver.ResolvePageHeader(section, pageIndex, startPageIndex);
                    if (pageHeader != null)
                    {
                        pageHeaders[pageIndex].Add(pageHeader);
                    }
                    
                    var pageFooter = HeaderFooterResolver.ResolvePageFooter(section, pageIndex, startPageIndex);
                    if (pageFooter != null)
                    {
                        pageFooters[pageIndex].Add(pageFooter);
                    }
                }
            }

            return (pageHeaders, pageFooters);
        }

        private static void InlineHeaders(List<Node> bodyNodes, DefaultDictionary<int, List<HeaderFooter>> pageHeaders, LayoutCollector layoutCollector)
        {
            foreach (var node in bodyNodes)
            {
                // A node spanning several pages counts only for the page it starts on.
                var pageIndex = layoutCollector.GetStartPageIndex(node);
                    
                if (pageHeaders.TryGetValue(pageIndex, out var headers))
                {
                    // When two sections share a page, the second entry, from the later section,
                    // wins: if section 1 ends and section 2 starts on page 5, the map holds [h1,
                    // h2] for that page and h2 is inlined.
                    var headerToInline = headers.Count >= 2 ? headers[1] : headers[0];
                    foreach (var paragraph in headerToInline.Paragraphs.Cast<Paragraph>())
                    {
                        node.ParentNode.InsertBefore(paragraph.Clone(true), node);
                    }

                    // Dropping the page means later nodes on it skip the lookup, so the header
                    // lands only before the first node of that page.
                    pageHeaders.Remove(pageIndex);
                }
            }
        }

        private static void InlineFooters(List<Node> bodyNodes, DefaultDictionary<int, List<HeaderFooter>> pageFooters, LayoutCollector layoutCollector)
        {
            // Walking backwards makes the first node met for each page the last one ending on it,
            // so the footer lands after that node.
            foreach (var node in bodyNodes.EnumerateReversed())
            {
                var pageIndex = layoutCollector.GetEndPageIndex(node);
                    
                if (pageFooters.TryGetValue(pageIndex, out var footers))
                {
                    var footerToInline = footers.Count >= 2 ? footers[1] : footers[0];
                    Node insertAfterNode = node;
                    foreach (var paragraph in footerToInline.Paragraphs.Cast<Paragraph>())
                    {
                        // Each InsertAfter targets the previously inserted paragraph, so paragraphs
                        // keep their order: A, B, C stay A, B, C.
                        insertAfterNode = node.ParentNode.InsertAfter(paragraph.Clone(true), insertAfterNode);
                    }

                    pageFooters.Remove(pageIndex);
                }
            }
        }
    }
}
