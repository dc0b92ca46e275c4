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

/// <summary>
/// Available source files for file generation.
/// </summary>
public class AvailableFiles
{
    /// <summary>
    /// Original input document file.
    /// </summary>
    public FilePath OriginalFile { get; init; }

    /// <summary>
    /// Revised input document file.
    /// </summary>
    public FilePath RevisedFile { get; init; }

    /// <summary>
    /// Changes JSON file from comparison.
    /// </summary>
    public FilePath ChangesJson { get; init; }

    /// <summary>
    /// Highlighted comparison PDF from comparison.
    /// </summary>
    public FilePath HighlightedPdf { get; init; }

    /// <summary>
    /// Original PDF from comparison.
    /// </summary>
    public FilePath OriginalPdf { get; init; }

    /// <summary>
    /// Revised PDF from comparison.
    /// </summary>
    public FilePath RevisedPdf { get; init; }
}

/// <summary>
/// Comparison context and metadata.
/// </summary>
public class ComparisonMetadata
{
    /// <summary>
    /// Unique identifier for the comparison.
    /// </summary>
    public ComparisonId ComparisonId { get; init; }

    /// <summary>
    /// Original document filename.
    /// </summary>
    public string OriginalFileName { get; init; }

    /// <summary>
    /// Revised document filename.
    /// </summary>
    public string RevisedFileName { get; init; }

    /// <summary>
    /// Author of the original document.
    /// </summary>
    public string OriginalAuthor { get; init; }

    /// <summary>
    /// Author of the revised document.
    /// </summary>
    public string RevisedAuthor { get; init; }
}
