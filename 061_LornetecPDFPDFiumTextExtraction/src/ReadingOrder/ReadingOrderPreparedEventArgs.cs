/*
 * Payload that pairs a computed AugmentedReadingOrder with the ReadingOrderBound list it was
 * derived from, so handlers get both together.
 */
using System;
using System.Collections.Generic;

namespace Lornetec.PDF.PDFiumTextExtraction.ReadingOrder
{
    public class ReadingOrderPreparedEventArgs : EventArgs
    {
        private readonly AugmentedReadingOrder _resultingReadingOrder;
        /// <summary>
        /// The wrapper builds its block rectangles from a bounds list in this same order.
        /// </summary>
        private readonly IReadOnlyList<ReadingOrderBound> _bounds;
        public AugmentedReadingOrder ResultingReadingOrder => _resultingReadingOrder;
        public IReadOnlyList<ReadingOrderBound> Bounds => _bounds;

        public ReadingOrderPreparedEventArgs(AugmentedReadingOrder resultingReadingOrder, IReadOnlyList<ReadingOrderBound> bounds)
        {
            _resultingReadingOrder = resultingReadingOrder;
            _bounds = bounds;
        }
    }
}
