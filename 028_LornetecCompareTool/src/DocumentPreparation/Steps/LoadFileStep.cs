/*
 * Turns the prepared input file into a local file by calling the loader service, and wraps it in a
 * FileLoadedResult for the steps that follow. The step identity is injected, so this class can
 * serve more than one preparation step. A sign-in is allowed only when that step is LoadFromDms
 * and the job is not a background job.
 */
using Lornetec.CompareTool.InputFile;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.Dms;
using Lornetec.Dms.InputFile;
using Lornetec.Utilities.NetFramework;

namespace Lornetec.CompareTool.DocumentPreparation.Steps;

internal record LoadFileStepContext(IInputFile InputFile, bool IsBackgroundJob)
{
    /// <summary>
    /// Equality compares only InputFile, so two contexts that differ only in IsBackgroundJob count
    /// as equal, and GetHashCode below matches this.
    /// </summary>
    public virtual bool Equals(LoadFileStepContext? other)
    {
        return other is not null && EqualityComparer<IInputFile>.Default.Equals(InputFile, other.InputFile);
    }

    public override int GetHashCode()
    {
        return EqualityComparer<IInputFile>.Default.GetHashCode(InputFile);
    }
}

internal class LoadFileStep(
    InputFileLoaderServiceWrapper fileLoaderService,
    PreparationCachingService cache,
    PreparationStep step)
    : PreparationStepBase<LoadFileStepContext, EmptyInitialResult>(cache)
{
    /// <summary>
    /// Reports whatever PreparationStep value was passed in. Run also checks this value to decide
    /// whether a sign-in may be allowed.
    /// </summary>
    public override PreparationStep Step => step;

    protected override LoadFileStepContext PrepareStepContext(DocumentPreparationContext context, EmptyInitialResult _)
    {
        return new LoadFileStepContext(context.InputFile, context.IsBackgroundJob);
    }

    protected override async Task<IPreparationResult> Run(
        ContextId contextId,
        LoadFileStepContext context,
        CancellationToken cancellationToken)
    {
        // A DMS load may need the user to sign in. That is allowed here, but withheld for
        // background jobs, which must not pop UI.
        var localFile = step == PreparationStep.LoadFromDms && !context.IsBackgroundJob
            ? await DmsSignInScope.RunAllowingSignIn(
                () => fileLoaderService.LoadAsync(context.InputFile, cancellationToken)).ConfigureAwait(false)
            : await fileLoaderService.LoadAsync(context.InputFile, cancellationToken).ConfigureAwait(false);

        return new FileLoadedResult(localFile);
    }
}
