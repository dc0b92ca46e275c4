/*
 * Sends the validated PDF to the runners service to have its structure tags removed. The earlier
 * ValidatedFileWithMetadata is passed on with FilePath and PreparedPdfPath both pointing at the
 * returned output file, and all its other values are kept. Any exception, including cancellation,
 * becomes a PreparationError with a fixed message.
 */
using Lornetec.CompareRunner.Messages;
using Lornetec.CompareRunner.PDFCompare;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareTool.DocumentPreparation.Steps;

/// <summary>
/// The whole previous result is kept here so that Run can copy it with only the paths changed.
/// </summary>
internal record StripPdfStructureTagsStepContext(
    FilePath FilePath,
    ValidatedFileWithMetadata PrevStepResult);

/// <summary>
/// Represents a preparation step in the document preparation pipeline that removes
/// PDF structure tags from a provided PDF file.
/// </summary>
internal class StripPdfStructureTagsStep(
    IRunnersService runnersService,
    PreparationCachingService cache)
    : PreparationStepBase<StripPdfStructureTagsStepContext, ValidatedFileWithMetadata>(cache)
{
    public override PreparationStep Step => PreparationStep.StripPdfStructureTags;

    protected override StripPdfStructureTagsStepContext PrepareStepContext(
        DocumentPreparationContext context,
        ValidatedFileWithMetadata prevStepResult)
        => new(prevStepResult.FilePath, prevStepResult);

    protected override async Task<IPreparationResult> Run(
        ContextId contextId,
        StripPdfStructureTagsStepContext context,
        CancellationToken cancellationToken)
    {
        var request = new StripPdfStructureTagsRequest(contextId)
        {
            InputPdfPath = context.FilePath
        };

        try
        {
            var response = await runnersService
                .RunAsync<StripPdfStructureTagsResponse>(request, cancellationToken)
                .ConfigureAwait(false);

            return context.PrevStepResult with { FilePath = response.OutputPdfPath, PreparedPdfPath = response.OutputPdfPath };
        }
        catch (Exception)
        {
            // Unlike the validation step, the caught exception and its message are not attached to
            // the error.
            return new PreparationError("Error while stripping PDF structure tags.");
        }
    }
}
