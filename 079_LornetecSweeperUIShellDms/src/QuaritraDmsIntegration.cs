using System;
using System.Linq;
using System.Threading;
using Lornetec.Dms;
using Lornetec.Dms.Quaritra;
using Lornetec.Sweeper.Types.Dms;
using Lornetec.Sweeper.Types.Transport;

namespace Lornetec.Sweeper.UI.Shell.Dms
{
    /// <summary>
    /// UI-shell adapter implementing <see cref="IQuaritraDmsIntegration"/>: picks and downloads Renvobex 365 documents
    /// and exports processed files one at a time through the Renvobex 365 exporter.
    /// </summary>
    internal sealed class QuaritraDmsIntegration(
        IInputFileSelector<QuaritraFileDescriptor> selector,
        IInputFileLoader<QuaritraFileDescriptor> loader,
        QuaritraOutputExporter exporter) : IQuaritraDmsIntegration
    {
        public FileDataDto[] SelectFiles()
        {
            // Refuse to pick anything while the integration is not effectively enabled.
            if (!QuaritraEnablement.IsEffectivelyEnabled)
            {
                throw new InvalidOperationException("Renvobex 365 integration is not enabled.");
            }

            // The picked descriptors are materialised once, so the selector is not enumerated
            // again while the downloads run.
            var descriptors = selector.SelectFiles().ToArray();
            return descriptors.Select(descriptor =>
            {
                // Each pick is downloaded in turn, blocking the caller with no way to cancel. If
                // any one download throws, SelectFiles throws and no files are returned.
                QuaritraDownloadedFile download = QuaritraDownload
                    .FetchAsync(loader, descriptor, CancellationToken.None)
                    .GetAwaiter()
                    .GetResult();

                return new FileDataDto
                {
                    Path = download.Path,
                    Content = Convert.ToBase64String(download.Bytes),
                    Origin = download.Origin,
                };
            }).ToArray();
        }

        /// <summary>
        /// When the integration is disabled, the item statuses are left untouched and only the
        /// summary reports the failure.
        /// </summary>
        public DmsExportSummary ExportPerFile(System.Collections.Generic.IReadOnlyList<DmsExportItem> files)
        {
            // Same gate as the picker: nothing is exported while the integration is not effectively enabled.
            return QuaritraEnablement.IsEffectivelyEnabled
                ? DmsExportHelpers.ExportPerFileViaDialog(exporter, files)
                : DmsExportSummary.Failure("Renvobex 365 integration is not enabled.");
        }
    }
}
