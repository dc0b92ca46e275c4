/*
 * Passes the previous step's local file straight through as a ValidatedFile without inspecting it.
 * This fills the validation slot in the preparation sequence without running any checks.
 */
using Lornetec.DesktopCommunicationUtils;
using Lornetec.Utilities.NetFramework;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareTool.DocumentPreparation.Steps;

internal record NoOpValidationStepContext(FilePath FilePath);

internal class NoOpValidationStep(PreparationCachingService cache) : PreparationStepBase<NoOpValidationStepContext, FileLoadedResult>(cache)
{
    public override PreparationStep Step => PreparationStep.NoOpValidation;

    protected override NoOpValidationStepContext PrepareStepContext(DocumentPreparationContext context, FileLoadedResult prevStepResult)
    {
        return new NoOpValidationStepContext(prevStepResult.LocalFile.FilePath);
    }

    /// <summary>
    /// Completes synchronously, and the path taken from the loaded file becomes the validated
    /// result unchanged.
    /// </summary>
    protected override Task<IPreparationResult> Run(ContextId contextId, NoOpValidationStepContext context, CancellationToken cancellationToken)
    {
        return Task.FromResult<IPreparationResult>(new ValidatedFile(context.FilePath));
    }
}
