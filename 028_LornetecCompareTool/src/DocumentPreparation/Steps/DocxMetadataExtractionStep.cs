/*
 * Sends the validated file's path to a runner as a metadata request and drops any entries whose
 * value is null. The remaining pairs are reported to analytics together with the file extension.
 * They are then wrapped with the unchanged path as the step result. Any exception, including
 * cancellation, is returned as a PreparationError instead of propagating.
 */
using Lornetec.AppInsights;
using Lornetec.CompareRunner.Messages;
using Lornetec.CompareRunner.PDFCompare;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.ExceptionHandling;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareTool.DocumentPreparation.Steps;

/// <summary>
/// Extract document metadata
/// </summary>
internal class DocxMetadataExtractionStep(
    IRunnersService runnersService,
    PreparationCachingService cache)
    : PreparationStepBase<DocxMetadataExtractionStepContext, ValidatedFile>(cache)
{
    private readonly IRunnersService _runnersService = runnersService;

    public override PreparationStep Step => PreparationStep.DocxMetadataExtraction;

    protected override DocxMetadataExtractionStepContext PrepareStepContext(
        DocumentPreparationContext context,
        ValidatedFile prevStepResult)
    {
        return new DocxMetadataExtractionStepContext(prevStepResult.FilePath);
    }

    protected override async Task<IPreparationResult> Run(
        ContextId contextId,
        DocxMetadataExtractionStepContext context,
        CancellationToken cancellationToken)
    {
        var request = new DocumentMetadataRequest(contextId)
        {
            FilePath = context.FilePath
        };

        try
        {
            // The runner's response is awaited without resuming on the captured context.
            // Cancellation surfaces as an exception and is caught below like any other failure.
            var response = await _runnersService
                .RunAsync<DocumentMetadataResponse>(request, cancellationToken)
                .ConfigureAwait(false);

            // Extract the metadata from the response.
            var metadata = response.Metadata
                .Where(pair => pair.Value != null)
                .ToDictionary(pair => pair.Key, pair => pair.Value!);

            var metadataForLogging = metadata
                .Select(pair => (pair.Key.ToString(), pair.Value));
            var analytics = LoggingDtoBuilder.BuildForFileMetadata(
                context.FilePath.Extension.ToString(),
                metadataForLogging);

            TrackInsightsPubSub.Instance.TrackCustomRequest(analytics);

            // The dictionary holds only the non-null entries filtered above, so later steps never
            // see null metadata values.
            var result = new ValidatedFileWithMetadata(context.FilePath, metadata);

            return result;
        }
        catch (Exception ex)
        {
            return new PreparationError(ex.Message ?? "Unknown error", ex);
        }
    }
}
