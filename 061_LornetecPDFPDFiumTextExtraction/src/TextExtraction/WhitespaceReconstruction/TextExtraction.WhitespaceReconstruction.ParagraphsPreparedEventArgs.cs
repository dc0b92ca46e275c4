/*
 * Event data holding prepared paragraphs. The constructor takes an array and exposes it through
 * IReadOnlyList, and the array is kept by reference rather than copied.
 */
namespace Lornetec.PDF.PDFiumTextExtraction.TextExtraction.WhitespaceReconstruction
{
    using System;
    using System.Collections.Generic;

    public class ParagraphsPreparedEventArgs : EventArgs
    {
        private readonly IReadOnlyList<Paragraph> _paragraphs;

        public IReadOnlyList<Paragraph> Paragraphs
        {
            get
            {
                return this._paragraphs;
            }
        }

        public ParagraphsPreparedEventArgs(Paragraph[] paragraphs)
        {
            this._paragraphs = paragraphs;
        }
    }
}
