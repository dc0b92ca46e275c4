using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.CompareTool.Configuration;
using ElraVan.WebHost;
using Lornetec.Dms;

namespace Lornetec.CompareTool.Exporters.Configuration;

/// <summary>
/// Policy evaluation for export accessibility based on configuration settings.
/// </summary>
public static class NextStepsPolicyEvaluator
{
    /// <summary>
    /// Check if an export type is accessible based on configuration.
    /// </summary>
    public static bool IsExportTypeAccessible(ExportType exportType, HashSet<ExportType>? disabledTypes = null)
    {
        // Check if explicitly disabled
        if (disabledTypes?.Contains(exportType) == true) return false;

        // An explicit disable always wins; otherwise Original and Revised are always allowed,
        // native Office output follows its feature flag, and the rest are checked against the PDF
        // extension only.
        return exportType switch
        {
            ExportType.NativeOfficeTrackChanges => FeatureConfigurationRegistry.IsNativeOfficeOutputEnabled.Value,
            ExportType.Original => true, // Viewer-only (handled separately)
            ExportType.Revised => true,   // Viewer-only (handled separately)
            _ => OutputAccessibility.IsExportAccessible(ExportConstants.ExportTypeMapping.GetExportId(exportType), ENextStepOutputExtension.Pdf)
        };
    }

    /// <summary>
    /// Check if an exporter is accessible based on configuration.
    /// </summary>
    public static bool IsExporterAccessible(ExporterId exporterId)
    {
        // Unknown exporter ids are allowed by default; only Google Drive and OneDrive are always
        // refused.
        return exporterId switch
        {
            ExporterId.CopyToClipboard => true, // Always accessible
            ExporterId.DownloadRemote => true, // Always accessible
            ExporterId.CustomDesktopDownload => true, // Always accessible
            ExporterId.NotifyDms => true, // Always accessible
            ExporterId.Save => true, // Always accessible
            ExporterId.QuickSave => true, // Always accessible
            ExporterId.ImanageCloud => true, // Always accessible
            ExporterId.ImanageFile => true, // Always accessible
            ExporterId.NetDocumentsCloud => true, // Always accessible
            ExporterId.NetDocumentsFile => true, // Always accessible
            ExporterId.NetDocumentsCabinet => true, // Always accessible
            ExporterId.NetDocumentsDrive => true, // Always accessible
            ExporterId.Email => true, // Always accessible
            ExporterId.NativeOfficeTrackChanges => true, // Always accessible
            ExporterId.SharePoint => true, // Always accessible
            ExporterId.Renvobex => true, // Always accessible
            ExporterId.Worldox => true, // Always accessible
            ExporterId.GoogleDrive => false, // Always return false regardless of license
            ExporterId.OneDrive => false, // Always return false regardless of license
            _ => true
        };
    }

    /// <summary>
    /// Check if an extension is available for a specific export type.
    /// </summary>
    public static bool IsExtensionAvailable(ENextStepOutputExtension extension, ExportType exportType)
    {
        // Extensions not listed here are never available. DmsFileLink is offered only for the
        // Original and Revised export types.
        return extension switch
        {
            ENextStepOutputExtension.Pdf => true, // Always available
            ENextStepOutputExtension.Docx => exportType != ExportType.DeparturesTable, // Not for departures table
            ENextStepOutputExtension.Xlsx => exportType == ExportType.ChangesReport, // Only changes report
            ENextStepOutputExtension.Pptx => exportType == ExportType.ChangesReport, // Only changes report
            ENextStepOutputExtension.Md => exportType == ExportType.AiReadyRedline, // Only AI-ready redline
            ENextStepOutputExtension.DmsLink => exportType is ExportType.Original or ExportType.Revised, // Original vs Modified
            _ => false
        };
    }

    /// <summary>
    /// Filter exporters to only include accessible ones.
    /// </summary>
    public static IEnumerable<IOutputExporter> FilterAccessibleExporters(IEnumerable<IOutputExporter> exporters)
    {
        // Apply accessibility filtering while preserving the original ordering
        return exporters.Where(exporter => IsExporterAccessible(exporter.Id));
    }

    /// <summary>
    /// Check if multiple selection is allowed for a specific exporter.
    /// Uses exporter.SupportsMultiple directly for classification.
    /// </summary>
    public static bool AllowsMultipleSelection(IOutputExporter exporter)
    {
        // Both checks below just forward the exporter's own flags.
        return exporter.SupportsMultiple;
    }
    
    /// <summary>
    /// Check if an exporter is an integration exporter.
    /// </summary>
    public static bool IsIntegrationExporter(IOutputExporter exporter)
    {
        return exporter.IsIntegrationExporter;
    }
}
