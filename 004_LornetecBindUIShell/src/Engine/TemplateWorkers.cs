using Lornetec.Bind.Engine.Jobs;
using Lornetec.Bind.Engine.Workers;

namespace Lornetec.Bind.UI.Shell.Engine;

/// <summary>
/// Template work's own pool: one worker on the shared store, started on first use.
/// </summary>
public sealed class TemplateWorkers : IAsyncDisposable
{
    private readonly string _storeRoot;
    private readonly Lazy<Task<ShellWorkerPool>> _pool;
    private readonly CancellationTokenSource _stop = new();

    public TemplateWorkers(string storeRoot)
    {
        _storeRoot = storeRoot;
        // Lazy defaults to thread-safe creation, so concurrent first runs share one startup task.
        // A failed start stays cached, and every later run rethrows it.
        _pool = new(() => ShellWorkerPool.StartAsync(BindWorkers.WorkerPath, storeRoot,
            1, _stop.Token, BindWorkers.ReportFault));
    }

    /// <summary>TemplateChecker over this pool.</summary>
    public TemplateChecker TemplateCheck() => WorkerTemplateChecker.Through(_storeRoot, Run());

    /// <summary>This pool as a TaskRunner, started on first use.</summary>
    public TaskRunner Run() => new(async (request, ct, progress) =>
        await (await _pool.Value.ConfigureAwait(false)).Run(request, ct, progress).ConfigureAwait(false));

    public async ValueTask DisposeAsync()
    {
        // Cancel first so a startup still in progress stops before it is awaited.
        _stop.Cancel();
        // Skipped when nothing ever ran, so disposing never starts a pool. Teardown failures are
        // swallowed.
        if (_pool.IsValueCreated)
            try { await (await _pool.Value.ConfigureAwait(false)).DisposeAsync().ConfigureAwait(false); } catch (Exception) { }
        _stop.Dispose();
    }
}
