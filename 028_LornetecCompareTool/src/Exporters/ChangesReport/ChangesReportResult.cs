/*
 * Immutable record describing a generated changes report: where its content lives, its page count
 * and byte size, and when it was generated.
 */
using System;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareTool.Exporters.ChangesReport
{
    /// <summary>
    /// Response part for ChangesReportController.
    /// </summary>
    public record ChangesReportResult
    {
        public FilePath ContentPath { get; init; } = new FilePath("");
        public int PageCount { get; init; }
        public long Bytes { get; init; }
        /// <summary>
        /// Defaults to the UTC time when the record is created, unless an initializer sets it.
        /// </summary>
        public DateTime GeneratedAt { get; init; } = DateTime.UtcNow;
    }
}
