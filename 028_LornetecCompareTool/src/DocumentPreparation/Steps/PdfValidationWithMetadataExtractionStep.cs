/*
 * Sends the PDF from the previous step, together with the preparation password, to the runners
 * service for validation and metadata extraction, then maps the reply to a step result. On success
 * it returns a ValidatedFileWithMetadata whose two path slots both hold the returned PDF copy. A
 * password prompt becomes an InvalidPasswordError, and any other outcome becomes a
 * PreparationError.
 */
using Lornetec.CompareRunner.Messages;
using Lornetec.CompareRunner.PDFCompare;
using Lornetec.DesktopCommunicationUtils;

namespace Lornetec.CompareTool.DocumentPreparation.Steps;

/// <summary>
/// Represents a step in the document preparation pipeline that
/// validates a PDF file and extracts its metadata.
/// The step ensures the PDF is valid and can be opened and collects
/// essential metadata before further processing.
/// </summary>
internal class PdfValidationWithMetadataExtractionStep(
    IRunnersService runnersService,
    PreparationCachingService cache)
    : PreparationStepBase<PdfValidationWithMetadataExtractionContext, FileLoadedResult>(cache)
{
    public override PreparationStep Step => PreparationStep.PdfValidationWithMetadataExtraction;

    /// <summary>
    /// The file path comes from the previous step's loaded file, while the password comes from the
    /// overall preparation context.
    /// </summary>
    protected override PdfValidationWithMetadataExtractionContext PrepareStepContext(
        DocumentPreparationContext context,
        FileLoadedResult prevStepResult)
        => new(prevStepResult.LocalFile.FilePath, context.Password);

    protected override async Task<IPreparationResult> Run(
        ContextId contextId,
        PdfValidationWithMetadataExtractionContext context,
        CancellationToken cancellationToken)
    {
        var request = new PdfValidationAndMetadataRequest(contextId)
        {
            FilePath = context.FilePath,
            Password = context.Password,
            CheckFileContent = true
        };

        try
        {
            var response = await runnersService
                .RunAsync<PdfValidationAndMetadataResponse>(request, cancellationToken)
                .ConfigureAwait(false);

            // The default arm throws inside the try, so an unexpected PdfLoadResult is caught
            // below and returned as a PreparationError instead of escaping the step.
            return response.Result switch
            {
                PdfLoadResult.Success => new ValidatedFileWithMetadata(
                    response.PdfFileCopy,
                    response.Metadata,
                    response.PdfFileCopy),
                PdfLoadResult.PasswordNeeded => new InvalidPasswordError(),
                _ => throw new InvalidOperationException($"Unexpected PdfLoadResult: {response.Result}")
            };
        }
        catch (Exception e)
        {
            // Cancellation of RunAsync is also caught here and reported as a PreparationError.
            return new PreparationError(e.Message ?? "Unknown error", e);
        }
    }
}
