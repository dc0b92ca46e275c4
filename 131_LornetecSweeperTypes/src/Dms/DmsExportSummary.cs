using System.Linq;

namespace Lornetec.Sweeper.Types.Dms
{
    /// <summary>
    /// A summary with both arrays empty reports neither partial success nor complete failure.
    /// </summary>
    public readonly record struct DmsExportSummary(
        ExportedDocument[] Results,
        FailedExport[] Failed)
    {
        /// <summary>
        /// Gets a value indicating whether the export has partially succeeded —
        /// at least one file was exported and at least one failed.
        /// </summary>
        public bool PartialSuccess => Results.Length > 0 && Failed.Length > 0;

        /// <summary>
        /// Gets a value indicating whether the export completely failed —
        /// no files were exported and at least one failed.
        /// </summary>
        public bool CompleteFailure => Results.Length == 0 && Failed.Length > 0;

        /// <summary>
        /// Gets a value indicating whether the export was a stopped by the user.
        /// </summary>
        public bool UserStopped => Failed.Any(f => f.UserStopped);
    }
}
