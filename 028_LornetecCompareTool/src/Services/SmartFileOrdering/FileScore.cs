using Lornetec.Dms.InputFile;
using System;
using System.Collections.Generic;

namespace Lornetec.CompareTool.Services.SmartFileOrdering
{
    /// <summary>
    /// Represents a scored file with rationale
    /// </summary>
    internal record FileScore
    {
        /// <summary>
        /// The file being scored
        /// </summary>
        public IInputFile File { get; init; } = null!;

        /// <summary>
        /// Score between 0.0 and 1.0
        /// </summary>
        public double Score { get; init; }

        /// <summary>
        /// Factors that contributed to the score
        /// </summary>
        public List<string> Factors { get; init; } = new();

        /// <summary>
        /// Extracted date from file content
        /// </summary>
        public DateTime? ExtractedDate { get; init; }

        /// <summary>
        /// Extracted version information
        /// </summary>
        public VersionInfo? ExtractedVersion { get; init; }
    }
}
