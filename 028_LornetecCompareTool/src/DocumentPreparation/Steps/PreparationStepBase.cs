using Lornetec.DesktopCommunicationUtils;

namespace Lornetec.CompareTool.DocumentPreparation.Steps;

/// <summary>
/// A preparation step that builds its own context from the preparation context and the previous
/// step's result, and runs through the preparation cache: equal step contexts share one run.
/// </summary>
/// <typeparam name="TStepContext">The step's input; it is the cache key (with the step kind), so it must compare by value.</typeparam>
/// <typeparam name="TPrevResult">The result the previous step must have produced.</typeparam>
internal abstract class PreparationStepBase<TStepContext, TPrevResult> : IPreparationStep
    where TPrevResult : IPreparationResult
{
    private readonly PreparationCachingService cache;

    protected PreparationStepBase(PreparationCachingService cache)
    {
        this.cache = cache;
    }

    public abstract PreparationStep Step { get; }

    protected abstract TStepContext PrepareStepContext(DocumentPreparationContext context, TPrevResult prevStepResult);

    protected abstract Task<IPreparationResult> Run(ContextId contextId, TStepContext context, CancellationToken cancellationToken);

    public async Task<IPreparationResult> Run(
        ContextId contextId,
        DocumentPreparationContext context,
        IPreparationResult? prevStepResult,
        PreparationLeases leases,
        CancellationToken cancellationToken)
    {
        if (prevStepResult is not TPrevResult prev)
        {
            return new PreparationError(
                $"Step {Step} expects {typeof(TPrevResult).Name} but received {prevStepResult?.GetType().Name ?? "nothing"}");
        }

        var stepContext = PrepareStepContext(context, prev);
        var key = (Step, stepContext);

        // The lease keeps the cached run alive until the whole preparation is released.
        var lease = cache.Acquire(key, ct => Run(contextId, stepContext, ct));
        leases.Add(lease);

        var result = await lease.Task.WaitAsync(cancellationToken).ConfigureAwait(false);

        // Errors and skips marked uncached must not be served to the next request for the same input.
        if (result is PreparationError or PreparationStepSkippedUncached)
        {
            cache.Remove(key);
        }

        return result;
    }
}
