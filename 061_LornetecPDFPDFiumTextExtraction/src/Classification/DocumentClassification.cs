/*
 * Holds the result of sorting a document's text into body, header, footer and watermark lines,
 * plus header and footer rectangles, as fixed snapshots. Each inner list is one line of fragments.
 * The constructor accepts any sequences and stores array copies, which the read-only properties
 * hand out unchanged.
 */
using Lornetec.PDF.Common.Primitives;
using Lornetec.PDF.PDFiumTextExtraction.Fragments;
using System.Collections.Generic;
using System.Linq;

namespace Lornetec.PDF.PDFiumTextExtraction.Classification
{
    public class DocumentClassification
    {
        private readonly IReadOnlyList<IReadOnlyList<Fragment>> _body;
        private readonly IReadOnlyList<IReadOnlyList<Fragment>> _headerLines;
        private readonly IReadOnlyList<IReadOnlyList<Fragment>> _footerLines;
        private readonly IReadOnlyList<Rectangle> _headerRegions;
        private readonly IReadOnlyList<Rectangle> _footerRegions;
        private readonly IReadOnlyList<IReadOnlyList<Fragment>> _watermark;

        public IReadOnlyList<IReadOnlyList<Fragment>> Body => _body;
        public IReadOnlyList<IReadOnlyList<Fragment>> Header => _headerLines;
        public IReadOnlyList<IReadOnlyList<Fragment>> Footer => _footerLines;
        public IReadOnlyList<Rectangle> HeaderRegions => _headerRegions;
        public IReadOnlyList<Rectangle> FooterRegions => _footerRegions;
        public IReadOnlyList<IReadOnlyList<Fragment>> Watermark => _watermark;


        public DocumentClassification(IEnumerable<IReadOnlyList<Fragment>> body,
            IEnumerable<IReadOnlyList<Fragment>> pageHeaderLineFragments, IEnumerable<IReadOnlyList<Fragment>> pageFooterLineFragments,
            IEnumerable<Rectangle> headerRegions, IEnumerable<Rectangle> footerRegions,
            IEnumerable<IReadOnlyList<Fragment>> pageWatermarkLineFragments)
        {
            // ToArray enumerates each sequence once and copies it, so later changes to the
            // caller's collections do not reach this object; a null argument throws
            // ArgumentNullException here.
            _body = body.ToArray();
            _headerLines = pageHeaderLineFragments.ToArray();
            _footerLines = pageFooterLineFragments.ToArray();
            _headerRegions = headerRegions.ToArray();
            _footerRegions = footerRegions.ToArray();
            _watermark = pageWatermarkLineFragments.ToArray();
        }

        /// <summary>
        /// Builds a new instance with six zero-length lists on every access, so no two callers
        /// share one object.
        /// </summary>
        public static DocumentClassification Empty => new DocumentClassification(
            Enumerable.Empty<IReadOnlyList<Fragment>>(), Enumerable.Empty<IReadOnlyList<Fragment>>(), Enumerable.Empty<IReadOnlyList<Fragment>>(),
            Enumerable.Empty<Rectangle>(), Enumerable.Empty<Rectangle>(), Enumerable.Empty<IReadOnlyList<Fragment>>());
    }
}
