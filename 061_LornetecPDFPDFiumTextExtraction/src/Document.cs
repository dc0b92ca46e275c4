using System.Collections.Generic;
using System.Linq;

using static Lornetec.PDF.PDFium.PDFiumDocument;

using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.PDF.PDFiumTextExtraction
{
    /// <summary>
    /// Structure that represents extracted paragraphs from a given PDF document.
    /// </summary>
    public class Document
    {
        /// <summary>
        /// Pages are expected in order, with each page's PageIndex equal to its position in the
        /// array.
        /// </summary>
        private readonly Page[] Pagez;
        private readonly IReadOnlyList<TextElement> BodyTextElementsz;
        private readonly IReadOnlyList<LabeledTextElement> LabeledBodyTextElementsz;

        /// <summary>
        /// Creates an instance of the <see cref="Document"/> class.
        /// </summary>
        /// <param name="pages">Pages extracted from a given PDF.</param>
        public Document(Page[] pages)
        {
            Pagez = pages;
            Assert.That(Pages.Select((page, pageIndex) => page.PageIndex == pageIndex).All(), "Given pages have invalid series of indices.");

            // Body elements of all pages joined into one list, with Page.PageSeparator placed only
            // between pages.
            BodyTextElementsz = Pages.ViewSelection(page => page.BodyText.TextElements).ViewJoined(Page.PageSeparator);
            // Each page's labelled separator is appended after its elements, so the last page also
            // gets one; it is removed below to match the unlabelled list.
            var lbls = Pages.ViewSelection(page => page.BodyText.LabeledTextElements.ViewConcatenation(page.LabeledPageSeparator)).ViewConcatenation().ToList();
            // With no pages the list is empty and there is no separator to remove.
            if (lbls.Any())
            {
                lbls.RemoveAt(lbls.Count - 1); // Note above list was already materialized by LINQ.
            }

            LabeledBodyTextElementsz = lbls;
        }

        public Page[] Pages => Pagez;
        public IReadOnlyList<TextElement> BodyTextElements => BodyTextElementsz;
        public IReadOnlyList<LabeledTextElement> LabeledBodyTextElements => LabeledBodyTextElementsz;
    }
}
