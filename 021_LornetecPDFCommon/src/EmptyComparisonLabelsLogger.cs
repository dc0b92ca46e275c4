/*
 * IComparisonLabelsLogger that discards every label; PdfCommonModule registers it as the
 * implementation.
 */
using JetBrains.Annotations;

namespace Lornetec.PDF.Common
{
    [PublicAPI]
    public class EmptyComparisonLabelsLogger : IComparisonLabelsLogger
    {
        public void LogComparisonLabel(string comparisonId, string label)
        {
            // do nothing
        }
    }
}
