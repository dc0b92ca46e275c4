/*
 * Converts a prepared file to PDF, DOCX or XLSX. The target format is fixed when the step is
 * constructed. The step first builds a per-run context from the shared preparation settings and
 * the previous step's validated file. It then sends a conversion request to the runners service.
 * On success it returns the same validated file with only its path changed to the converted
 * output. It skips the work when the file already has the target extension, and turns exceptions
 * into preparation error results.
 */
using Lornetec.CompareRunner.Messages;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.CompareRunner.PDFCompare;
using Lornetec.Docx.Common;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareTool.DocumentPreparation.Steps;

/// <summary>
/// Holds everything one conversion run needs. Engine, font and hint fields keep their null or
/// default values when they don't apply to the source and target.
/// </summary>
internal record ConversionStepContext(
    ValidatedFile PrevValidatedFile,
    FileExtension TargetExtension,
    DocxToPdfConversionEngine? DocxToPdfConversionEngine = null,
    PdfToDocxConversionEngine? PdfToDocxConversionEngine = null,
    string? PlainTextFontFamily = null,
    bool PreserveWordCommentsInPdfConversion = true,
    PdfCommentDisplayHint PdfCommentDisplayHint = PdfCommentDisplayHint.Default,
    bool StripPdfLineNumbers = false);

/// <summary>
/// Conversion of documents to PDF, DOCX or XLSX.
/// </summary>
internal class ConversionStep : PreparationStepBase<ConversionStepContext, ValidatedFile>
{
    public override PreparationStep Step => _stepType;
    
    /// <summary>
    /// Chooses options by target and source. The DOCX-to-PDF engine and the comment hint are passed
    /// only for a PDF target, the PDF-to-DOCX engine only for a DOCX target, and the font family
    /// only for plain-text sources. Example: a plain-text file converted to Docx gets the
    /// PDF-to-DOCX engine, the font family and PdfCommentDisplayHint.Default.
    /// </summary>
    protected override ConversionStepContext PrepareStepContext(DocumentPreparationContext context,
        ValidatedFile prevStepResult)
    {
        return new ConversionStepContext(
            prevStepResult,
            _fileExtension,
            _fileExtension == FileExtension.Pdf ? context.DocxToPdfConversionEngine : null,
            _fileExtension == FileExtension.Docx ? context.PdfToDocxConversionEngine : null,
            prevStepResult.FilePath.Extension.IsPlainText() ? context.PlainTextFontFamily : null,
            context.PreserveWordCommentsInPdfConversion,
            _fileExtension == FileExtension.Pdf ? context.PdfCommentDisplayHint : PdfCommentDisplayHint.Default,
            context.StripPdfLineNumbers);
    }

    protected override async Task<IPreparationResult> Run(ContextId contextId, ConversionStepContext context,
        CancellationToken cancellationToken)
    {
        // The file is already in the target format, so the step reports itself as skipped instead
        // of returning a new file.
        if (context.PrevValidatedFile.FilePath.Extension == context.TargetExtension)
        {
            return new PreparationStepSkipped();
        }

        var conversionRequest = new ConversionRequest(contextId)
        {
            OriginalFilePath = context.PrevValidatedFile.FilePath,
            TargetExtension = context.TargetExtension,
            PdfToDocxConversionEngine = context.PdfToDocxConversionEngine,
            PlainTextFontFamily = context.PlainTextFontFamily,
            PreserveWordCommentsInPdfConversion = context.PreserveWordCommentsInPdfConversion,
            PdfCommentDisplayHint = context.PdfCommentDisplayHint,
            StripPdfLineNumbers = context.StripPdfLineNumbers
        };

        try
        {
            // ConfigureAwait(false) lets the continuation run without returning to the caller's
            // synchronization context.
            var response = await _runnersService.RunAsync<ConversionResponse>(conversionRequest, cancellationToken)
                .ConfigureAwait(false);

            // The `with` copy keeps every other property of the validated file and replaces only
            // the path.
            return context.PrevValidatedFile with
            {
                FilePath = response.OutputFilePath
            };
        }
        catch (Exception ex)
        {
            // A failure traced to Word being unavailable gets its own result type. Every other
            // exception becomes a general error that keeps the exception and its message.
            if (MissingWordDetection.IsCausedByMissingWord(ex))
            {
                return new WordUnavailableError();
            }

            return new PreparationError(ex.Message ?? "Unknown error while converting the file", ex);
        }
    }

    #region Private Members
    
    private readonly Lornetec.CompareRunner.PDFCompare.IRunnersService _runnersService;
    private readonly PreparationStep _stepType;
    private readonly FileExtension _fileExtension;

    #endregion
    
    #region Constructors
    
    public ConversionStep(IRunnersService runnersService, PreparationStep stepType, PreparationCachingService cache)
        : base(cache)
    {
        _runnersService = runnersService;
        _stepType = stepType;
        
        // Maps the step type to the target extension. Any other step type throws, so no instance
        // can exist without a supported target.
        _fileExtension = stepType switch
        {
            PreparationStep.ConversionToPdf => FileExtension.Pdf,
            PreparationStep.ConversionToDocx => FileExtension.Docx,
            PreparationStep.ConversionToXlsx => FileExtension.Xlsx,
            _ => throw new ArgumentOutOfRangeException(nameof(stepType), stepType, null)
        };
    }
    
    #endregion
}
