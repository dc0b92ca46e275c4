/*
 * Payload for the ReadingOrderPenaltiesPrepared event that carries a page index and a list of
 * PenaltiesSummary entries. The wrapper forwards the event's handlers to ReadingOrderHelper.
 */
using System;
using System.Collections.Generic;

namespace Lornetec.PDF.PDFiumTextExtraction.ReadingOrder
{
    public class ReadingOrderPenaltiesPreparedEventArgs : EventArgs
    {
        private readonly int _pageindex;
        private readonly IReadOnlyList<PenaltiesSummary> _readingOrderPenalties;

        public int Pageindex => _pageindex;
        public IReadOnlyList<PenaltiesSummary> ReadingOrderPenalties => _readingOrderPenalties;

        public ReadingOrderPenaltiesPreparedEventArgs(int pageindex, IReadOnlyList<PenaltiesSummary> readingOrderPenalties)
        {
            _pageindex = pageindex;
            _readingOrderPenalties = readingOrderPenalties;
        }
    }
}
