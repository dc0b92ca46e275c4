/*
 * Factory methods for IncomingComparisonContext in common cases. Every method leaves comparisonId
 * and accountId null, so ComparisonContext.Set generates an identifier for each comparison built
 * here.
 */
using System.Threading;
using Lornetec.Utilities.NetStandard;

namespace Lornetec.PDF.Common
{
    public static class IncomingComparisonContextBuilder
    {
        /// <summary>
        /// use this method to construct incoming contexts from file paths only
        /// </summary>
        public static IncomingComparisonContext ForFiles(string leftFilePath, string rightFilePath)
        {
            // Builder defaults turn bullet points and output V2 on and the rest off. The resolver
            // may still change them against the configuration.
            return ForFiles(leftFilePath, rightFilePath, new ComparisonAlgoParamsBuilder().Defaults().Build());
        }

        /// <summary>
        /// use this method to construct incoming contexts from file paths and ComparisonAlgoParams object
        /// </summary>
        public static IncomingComparisonContext ForFiles(string leftFilePath, string rightFilePath, ComparisonAlgoParams cap)
        {
            // Raw texts are null and the token is CancellationToken.None, so this comparison
            // cannot be cancelled and has no pre-extracted text.
            return new IncomingComparisonContext(null, null, cap, leftFilePath, rightFilePath, null, null, CancellationToken.None);
        }

        /// <summary>
        /// The default token parameter equals CancellationToken.None. Pass a real token to make
        /// CheckForCancellation effective.
        /// </summary>
        public static IncomingComparisonContext ForDesktopComparison(string leftFilePath, string rightFilePath, ComparisonAlgoParams algoParams, CancellationToken cancellationToken = new CancellationToken())
        {
            return new IncomingComparisonContext(
                comparisonId: null,
                accountId: null,
                algoParams,
                leftFilePath,
                rightFilePath,
                rawTextLeft: null,
                rawTextRight: null,
                cancellationToken);
        }

        /// <summary>
        /// A null txtComparisonContext is accepted: the null-conditional reads pass null raw texts.
        /// </summary>
        public static IncomingComparisonContext ForDesktopComparison(string leftFilePath, string rightFilePath, ComparisonAlgoParams algoParams, TxtComparisonContext txtComparisonContext, CancellationToken cancellationToken = new CancellationToken())
        {
            return new IncomingComparisonContext(
                comparisonId: null,
                accountId: null,
                algoParams,
                leftFilePath,
                rightFilePath,
                rawTextLeft: txtComparisonContext?.LeftText,
                rawTextRight: txtComparisonContext?.RightText,
                cancellationToken);
        }
    }
}
