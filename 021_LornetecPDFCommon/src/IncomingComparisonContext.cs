/*
 * Immutable description of a comparison request as it arrives. ComparisonContext.Set reads the
 * identifier, parameters, raw texts and token from it. A null identifier makes the context
 * generate a new one. The account and file paths are carried but not read there.
 */
using System.Threading;
using JetBrains.Annotations;

namespace Lornetec.PDF.Common
{
    [PublicAPI]
    public class IncomingComparisonContext
    {
        public string ComparisonId { get; }
        public string AccountId { get; }
        public ComparisonAlgoParams AlgoConfig { get; }
        public CancellationToken CancellationToken { get; }
        public string LeftFilePath { get; }
        public string RightFilePath { get; }
        public string RawTextLeft { get; }
        public string RawTextRight { get; }

        public IncomingComparisonContext(string comparisonId, string accountId, ComparisonAlgoParams algoConfig, string leftFilePath, string rightFilePath, string rawTextLeft, string rawTextRight, CancellationToken cancellationToken)
        {
            this.ComparisonId = comparisonId;
            AccountId = accountId;
            this.AlgoConfig = algoConfig;
            this.CancellationToken = cancellationToken;
            this.LeftFilePath = leftFilePath;
            this.RightFilePath = rightFilePath;
            this.RawTextLeft = rawTextLeft;
            this.RawTextRight = rawTextRight;
        }
    }
}
