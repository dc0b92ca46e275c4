/*
 * Declares exporters that take a read-only list of DmsExportItem entries and send them to several
 * document management targets. Each call reports a DmsExportSummary of exported and failed
 * documents, from which callers read partial success, complete failure or a user stop.
 */
using System;
using System.Collections.Generic;

namespace Lornetec.Sweeper.Types.Dms
{
    public interface IDmsExporter
    {
        DmsExportSummary ExportToSharePointPerFile(System.Collections.Generic.IReadOnlyList<DmsExportItem> files);
        /// <summary>
        /// Only the bulk variants take a progress callback with two ints, and it defaults to null.
        /// </summary>
        DmsExportSummary ExportToSharePointBulk(System.Collections.Generic.IReadOnlyList<DmsExportItem> files, Action<int, int>? onProgress = null);
        DmsExportSummary ExportToImanageAsNewVersions(System.Collections.Generic.IReadOnlyList<DmsExportItem> files);
        DmsExportSummary ExportToImanageDifferentFolders(System.Collections.Generic.IReadOnlyList<DmsExportItem> files);
        DmsExportSummary ExportToImanageBulk(System.Collections.Generic.IReadOnlyList<DmsExportItem> files, Action<int, int>? onProgress = null);
        DmsExportSummary ExportToNetDocuments(System.Collections.Generic.IReadOnlyList<DmsExportItem> files);
        DmsExportSummary ExportToNetDocumentsBulk(System.Collections.Generic.IReadOnlyList<DmsExportItem> files, Action<int, int>? onProgress = null);
        DmsExportSummary ExportToQuaritraPerFile(System.Collections.Generic.IReadOnlyList<DmsExportItem> files);
    }
}
