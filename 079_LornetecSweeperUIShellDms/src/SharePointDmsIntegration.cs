/*
 * Bridges SharePoint file selection and export to the transport-facing integration contract, with
 * every entry point first checking the SharePoint enabled setting. SelectFiles takes the
 * selector's descriptors, loads each one through the loader, and returns its bytes as base64
 * inside a FileDataDto tagged with SharePoint origin and version. ExportPerFile hands the items to
 * a shared dialog-based helper, while ExportBulk resolves deduplicated names, asks the exporter
 * for a destination folder once, and saves each item there through the file provider. When the
 * integration is disabled, selection throws but export returns a failure summary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Lornetec.Dms;
using Lornetec.Dms.SharePoint.Adapters;
using Lornetec.Metadata.WebHost;
using Lornetec.FileManager;
using Lornetec.Sweeper.Types.Transport;
using Lornetec.Utilities.NetStandard.Extensions;
using log4net;

namespace Lornetec.Sweeper.UI.Shell.Dms
{
    /// <summary>
    /// Adapts Lornetec.Dms.SharePoint abstractions to Sweeper's ISharePointDmsIntegration transport contract.
    /// </summary>
    internal sealed class SharePointDmsIntegration : ISharePointDmsIntegration
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(SharePointDmsIntegration));

        private readonly IInputFileSelector<SharePointFileDescriptor> fileSelector;
        private readonly IInputFileLoader<SharePointFileDescriptor> fileLoader;
        private readonly SharePointOutputExporter exporter;
        private readonly IFileManagerFileProvider folderProvider;

        public SharePointDmsIntegration(
            IInputFileSelector<SharePointFileDescriptor> selector,
            IInputFileLoader<SharePointFileDescriptor> loader,
            SharePointOutputExporter exporter,
            IFileManagerFileProvider fileProvider)
        {
            this.fileSelector = selector;
            this.fileLoader = loader;
            this.exporter = exporter;
            this.folderProvider = fileProvider;
        }

        public FileDataDto[] SelectFiles()
        {
            if (!Settings.SweeperSharePointSettings.Enabled.Value)
            {
                throw new InvalidOperationException("SharePoint integration is not enabled.");
            }

            var descriptors = this.fileSelector.SelectFiles().ToArray();

            return descriptors.Select(d =>
            {
                // Blocks on the async load for each descriptor in turn, so selection returns only
                // after every file is loaded and read; nothing is caught here, so one failed load
                // or read aborts the whole call.
                var loaded = this.fileLoader.LoadAsync(d, CancellationToken.None).GetAwaiter().GetResult();
                using var fs = File.OpenRead((string)loaded.FilePath);
                var content = Convert.ToBase64String(fs.ReadFully());

                // The DTO path comes from the descriptor's original file name passed through
                // ToSafePath, not from the path the loader produced.
                return new FileDataDto
                {
                    Path = DmsExportName.ToSafePath(d.OriginalFileName),
                    Content = content,
                    Origin = new DmsFileOriginDto
                    {
                        Dms = EFilesSource.Sharepoint,
                        VersionNumber = d.Version,
                    },
                };
            }).ToArray();
        }

        public Lornetec.Sweeper.Types.Dms.DmsExportSummary ExportPerFile(IReadOnlyList<Lornetec.Sweeper.Types.Dms.DmsExportItem> files)
        {
            if (!Settings.SweeperSharePointSettings.Enabled.Value)
            {
                return Lornetec.Sweeper.Types.Dms.DmsExportSummary.Failure("SharePoint integration is not enabled.");
            }

            // Per-file export passes only the exporter to the helper; the folder provider is used
            // by bulk export alone.
            return DmsExportHelpers.ExportPerFileViaDialog(this.exporter, files);
        }

        public Lornetec.Sweeper.Types.Dms.DmsExportSummary ExportBulk(IReadOnlyList<Lornetec.Sweeper.Types.Dms.DmsExportItem> files, Action<int, int> onProgress)
        {
            if (!Settings.SweeperSharePointSettings.Enabled.Value)
            {
                return Lornetec.Sweeper.Types.Dms.DmsExportSummary.Failure("SharePoint integration is not enabled.");
            }

            // Names are deduplicated before saving, since every item lands in the one destination
            // folder picked below.
            var resolved = DmsExportHelpers.ResolveNames(files, deduplicate: true);
            var destination = this.exporter.PickDestinationFolder(isBackgroundJob: false);
            // A cancelled folder pick marks every resolved item cancelled and saves nothing.
            if (destination is null)
            {
                DmsExportHelpers.MarkAllCancelled(resolved);
                return new Lornetec.Sweeper.Types.Dms.DmsExportSummary(true, true, null);
            }

            var allOk = true;
            var total = resolved.Count;
            var completed = 0;
            // Progress starts at zero and advances after each item, whether it saved or failed;
            // for three items the callback sees 0/3, 1/3, 2/3 and 3/3.
            if (onProgress is not null) onProgress(0, total);

            foreach (var item in resolved)
            {
                var exportName = item.Target.ExportName.ToString();
                try
                {
                    item.ReportSubmitted();
                    this.folderProvider.SaveFile(destination, item.Target.Source.ToString(), exportName);
                    item.ReportSaved(exportName, null, null);
                }
                catch (Exception ex)
                {
                    // A failed save is logged and reported on that item only; the loop carries on,
                    // and the returned summary's first flag becomes false.
                    Logger.Error($"SharePoint bulk upload failed for '{exportName}'.", ex);
                    item.ReportUnknown(ex.Message);
                    allOk = false;
                }
                if (onProgress is not null) onProgress(++completed, total);
            }

            return new Lornetec.Sweeper.Types.Dms.DmsExportSummary(allOk, false, null);
        }
    }
}
