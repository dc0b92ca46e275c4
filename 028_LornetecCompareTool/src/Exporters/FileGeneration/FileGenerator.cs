using Lornetec.CompareRunner.PDFCompare;
using Lornetec.CompareTool.Core;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Files;
using System;

namespace Lornetec.CompareTool.Exporters.FileGeneration;

/// <summary>
/// Represents a request to generate a file with all necessary context and inputs.
/// </summary>
public record FileGenerationRequest
{
    /// <summary>
    /// The desired output file type.
    /// </summary>
    public ArtifactIdentifiers RequestedFileType { get; init; }

    /// <summary>
    /// The desired output file extension.
    /// </summary>
    public FileExtension TargetFormat { get; init; }

    /// <summary>
    /// Available source files for generation.
    /// </summary>
    public AvailableFiles Files { get; init; } = new();

    /// <summary>
    /// Comparison context and parameters.
    /// </summary>
    public ComparisonMetadata Comparison { get; init; } = new();

    /// <summary>
    /// Export options for file generation.
    /// </summary>
    public ExportOptions Options { get; init; } = new();

    /// <summary>
    /// Optional Viewer request service for generating intermediate artifacts (settings NVP, responses JSON, etc.).
    /// </summary>
    public IViewerRequestClient ViewerRequestClient { get; init; }

    /// <summary>
    /// Optional callback raised for each successful PDF conversion with source and converted paths.
    /// </summary>
    public Action<string, FilePath, FilePath> OnFileConverted { get; init; }
}
