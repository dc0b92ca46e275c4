/*
 * Holds fixed page counts and byte sizes for both sides of a finished comparison;
 * ComparisonSucceeded attaches it, and CelerySuccessfulKwargs reads each value into the left and
 * right page-count and size entries.
 */
namespace Lornetec.CompareMessaging.Messages
{
    public class ComparisonCompletionMetrics
    {
        public int LeftPageCount { get; }
        public int RightPageCount { get; }
        /// <summary>
        /// Sizes are long while page counts are int; the values are stored without range checks.
        /// </summary>
        public long LeftOriginalDocumentSize { get; }
        public long RightOriginalDocumentSize { get; }
        public long LeftHighlightedDocumentSize { get; }
        public long RightHighlightedDocumentSize { get; }

        public ComparisonCompletionMetrics(
            int leftPageCount,
            int rightPageCount,
            long leftOriginalDocumentSize,
            long rightOriginalDocumentSize,
            long leftHighlightedDocumentSize,
            long rightHighlightedDocumentSize)
        {
            LeftPageCount = leftPageCount;
            RightPageCount = rightPageCount;
            LeftOriginalDocumentSize = leftOriginalDocumentSize;
            RightOriginalDocumentSize = rightOriginalDocumentSize;
            LeftHighlightedDocumentSize = leftHighlightedDocumentSize;
            RightHighlightedDocumentSize = rightHighlightedDocumentSize;
        }
    }
}
