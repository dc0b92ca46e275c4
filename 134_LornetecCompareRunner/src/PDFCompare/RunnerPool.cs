/*
 * Pools runners across three bounded queues whose tokens together stand for poolSize slots.
 * Returned runners go to the primary queue, runners started ahead of demand wait in the warm
 * queue, and empty expand tokens in the reserve queue mark slots not yet filled. GetRunner takes a
 * token and tops up the warm queue when claims outrun ready runners. When claims drop to zero, a
 * debounced timer shrinks the ready runners back to warmSize, and OnDispose, handed to each runner
 * as its dispose callback, refills slots.
 */
using System.Collections.Concurrent;
using Lornetec.Utilities.NetStandard.Disposable;
using Lornetec.Utilities.NetStandard.Extensions;
using log4net;

namespace Lornetec.CompareRunner.PDFCompare;

public sealed class RunnerPool : DisposableBase
{
    private static readonly ILog log = LogManager.GetLogger(typeof(RunnerPool));
    /// <summary>
    /// Delay after the last runner comes back before idle runners beyond warmSize are disposed; any
    /// new claim cancels it.
    /// </summary>
    private static readonly TimeSpan ReturnToResetDebounce = TimeSpan.FromSeconds(5);
    private readonly RunnerFactory factory;
    private readonly BlockingCollection<RunnerToken> primaryPool;
    private readonly BlockingCollection<RunnerToken> warmPool;
    private readonly BlockingCollection<RunnerToken>? reservePool;
    private readonly BlockingCollection<RunnerToken>[] allPools;
    private readonly int warmSize;
    private readonly Timer resetTimer;
    private int claimedCount;

    private RunnerPool(RunnerFactory factory, int poolSize, int warmSize)
    {
        this.factory = factory;
        this.warmSize = warmSize;
        resetTimer = new Timer(ResetTimerElapsed, null, Timeout.Infinite, Timeout.Infinite);

        primaryPool = new BlockingCollection<RunnerToken>(poolSize);
        warmPool = new BlockingCollection<RunnerToken>(poolSize);

        int initialWarmSize = warmSize;
        for (int i = 0; i < initialWarmSize; i++)
        {
            warmPool.Add(NewToken());
        }

        // Create caps warmSize at poolSize, so this is never negative; for example, poolSize 4 and
        // warmSize 2 give two warm runners and two expand tokens.
        int reserveSize = poolSize - initialWarmSize;
        reservePool = reserveSize > 0 ? new BlockingCollection<RunnerToken>(reserveSize) : null;

        for (int i = 0; i < reserveSize; i++)
        {
            reservePool?.Add(NewExpandToken());
        }

        // Order matters because TakeFromAny prefers earlier queues, so returned runners are reused
        // before warm ones and expand tokens are used last.
        allPools = new[] { primaryPool, warmPool, reservePool }.WhereNotNull().ToArray();
    }

    public static RunnerPool Create(RunnerFactory factory, int poolSize, int warmSize = 2) => new(factory, poolSize, Math.Min(warmSize, poolSize));

    public Task<Runner> GetRunner()
    {
        ThrowIfDisposed();
        return Task.Run(NextRunner);

        async Task<Runner> NextRunner()
        {
            BlockingCollection<RunnerToken>.TakeFromAny(allPools, out RunnerToken token);
            int claimed = Interlocked.Increment(ref claimedCount);

            resetTimer.Change(-1, -1);
            // For example, with poolSize 4 and warmSize 2, the second claim empties the warm
            // queue, leaving 0 ready against 2 claimed, so an expand token becomes a new warming
            // runner.
            TryExpand(claimed);

            Runner runner;
            try
            {
                // An expand token carries no runner, so one is created synchronously; a warm or
                // returned token is awaited until its start task finishes.
                runner = token.Runner is null
                    ? CreateRunner()
                    : await token.Runner.ConfigureAwait(false);
            }
            catch
            {
                // No runner exists, so its slot is handed back and the claim is released.
                OnDispose();
                ResetReturned();
                throw;
            }
            runner.Claim();
            return runner;
        }
    }

    public void ReturnRunner(Runner runner)
    {
        runner.Release();
        if (Disposed || !runner.Running)
        {
            runner.Dispose();
            ResetReturned();
            return;
        }

        try
        {
            // TryAdd fails if the bounded queue is full and throws once CompleteAdding has run
            // during disposal; either way the runner is disposed below.
            if (primaryPool.TryAdd(new RunnerToken(Task.FromResult(runner))))
            {
                ResetReturned();
                return;
            }
        }
        catch (InvalidOperationException)
        {
            // Adding runners can be be cancelled by disposal.
        }

        runner.Dispose();
        ResetReturned();
    }

