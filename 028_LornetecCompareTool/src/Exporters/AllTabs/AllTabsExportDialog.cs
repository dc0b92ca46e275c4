/*
 * Positional records describing an export of several tabs: each selection pairs one tab candidate
 * with its chosen file types, and the request adds the exporter and compression options.
 */
using System.Collections.Generic;
using Lornetec.CompareTool.ComparisonDisplay.SavingDialog;
using Lornetec.CompareTool.SettingsUi.QuickCompareSettings;
using Lornetec.Dms;

namespace Lornetec.CompareTool.Exporters.AllTabs
{
    public sealed record AllTabsExportSelection(
        TabExportCandidate Candidate,
        IReadOnlyList<CompareFileType> FileTypes);

    public sealed record AllTabsExportRequest(
        IReadOnlyList<AllTabsExportSelection> Selections,
        ExporterId Exporter,
        CompressionOptions Compression);
}
