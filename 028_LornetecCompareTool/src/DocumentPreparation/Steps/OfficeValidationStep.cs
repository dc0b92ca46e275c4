/*
 * Sends the loaded file and the user's password to a runner for validation, then maps the response
 * to a preparation result. The context also carries the conversion engine, but the request does
 * not use it. A wrong password gives InvalidPasswordError and a returned path gives a
 * ValidatedFile. A missing path or any exception gives a PreparationError.
 */
using Lornetec.CompareRunner.Messages;
using Lornetec.CompareRunner.PDFCompare;
using Lornetec.DesktopCommunicationUtils;

namespace Lornetec.CompareTool.DocumentPreparation.Steps;

internal class OfficeValidationStep(
    IRunnersService runnersService,
    PreparationCachingService cache)
    : PreparationStepBase<OfficeValidationStepContext, FileLoadedResult>(cache)
{
    private readonly IRunnersService _runners = runnersService;

    public override PreparationStep Step => PreparationStep.OfficeValidation;

    protected override OfficeValidationStepContext PrepareStepContext(
        DocumentPreparationContext context,
        FileLoadedResult prevStepResult) => new(
            prevStepResult.LocalFile.FilePath,
            context.Password,
            context.DocxToPdfConversionEngine);

    protected override async Task<IPreparationResult> Run(
        ContextId contextId,
        OfficeValidationStepContext context,
        CancellationToken cancellationToken)
    {
        var request = new ValidatedDocumentRequest(contextId)
        {
            FilePath = context.FilePath,
            Password = context.Password
        };

        try
        {
            var response = await _runners
                .RunAsync<ValidatedDocumentResponse>(request, cancellationToken)
                .ConfigureAwait(false);

            // This check comes before the path check, so a wrong password is reported as such even
            // if a path came back.
            if (response.IncorrectPassword)
                return new InvalidPasswordError();

            IPreparationResult officeValidationResult = response.ValidatedDocumentFilePath is { } path
                ? new ValidatedFile(path)
                : new PreparationError("Validation response is missing path");

            return officeValidationResult;
        }
        catch (Exception ex)
        {
            // Unlike in the OCR step, the exception is attached to the error along with its
            // message.
            return new PreparationError(ex.Message ?? "Unknown error 10001", ex);
        }
    }
}
