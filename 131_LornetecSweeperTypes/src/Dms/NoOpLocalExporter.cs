/*
 * Stands in for saving to the device: SaveAsync returns an already-completed failure summary
 * without using the targets or calling onProgress.
 */
using Lornetec.Metadata.WebHost;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Sweeper.Types.Dms
{
    public sealed class NoOpLocalExporter : ILocalExporter
    {
        public Task<LocalExportSummary> SaveAsync(ExportTarget[] targets,
            Action<int, int>? onProgress = null) =>
            Task.FromResult(LocalExportSummary.Failure("Saving to this device is not available."));
    }
}
