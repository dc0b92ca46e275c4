/*
 * Holds a page index and characters grouped as a sequence of sequences, both set once by the
 * constructor and exposed only through getters.
 */
namespace Lornetec.PDF.PDFiumTextExtraction.TextExtraction.WhitespaceReconstruction
{
    using System;
    using System.Collections.Generic;
    using Lornetec.PDF.PDFium;

    public class FinalCharsPreparedEventArgs : EventArgs
    {
        /// <summary>
        /// The reference passed to the constructor is stored as is, so a lazily evaluated sequence
        /// is re-run by every reader that enumerates it.
        /// </summary>
        private readonly IEnumerable<IEnumerable<PDFiumDocument.TextCharacter>> _textCharacters;

        private readonly int _pageIndex;

        public IEnumerable<IEnumerable<PDFiumDocument.TextCharacter>> TextCharacters
        {
            get
            {
                return this._textCharacters;
            }
        }

        public int PageIndex
        {
            get
            {
                return this._pageIndex;
            }
        }

        public FinalCharsPreparedEventArgs(int pageIndex, IEnumerable<IEnumerable<PDFiumDocument.TextCharacter>> textCharacters)
        {
            this._pageIndex = pageIndex;
            this._textCharacters = textCharacters;
        }
    }
}
