/*
 * Holds the result of splitting a page's fragments into header, footer and body lists, with
 * optional rectangles for the header and footer areas. The constructor stores the given references
 * unchanged. Both regions default to null when omitted, so readers of HeaderRegion and
 * FooterRegion must allow for null.
 */
using Lornetec.PDF.Common.Primitives;
using System.Collections.Generic;
using Lornetec.PDF.PDFiumTextExtraction.Fragments;

namespace Lornetec.PDF.PDFiumTextExtraction
{
    public class PageHeaderFooterClassification
    {
        private readonly IReadOnlyList<Fragment> Headerz;
        private readonly IReadOnlyList<Fragment> Footerz;
        private readonly IReadOnlyList<Fragment> Bodyz;

        private readonly Rectangle headerRegion;
        private readonly Rectangle footerRegion;

        public IReadOnlyList<Fragment> Header => Headerz;
        public IReadOnlyList<Fragment> Footer => Footerz;
        public IReadOnlyList<Fragment> Body => Bodyz;

        public Rectangle HeaderRegion => headerRegion;
        public Rectangle FooterRegion => footerRegion;

        public PageHeaderFooterClassification(
            IReadOnlyList<Fragment> header,
            IReadOnlyList<Fragment> footer,
            IReadOnlyList<Fragment> body,
            Rectangle headerRegion = null,
            Rectangle footerRegion = null)
        {
            this.Headerz = header;
            this.Footerz = footer;
            this.Bodyz = body;
            this.headerRegion = headerRegion;
            this.footerRegion = footerRegion;
        }

    }
}
