using System.Collections.Generic;

namespace Lornetec.Sweeper.UI.Shell.Platform
{
    /// <summary>
    /// Default announcer: drops the batch.
    /// </summary>
    public sealed class NoOpDesktopExportAnnouncer : IDesktopExportAnnouncer
    {
        /// <summary>
        /// The batch is ignored, so callers cannot rely on any effect from announcing.
        /// </summary>
        public void Announce(IReadOnlyList<CleanedExport> exports)
        {
            // No-op.
        }
    }
}
