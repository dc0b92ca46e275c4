/*
 * Saves export targets asynchronously, with an optional two-int progress callback, returning a
 * LocalExportSummary.
 */
using System;
using System.Threading.Tasks;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Sweeper.Types.Dms
{
    public interface ILocalExporter
    {
        Task<LocalExportSummary> SaveAsync(ExportTarget[] targets, Action<int, int>? onProgress = null);
    }
}
