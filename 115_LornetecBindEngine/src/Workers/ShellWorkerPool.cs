using Lornetec.Bind.Engine.Jobs;

namespace Lornetec.Bind.Engine.Workers;

/// <summary>
/// The pool plus its scratch folder and dispatcher. On dispose the pool goes first —
/// a worker must be gone before its scratch goes.
/// </summary>
public sealed class ShellWorkerPool : IAsyncDisposable
{
    private readonly IDisposable _scratch;
    private readonly TaskDispatcher _dispatcher;
    private readonly PipeWorkerPool _pool;
    private readonly Jobs.TaskRunner _runner;

    private ShellWorkerPool(IDisposable scratch, PipeWorkerPool pool, TaskDispatcher dispatcher)
    {
        _scratch = scratch;
        _pool = pool;
        _dispatcher = dispatcher;
        _runner = Jobs.GenerateOptions.Through(dispatcher);
    }

    /// <summary>The pool itself.</summary>
    public PipeWorkerPool Pool => _pool;

    /// <summary>Runs tasks through the memory-capped dispatcher.</summary>
    public Jobs.TaskRunner Run => _runner;

    public static async Task<ShellWorkerPool> StartAsync(
        string workerPath,
        string storeRoot,
        int count,
        CancellationToken ct,
        Action<WorkerFault>? report = null)
    {
        // Scratch is started before the pool and at the same path given as ScratchRoot.
        var scratch = EngineScratch.Start(Path.Combine(storeRoot, "tmp"));
        var options = new PipeWorkerPoolOptions
        {
            WorkerPath = workerPath,
            ScratchRoot = Path.Combine(storeRoot, "tmp"),
        };

        var pool = new PipeWorkerPool(options);
        try
        {
            // Scratch already exists here, so a start failure must release it below.
            await pool.StartAsync(count, ct).ConfigureAwait(false);
        }
        catch (Exception)
        {
            // A pool that failed to start is disposed, then the scratch goes — the same
            // order the dispose path uses.
            await pool.DisposeAsync().ConfigureAwait(false);

            scratch.Dispose();

            throw;
        }

        // Without a report sink the pool runs unwrapped.
        IWorkerPool chosen = report is null ? pool : new ReportingWorkerPool(pool, report);

        var dispatcher = new TaskDispatcher(
            chosen,
            new DispatcherOptions { MemoryCapBytes = (long)options.MemoryLimit });

        return new ShellWorkerPool(scratch, pool, dispatcher);
    }

    public async ValueTask DisposeAsync()
    {
        // The dispatcher goes before the pool it sends tasks to; the scratch goes last, after
        // every worker.
        _dispatcher.Dispose();

        await _pool.DisposeAsync().ConfigureAwait(false);

        _scratch.Dispose();
    }
}
