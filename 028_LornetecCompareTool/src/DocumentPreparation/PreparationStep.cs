using Lornetec.DesktopCommunicationUtils;
using System.Threading;
using System.Threading.Tasks;

namespace Lornetec.CompareTool.DocumentPreparation;

/// <summary>
/// Provides a unit of work for preparing a comparison input in the active document pipeline.
/// </summary>
public interface IPreparationStep
{
    /// <summary>
    /// Gets the <see cref="PreparationStep"/> executed by this step.
    /// </summary>
    public PreparationStep Step { get; }

    /// <summary>
    /// Executes the step and returns the resulting preparation outcome for the given input.
    /// </summary>
    /// <param name="contextId">The identifier of the preparation context.</param>
    /// <param name="context">The per-input preparation context.</param>
    /// <param name="prevStepResult">The result of the previous step for this input, or <see langword="null" /> if there is none.</param>
    /// <param name="leases">The execution-scoped services visible to this step, see <see cref="PreparationLeases" />.</param>
    /// <param name="cancellationToken">The cancellation token for the execution.</param>
    /// <returns>The result for the current step.</returns>
    Task<IPreparationResult> Run(ContextId contextId, DocumentPreparationContext context, IPreparationResult? prevStepResult, PreparationLeases leases, CancellationToken cancellationToken);
}

/// <summary>
/// Enumerates preparation steps used from input load, validation and conversions.
/// </summary>
[System.Serializable]
public enum PreparationStep
{
    /// <summary>
    /// Loads an input.
    /// </summary>
    Load,

    /// <summary>
    /// Loads an input from a DMS.
    /// </summary>
    LoadFromDms,

    /// <summary>
    /// Reloads a local file.
    /// </summary>
    ReloadFileIfNeeded,

    /// <summary>
    /// Decrypts a MIP-encrypted input file.
    /// </summary>
    MipDecrypt,

    /// <summary>
    /// Extracts the selected range from a document.
    /// </summary>
    ExtractSelection,

    /// <summary>
    /// Validates Office documents and publishes the result.
    /// </summary>
    OfficeValidation,
    
    /// <summary>
    /// Performs no validation.
    /// </summary>
    NoOpValidation,

    /// <summary>
    /// Validates PDF documents and extracts metadata.
    /// </summary>
    PdfValidationWithMetadataExtraction,

    /// <summary>
    /// Extracts metadata from DOCX documents.
    /// </summary>
    DocxMetadataExtraction,

    /// <summary>
    /// Extracts general file metadata for unsupported formats.
    /// </summary>
    DefaultMetadataExtraction,

    /// <summary>
    /// Performs OCR on non-text PDFs before comparison.
    /// </summary>
    OcrIfNeeded,
    
    /// <summary>
    /// Removes structure tags from a PDF.
    /// </summary>
    StripPdfStructureTags,

    /// <summary>
    /// Converts Office documents to PDF.
    /// </summary>
    ConversionToPdf,

    /// <summary>
    /// Converts PDFs to DOCX.
    /// </summary>
    ConversionToDocx,

    /// <summary>
    /// Converts PDFs to XLSX.
    /// </summary>
    ConversionToXlsx,
}

/// <summary>
/// Defines the outcome status of a preparation step.
/// </summary>
public enum PreparationStepStatus
{
    /// <summary>
    /// Indicates a step has started execution.
    /// </summary>
    Started,

    /// <summary>
    /// Indicates a step was skipped by design.
    /// </summary>
    Skipped,

    /// <summary>
    /// Indicates successful step completion.
    /// </summary>
    Completed,

    /// <summary>
    /// Indicates failed step completion.
    /// </summary>
    Failed
}
