using System;
using System.Threading.Tasks;
using log4net;

namespace Lornetec.CompareTool.ComparisonExecution.Tasks;

public abstract class ComparisonTaskBase<T> : IComparisonTask<T> where T : DesktopCommunicationUtils.Messages.ResponseBase
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(ComparisonTaskBase<T>));

    /// <summary>
    /// Completed exactly once, by CompleteFromBackend; callers may obtain this task through ToTask
    /// before Run is called.
    /// </summary>
    private readonly TaskCompletionSource<T> tcs = new TaskCompletionSource<T>();
    /// <summary>
    /// Not synchronized: two concurrent Run calls could both see false.
    /// </summary>
    private bool hasBeenRun;

    public abstract ComparisonStep Name { get; }

    public Task<T> ToTask()
    {
        return tcs.Task;
    }

    /// <summary>
    /// Finalizes the task initiation result. Subclasses call this from their
    /// <c>Run(...)</c> method with the initiation task obtained from
    /// <c>RunnersService.RunAsync(request, cancellationToken)</c>.
    ///
    /// Single-shot per instance: a second <c>Run(...)</c> after the first has been called
    /// returns a task faulted with <see cref="InvalidOperationException"/> immediately
    /// rather than mutating <see cref="TaskCompletionSource{T}"/> again.
    /// </summary>
    protected Task<T> SetResult(Task<T> task)
    {
        if (hasBeenRun)
        {
            return Task.FromException<T>(new InvalidOperationException(
                $"{GetType().Name}.Run is single-shot and can only be called once"));
        }
        hasBeenRun = true;
        // Not awaited on purpose; every outcome, including faults, is routed into tcs, so the
        // discarded task never faults.
        _ = CompleteFromBackend(task);
        return tcs.Task;
    }

    // ConfigureAwait(false) keeps this inner continuation off the captured SyncCtx.
    private async Task CompleteFromBackend(Task<T> task)
    {
        try
        {
            var result = await task.ConfigureAwait(false);
            tcs.SetResult(result);
        }
        catch (OperationCanceledException)
        {
            tcs.SetCanceled();
        }
        catch (Exception e)
        {
            Log.Warn($"{GetType().Name} failed", e);
            tcs.SetException(e);
            // Reading Exception marks the fault as observed, so no unobserved-task-exception event
            // fires when no caller ever awaits the task.
            _ = tcs.Task.Exception;
        }
    }
}
