/*
 * Gives one entry point for exporting files to each supported document system by forwarding every
 * call to the matching integration passed to the constructor. Any integration may be absent; calls
 * meant for it then return a provider-unavailable summary instead of throwing. Items and progress
 * callbacks are passed through unchanged, so batching, progress reporting and per-file outcomes
 * are decided by the integrations.
 */
using System;
using System.Collections.Generic;
using Lornetec.Sweeper.Types.Dms;

namespace Lornetec.Sweeper.UI.Shell.Dms
{
    /// <summary>
    /// Pure delegation: each method forwards to the matching provider-specific integration.
    /// Methods return a "provider unavailable" summary when the corresponding integration
    /// was not supplied.
    /// </summary>
    internal sealed class DmsExporter : IDmsExporter
    {
        /// <summary>
        /// Each field may be null, meaning that provider is not configured; nothing here checks for
        /// or rejects that case.
        /// </summary>
        private readonly IImanageDmsIntegration? _imanage;
        private readonly INetDocsDmsIntegration? _netDocs;
        private readonly ISharePointDmsIntegration? _sharePoint;
        private readonly IQuaritraDmsIntegration? _quaritra;

        public DmsExporter(
            IImanageDmsIntegration? imanage,
            INetDocsDmsIntegration? netDocs,
            ISharePointDmsIntegration? sharePoint,
            IQuaritraDmsIntegration? quaritra)
        {
            _imanage = imanage;
            _netDocs = netDocs;
            _sharePoint = sharePoint;
            _quaritra = quaritra;
        }

        public DmsExportSummary ExportToSharePointPerFile(IReadOnlyList<DmsExportItem> files)
        {
            // Because of ?. followed by ??, a missing integration and an integration that returns
            // a null summary both produce ProviderUnavailable.
            return _sharePoint?.ExportPerFile(files)
                ?? DmsExportSummary.ProviderUnavailable("SharePoint");
        }

        public DmsExportSummary ExportToSharePointBulk(
            IReadOnlyList<DmsExportItem> files,
            Action<int, int>? onProgress = null)
        {
            // onProgress is forwarded as given, even when null, so whether and how often it is
            // called depends on the integration.
            return _sharePoint?.ExportBulk(files, onProgress)
                ?? DmsExportSummary.ProviderUnavailable("SharePoint");
        }

        public DmsExportSummary ExportToImanageAsNewVersions(IReadOnlyList<DmsExportItem> files)
        {
            return _imanage?.ExportAsNewVersions(files)
                ?? DmsExportSummary.ProviderUnavailable("iManage");
        }

        public DmsExportSummary ExportToImanageDifferentFolders(IReadOnlyList<DmsExportItem> files)
        {
            return _imanage?.ExportDifferentFolders(files)
                ?? DmsExportSummary.ProviderUnavailable("iManage");
        }

        public DmsExportSummary ExportToImanageBulk(
            IReadOnlyList<DmsExportItem> files,
            Action<int, int>? onProgress = null)
        {
            return _imanage?.ExportBulk(files, onProgress)
                ?? DmsExportSummary.ProviderUnavailable("iManage");
        }

        public DmsExportSummary ExportToNetDocuments(IReadOnlyList<DmsExportItem> files)
        {
            return _netDocs?.Export(files)
                ?? DmsExportSummary.ProviderUnavailable("NetDocuments");
        }

        public DmsExportSummary ExportToNetDocumentsBulk(
            IReadOnlyList<DmsExportItem> files,
            Action<int, int>? onProgress = null)
        {
            return _netDocs?.ExportBulk(files, onProgress)
                ?? DmsExportSummary.ProviderUnavailable("NetDocuments");
        }

        public DmsExportSummary ExportToQuaritraPerFile(IReadOnlyList<DmsExportItem> files)
        {
            return _quaritra?.ExportPerFile(files)
                ?? DmsExportSummary.ProviderUnavailable("Renvobex 365");
        }
    }
}
