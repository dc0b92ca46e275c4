/*
 * Works out the reading order of one page's text blocks by building a ReadingOrderHelper over the
 * given bounds and picking one of three strategies. Pages with more than 500 blocks keep rendering
 * order. Otherwise the greedy solution is used when matching is disabled. If not, Solve() runs,
 * and the greedy solution is the fallback if it throws AssertionFailedException. The returned
 * order joins the helper's present blocks, its non-text interleaved blocks and its absent blocks,
 * and each step carries penalties from the helper. The ReadingOrderPenaltiesPrepared handlers are
 * handed to the helper rather than raised here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.PDF.Common.Primitives;
using Lornetec.PDF.PDFiumTextExtraction.ReadingOrder.Metrics;
using log4net;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.PDF.PDFiumTextExtraction.ReadingOrder
{
    public class ReadingOrderHelperWrapper
    {
        private readonly ReadingOrderDistanceMetricBuilder _readingOrderDistanceMetricBuilder;
        private readonly ReadingOrderParameters _readingOrderParameters;
        private readonly TextExtractionConfig _textExtractionConfig;
        public event EventHandler<ReadingOrderPenaltiesPreparedEventArgs> ReadingOrderPenaltiesPrepared;
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ReadingOrderHelperWrapper));

        public ReadingOrderHelperWrapper(ReadingOrderDistanceMetricBuilder readingOrderDistanceMetricBuilder,
            ReadingOrderParameters readingOrderParameters, TextExtractionConfig textExtractionConfig)
        {
            _readingOrderDistanceMetricBuilder = readingOrderDistanceMetricBuilder;
            _readingOrderParameters = readingOrderParameters;
            _textExtractionConfig = textExtractionConfig;
        }

        /// <summary>
        /// Block rectangles are projected from boundsWithText in the same order, so the helper sees
        /// both lists aligned position by position.
        /// </summary>
        public AugmentedReadingOrder IdentifyReadingOrderWithGreedAndMatching(ReadingOrderPageInformation pageInformation,
            IReadOnlyList<ReadingOrderBound> boundsWithText, bool disableMatching = false)
        {
            var blockRectangles = boundsWithText.Select(x => x.Rectangle).ToArray();
            var readingOrderHelper = new ReadingOrderHelper(_readingOrderDistanceMetricBuilder,
                _readingOrderParameters, pageInformation, blockRectangles, boundsWithText, _textExtractionConfig,
                ReadingOrderPenaltiesPrepared);
            // The message is built before branching but is used only when Solve() fails.
            var messageToAppend = $"Exception occured during Solve() on page #{pageInformation.PageIndex + 1} of #{pageInformation.Side} document";
            // At 501 blocks or more no solving is attempted, even if matching is enabled.
            if (blockRectangles.Length > 500)
            {
                Logger.Warn($"Too many blocks on page #{pageInformation.PageIndex + 1} of #{pageInformation.Side} -- just using rendering order");
                readingOrderHelper.UseRenderingOrder();
            }
            else if (disableMatching)
            {
                readingOrderHelper.UseGreedySolution();
            }
            else
            {
                try
                {
                    readingOrderHelper.Solve();
                }
                catch (AssertionFailedException exception)
                {
                    Logger.Warn(messageToAppend, exception);
                    readingOrderHelper.UseGreedySolution();
                }
            }

            var finalReadingOrder = new List<int>(readingOrderHelper.PresentBlocks);
            finalReadingOrder.AddRange(readingOrderHelper.NonTextInterleavedBlocks);
            // Absent blocks go last and in reversed order, after every present and interleaved
            // block.
            finalReadingOrder.AddRange(readingOrderHelper.AbsentBlocks.EnumerateReversed());
            // Penalties are computed over the full final sequence, absent blocks included, so they
            // line up with the order that is returned.
            var fineGrainedPenalties = finalReadingOrder
                .SelectWithPrevious(readingOrderHelper.ComputePenaltiesBetween).ToList();

            return new AugmentedReadingOrder(finalReadingOrder, fineGrainedPenalties);
        }
    }
}
