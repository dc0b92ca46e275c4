/*
 * Runs queued synchronous delegates one at a time, in order, on a single background loop, and
 * hands each result back through a task. RunAsync wraps a delegate and its token in a work item
 * and writes it to an unbounded single-reader channel. process_work drains that channel and
 * records the running thread id so IsCurrent holds during execution. DisposeAsync completes the
 * channel, so later RunAsync calls throw, and waits until items already queued have run.
 */
using System.Runtime.ExceptionServices;
using System.Threading.Channels;

namespace Lornetec.Bind.Engine.Matter;

/// <summary>Executes synchronous engine work on one dedicated thread.</summary>
internal sealed class MatterActor : IAsyncDisposable
{
    private readonly Channel<IMatterWork> work_queue =
        Channel.CreateUnbounded<IMatterWork>(new UnboundedChannelOptions { SingleReader = true });
    private readonly Task worker;
    /// <summary>
    /// Zero whenever no item is executing, so IsCurrent is false between items.
    /// </summary>
    private int worker_id;

    /// <summary>Starts the actor thread.</summary>
    public MatterActor() => worker = Task.Run(process_work);

    /// <summary>True when called from the actor thread.</summary>
    public bool IsCurrent => Volatile.Read(ref worker_id) == Environment.CurrentManagedThreadId;

    /// <summary>Queues work for the actor thread.</summary>
    /// <typeparam name="T">Result type.</typeparam>
    /// <param name="work">Synchronous work.</param>
    /// <param name="ct">Cancellation before execution.</param>
    public Task<T> RunAsync<T>(Func<CancellationToken, T> work, CancellationToken ct)
    {
        var request = new MatterWork<T>(work, ct);
        // On an unbounded channel TryWrite fails only after DisposeAsync has completed the writer.
        ObjectDisposedException.ThrowIf(!work_queue.Writer.TryWrite(request), this);
        return request.Task;
    }

    /// <summary>Stops accepting work and joins the actor thread.</summary>
    public async ValueTask DisposeAsync()
    {
        work_queue.Writer.TryComplete();
        await worker.ConfigureAwait(false);
    }

    private async Task process_work()
    {
        await foreach (var work in work_queue.Reader.ReadAllAsync().ConfigureAwait(false))
        {
            // Set per item because after each await the loop may resume on a different pool
            // thread.
            Volatile.Write(ref worker_id, Environment.CurrentManagedThreadId);
            try
            {
                work.Execute();
            }
            finally
            {
                Volatile.Write(ref worker_id, 0);
            }
        }
    }

    private abstract class IMatterWork
    {
        /// <summary>Executes the queued unit.</summary>
        public abstract void Execute();
    }

    private sealed class MatterWork<T> : IMatterWork
    {
        private readonly Func<CancellationToken, T> work;
        private readonly CancellationToken ct;
        /// <summary>
        /// Keeps callers' continuations off the worker loop, so they neither stall the queue nor
        /// see IsCurrent as true.
        /// </summary>
        private readonly TaskCompletionSource<T> completion_source =
            new(TaskCreationOptions.RunContinuationsAsynchronously);

        public MatterWork(Func<CancellationToken, T> work, CancellationToken ct)
        {
            this.work = work;
            this.ct = ct;
        }

        public Task<T> Task => completion_source.Task;

        public override void Execute()
        {
            // The token is checked only before running; once started, cancellation is up to the
            // delegate.
            if (ct.IsCancellationRequested)
            {
                completion_source.TrySetCanceled(ct);
                return;
            }

            try
            {
                completion_source.TrySetResult(work(ct));
            }
            catch (Exception ex)
            {
                // Faults only this item's task, so the loop keeps serving later items.
                completion_source.TrySetException(ex);
            }
        }
    }
}
