/*
 * Event payload that carries a ReadingOrderPageInformation, exposed read-only through
 * ReadingOrderInput.
 */
using System;

namespace Lornetec.PDF.PDFiumTextExtraction.ReadingOrder
{
    public class ReadingOrderInputPreparedEventArgs : EventArgs
    {
        private readonly ReadingOrderPageInformation _readingOrderInput;

        public ReadingOrderPageInformation ReadingOrderInput => _readingOrderInput;

        public ReadingOrderInputPreparedEventArgs(ReadingOrderPageInformation readingOrderInput)
        {
            _readingOrderInput = readingOrderInput;
        }
    }
}
