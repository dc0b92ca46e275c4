using System.Threading;
using Lornetec.CompareRunner;
using Lornetec.Utilities.NetStandard;

namespace Lornetec.CompareTool.DocumentPreparation;

/// <summary>
/// Metadata for partial document comparison from CompareSelector.
/// </summary>
public record SelectionMetadata
{
    /// <summary>
    /// Slide indices to compare (1-based). Primarily for PowerPoint.
    /// </summary>
    public int[]? SlideIndices { get; init; }
    
    /// <summary>
    /// Excel worksheet name to compare (extracts entire worksheet including embedded images).
    /// </summary>
    public string? WorksheetName { get; init; }
    
    /// <summary>
    /// Excel cell range to compare (e.g., "A1:E27").
    /// </summary>
    public string? CellRange { get; init; }
}

/// <summary>
/// Parameters for document preparation operations
/// </summary>
public record DocumentPreparationArgs(
    Dms.InputFile.IInputFile InputFile,
    ComparisonOutput ComparisonOutput,
    ComparisonId ComparisonId,
    ExceptionHandling.CompareSelectorSessionId CompareSelectorSessionId,
    string? Password = null,
    OcrUiOption OcrUiOption = default,
    Utilities.NetStandard.Files.FileExtension? OtherFileExtension = null,
    SelectionMetadata? SelectionMetadata = null,
    CancellationToken? CancellationToken = null,
    bool PreserveWordCommentsInPdfConversion = true,
    /// <summary>
    /// When true, strip line numbers from PDFs converted from DOCX using ODL layout analysis.
    /// Line numbers appear as fake insertions in compare results.
    /// </summary>
    bool StripPdfLineNumbers = false,
    /// <summary>
    /// When true, strip structure tags (e.g., indentation markers) from PDFs converted from DOCX using ODL layout analysis.
    /// Structure tags appear as fake insertions in compare results.
    /// </summary>
    bool StripPdfStructureTags = false,
    /// <summary>
    /// When true, the comparison was batch-triggered (not user-initiated).
    /// Live snapshot will be disabled for this comparison.
    /// </summary>
    bool IsBackgroundJob = false,
    /// <summary>
    /// When true, skip the DOCX→PDF→DOCX roundtrip and use the original DOCX directly.
    /// This is useful when IgnoreLockStatus is true, because the conversion can fail on locked files.
    /// Only applicable when both inputs are DOCX files.
    /// </summary>
    bool SkipDocxPdfRoundtrip = false
);
