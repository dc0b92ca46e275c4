using Lornetec.Dms.InputFile;
using System.Collections.Generic;

namespace Lornetec.CompareTool.Services.SmartFileOrdering
{
    /// <summary>
    /// Result from smart file ordering AI service
    /// </summary>
    public record SmartOrderingResult
    {
        /// <summary>
        /// Files ordered by the AI service
        /// </summary>
        public IList<IInputFile> OrderedFiles { get; init; } = new List<IInputFile>();

        /// <inheritdoc cref="ExplicitOrderingResult"/>
        public ExplicitOrderingResult? ExplicitOrdering { get; init; }

        /// <summary>
        /// Confidence score between 0.0 and 1.0
        /// </summary>
        public double ConfidenceScore { get; init; }

        /// <summary>
        /// Whether the order was modified from the original
        /// </summary>
        public bool WasReordered { get; init; }

        /// <summary>
        /// AI's reasoning for the ordering decision
        /// </summary>
        public string ReasoningExplanation { get; init; } = string.Empty;
    }
}