    private void ResetReturned()
    {
        if (Interlocked.Decrement(ref claimedCount) == 0)
        {
            resetTimer.Change(ReturnToResetDebounce, Timeout.InfiniteTimeSpan);
        }
    }

    private void ResetTimerElapsed(object? state)
    {
        if (Disposed)
        {
            return;
        }

        // A claim may have arrived after the timer was armed, in which case idle runners are kept.
        if (Volatile.Read(ref claimedCount) != 0)
        {
            return;
        }

        // Cancalled disposal might have shifted runners to the
        // disposed pools.
        try
        {
            Shrink();
        }
        catch (ObjectDisposedException)
        {
        }
    }

    private Runner CreateRunner() => factory.Create(OnDispose);
    private RunnerToken NewToken() => new(Task.Run(CreateRunner));
    private static RunnerToken NewExpandToken() => default;

    /// <summary>
    /// Moves one slot from reserve to warm only when primary and warm together hold fewer tokens
    /// than outstanding claims, so a burst is met by starting runners ahead of the next request.
    /// </summary>
    private void TryExpand(int claimed)
    {
        if (reservePool is null)
        {
            return;
        }

        if (primaryPool.Count + warmPool.Count >= claimed)
        {
            return;
        }

        if (!reservePool.TryTake(out RunnerToken expandToken))
        {
            return;
        }

        var token = NewToken();
        try
        {
            if (warmPool.TryAdd(token))
            {
                // Expand operation was successful, don't replace the token.
                return;
            }
        }
        catch (InvalidOperationException)
        {
            // Adding runners can be be cancelled by disposal.
        }

        // On failure the started runner is disposed and the expand token put back, so the slot
        // count stays the same.
        DisposeToken(token);
        reservePool.TryAdd(NewExpandToken());
    }

    private void Shrink()
    {
        // Disposes warm tokens before primary ones until at most warmSize remain; for example,
        // with warmSize 2 and five ready tokens, three are disposed.
        while (primaryPool.Count + warmPool.Count > warmSize)
        {
            if (warmPool.TryTake(out RunnerToken token))
            {
                DisposeToken(token);
            }
            else if (primaryPool.TryTake(out token))
            {
                DisposeToken(token);
            }
            else
            {
                return;
            }
        }
    }

    /// <summary>
    /// Runs when a slot loses its runner, refilling the warm queue if fewer than warmSize are ready
    /// and otherwise returning the slot to reserve as an expand token.
    /// </summary>
    private void OnDispose()
    {
        if (Disposed)
        {
            return;
        }

        if (primaryPool.Count + warmPool.Count < warmSize)
        {
            var token = NewToken();
            try
            {
                if (warmPool.TryAdd(token))
                {
                    return;
                }
            }
            catch (InvalidOperationException)
            {
                // Adding runners can be be cancelled by disposal.
            }

            DisposeToken(token);
        }

        reservePool?.TryAdd(NewExpandToken());
    }

    protected override void PerformDispose(bool disposing)
    {
        if (!disposing)
        {
            return;
        }

        resetTimer.Dispose();
        reservePool?.Dispose();

        // CompleteAdding lets the consuming enumerable end once the queue is drained instead of
        // waiting for new tokens.
        warmPool.CompleteAdding();
        warmPool.GetConsumingEnumerable()
            .ForEach(DisposeToken);
        warmPool.Dispose();

        primaryPool.CompleteAdding();
        primaryPool.GetConsumingEnumerable()
            .ForEach(DisposeToken);
        primaryPool.Dispose();
    }

    /// <summary>
    /// Disposal is chained onto the start task and runs only if the runner started successfully;
    /// expand tokens have no task and need nothing.
    /// </summary>
    private static void DisposeToken(RunnerToken token) => token.Runner?.ContinueWith(
        t => t.Result.Dispose(),
        TaskContinuationOptions.OnlyOnRanToCompletion);

    /// <summary>
    /// Track whether this is a preallocation or a replacement.
    /// </summary>
    /// <param name="Runner">Running or in-flight runner. Null on expand.</param>
    private readonly record struct RunnerToken(Task<Runner>? Runner);
}
