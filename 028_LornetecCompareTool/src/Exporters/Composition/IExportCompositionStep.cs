using System.Threading;
using System.Threading.Tasks;
using Lornetec.CompareRunner;
using Lornetec.CompareTool.Exporters.FileGeneration;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareTool.Exporters.Composition;

/// <summary>
/// Composes the final export document from a primary document and the available files.
/// </summary>
public interface IExportCompositionStep
{
    /// <summary>
    /// Determines whether this step can compose the specified export type.
    /// </summary>
    bool CanCompose(ExportType exportType);

    /// <summary>
    /// Composes the export document and returns its path.
    /// </summary>
    Task<FilePath> ComposeAsync(
        FilePath primaryDocument,
        FileName targetFileName,
        ExportType exportType,
        AvailableFiles files,
        ComparisonMetadata comparisonMetadata,
        NewPagePosition summaryPosition,
        NewPagePosition changesReportPosition,
        string changesReportContents,
        CancellationToken ct);
}
