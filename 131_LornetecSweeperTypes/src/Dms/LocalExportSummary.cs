using Lornetec.Sweeper.Engine;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Sweeper.Types.Dms
{
    /// <summary>
    /// Summary of a local export, with the paths that were saved.
    /// </summary>
    public record LocalExportSummary(bool Success, bool Cancelled, string? Error)
    {
        public static readonly LocalExportSummary Saved = new(true, false, null);
        /// <summary>
        /// Success is true as well as Cancelled, so a check on Success alone cannot tell a cancel
        /// from a save.
        /// </summary>
        public static readonly LocalExportSummary UserCancelled = new(true, true, null);
        /// <summary>
        /// Stays null unless set with an initializer, including on the shared Saved instance.
        /// </summary>
        public string[]? SavedPaths { get; init; }
        public static LocalExportSummary Failure(string error) => new(false, false, error);
    }
}
