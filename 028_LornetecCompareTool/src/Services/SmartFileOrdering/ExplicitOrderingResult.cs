using Lornetec.Dms.InputFile;

namespace Lornetec.CompareTool.Services.SmartFileOrdering
{
    /// <summary>
    /// Details about explicit ordering found in source file content
    /// </summary>
    public record ExplicitOrderingResult
    {
        /// <summary>
        /// File containing the ordering instruction, i.e. "This draft supercedes the version dated {date}"
        /// </summary>
        public IInputFile? OlderFile { get; init; }

        /// <summary>
        /// File referenced by the ordering instruction
        /// </summary>
        public IInputFile? NewerFile { get; init; }

        /// <summary>
        /// Confidence level (0.0 to 1.0) that the ordering instruction should be followed
        /// </summary>
        public double ConfidenceScore { get; init; }

        /// <summary>
        /// Explanation of why the ordering instruction was followed
        /// </summary>
        public string Reasoning { get; init; } = string.Empty;
    }
}
