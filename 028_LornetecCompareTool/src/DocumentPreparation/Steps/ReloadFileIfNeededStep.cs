using Lornetec.CompareTool.InputFile;
using Lornetec.Dms.InputFile;
using Lornetec.Utilities.NetStandard;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.Dms;

namespace Lornetec.CompareTool.DocumentPreparation.Steps;

/// <summary>
/// This bundles the original input file with the local copy loaded earlier, so the loader can
/// compare them and decide whether to refresh the local copy.
/// </summary>
internal record ReloadFileIfNeededContext(
    IInputFile InputFile,
    LocalFile LocalFile,
    ComparisonId ComparisonId);

/// <summary>
/// Represents a concrete preparation step responsible for ensuring
/// the input file is loaded or reloaded as necessary before subsequent
/// steps in the document preparation pipeline are invoked. This step
/// inspects the input file, ensures it is downloaded and up-to-date,
/// and forwards the prepared local file to the next preparation
/// step in the pipeline.
/// </summary>
internal class ReloadFileIfNeededStep
    : PreparationStepBase<ReloadFileIfNeededContext, FileLoadedResult>
{
    private readonly InputFileLoaderServiceWrapper fileLoaderService;

    internal ReloadFileIfNeededStep(
        InputFileLoaderServiceWrapper fileLoaderService,
        PreparationCachingService cache)
        : base(cache)
    {
        this.fileLoaderService = fileLoaderService;
    }

    public override PreparationStep Step => PreparationStep.ReloadFileIfNeeded;

    protected override ReloadFileIfNeededContext PrepareStepContext(
        DocumentPreparationContext context,
        FileLoadedResult prevStepResult)
        => new(context.InputFile, prevStepResult.LocalFile, context.ComparisonId);

    /// <summary>
    /// There is no try/catch here, so exceptions from the loader, including cancellation, propagate
    /// to the caller instead of becoming a PreparationError.
    /// </summary>
    protected override async Task<IPreparationResult> Run(
        ContextId contextId,
        ReloadFileIfNeededContext context,
        CancellationToken cancellationToken)
    {
        var localFile = await fileLoaderService.EnsureLoadedFileUpToDateAsync(
                context.InputFile,
                context.LocalFile,
                cancellationToken)
            .ConfigureAwait(false);

        // The result has the same type as the previous step's result, so the following steps
        // receive either the refreshed file or the unchanged one in the same shape.
        return new FileLoadedResult(localFile);
    }
}
