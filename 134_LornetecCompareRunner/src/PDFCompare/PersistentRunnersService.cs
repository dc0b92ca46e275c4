/*
 * Runs requests on a fixed pool of long-running worker tasks that share one blocking queue.
 * Callers of Run or RunAsync enqueue a request through WorkQueue.Add and then wait on a
 * TaskCompletionSource. A worker takes the item, resolves a RequestHandler from a per-request
 * scope of the pool's IoC container, and completes that source with the response, a cancellation
 * or an exception. Each queued request also keeps a linked cancellation source in Interrupts,
 * keyed by request Id, which the worker removes and disposes when it finishes. StartPools must run
 * once before any request is sent; Reload swaps in a new queue, container and workers and then
 * shuts down the old ones.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using Lornetec.CompareRunner.Messages;
using Lornetec.DesktopCommunicationUtils.Messages;
using Lornetec.Ioc;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Disposable;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using Lornetec.Utilities.NetStandard.Extensions;
using log4net;

namespace Lornetec.CompareRunner.PDFCompare;

/// <summary>
/// Maintains a pool of worker threads that attempt to handle all requests.
/// </summary>
public class PersistentRunnersService : DisposableBase, IRunnersService
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(WorkQueue));

    /// <summary>
    /// Cancelled to stop the current workers; it is replaced on Reload so that only the old
    /// generation of workers stops.
    /// </summary>
    private CancellationTokenSource _poolTokenSource;
    private WorkQueue _workQueue;
    /// <summary>
    /// Empty until StartPools or Reload fills it, and both Run methods refuse requests while it is
    /// empty.
    /// </summary>
    private List<Task> _workerTasks;

    internal record PendingRequest(
        RequestBase Request,
        TaskCompletionSource<ResponseBase> Response,
        CancellationToken CancellationToken);

    /// <summary>
    /// Queue shared by one generation of workers, together with the cancellation sources of
    /// requests not yet finished.
    /// </summary>
    internal class WorkQueue : DisposableBase
    {
        public BlockingCollection<PendingRequest> Tasks { get; } = new();
        public ConcurrentDictionary<string, CancellationTokenSource> Interrupts { get; } = new();

        public Task<ResponseBase> Add(RequestBase request, CancellationToken cancellationToken)
        {
            // Continuations run asynchronously so that awaiting callers do not resume inline on
            // the worker thread that completes the response.
            var completion = new TaskCompletionSource<ResponseBase>(
                TaskCreationOptions.RunContinuationsAsynchronously);
            // The linked source is cancelled either by the caller's token or directly through
            // Interrupts; either way the registration below cancels the caller's task, even while
            // the request is still waiting in the queue.
            var cancel = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            cancel.Token.Register(state => 
                    ((TaskCompletionSource<ResponseBase>) state).TrySetCanceled(),
                completion);
            try
            {
                Tasks.Add(new PendingRequest(request, completion, cancel.Token));
                // TryAdd does not overwrite, so when a request with the same Id is already
                // tracked, this source is not stored.
                Interrupts.TryAdd(request.Id, cancel);
            }
            catch (InvalidOperationException e)
            {
                // should only throw if Tasks has been marked as complete for adding
                completion.TrySetException(e);
                // The request never reached the queue, so its linked source is disposed here
                // rather than by a worker.
                cancel.Dispose();
            }

            return completion.Task;
        }

        protected override void PerformDispose(bool disposing)
        {
            if (!disposing) return;
            // CompleteAdding makes the consuming enumeration below stop once the remaining items
            // are drained instead of blocking, and each request still queued gets a cancelled
            // response.
            Tasks.CompleteAdding();
            foreach (var t in Tasks.GetConsumingEnumerable())
            {
                t.Response.TrySetCanceled();
            }

            // Cancelling the tracked sources reaches running handlers through their tokens; a
            // worker may already have disposed a source, so ObjectDisposedException is ignored.
            Interrupts.ForEach(kv =>
            {
                try
                {
                    kv.Value.Cancel();
                }
                catch (ObjectDisposedException)
                {
                }
            });
            Tasks.Dispose();
        }
    }

    /// <summary>
    /// Sets up the worker threads.
    /// </summary>
    public void StartPools(RunnerConfig runnerConfig)
    {
        Assert.That(_workerTasks.Count == 0, "StartPools called with workers already created, call Reload instead.");

        // Each generation of workers gets its own container built from the config, shared by all
        // of its workers.
        var container = CreateCompareContainer(runnerConfig);
        var resolvedPoolningFactor = RunnerLimits.ResolveConcurrencyLimit(runnerConfig.RunnerProcessMax);
        Log.Info($"Starting pool with {resolvedPoolningFactor} workers");

        var factory = new TaskFactory();
        // Starts one long-running task per resolved worker count; each worker reads from the queue
        // field and stops on the pool token.
        _workerTasks = Enumerable.Range(0, resolvedPoolningFactor)
            .Select(id => factory.StartNew(() => Run(container, _workQueue, id, _poolTokenSource),
                TaskCreationOptions.LongRunning))
            .ToList();

        Log.Info("Worker pool ready");
    }

    /// <summary>
    /// Restarts the worker pool with a new runner configuration.
    /// </summary>
    public void Reload(RunnerConfig config)
    {
        // The old queue and token are kept so the previous workers can be shut down after the new
        // ones are running.
        var oldPoolTokenSource = _poolTokenSource;
        var oldWorkQueue = _workQueue;
        
        _workQueue = new WorkQueue();
        _poolTokenSource = new CancellationTokenSource();

        var resolvedPoolningFactor = RunnerLimits.ResolveConcurrencyLimit(config.RunnerProcessMax);

        var container = CreateCompareContainer(config);
        Log.Info($"Restarting pool with {resolvedPoolningFactor} workers");

        var factory = new TaskFactory();
        _workerTasks = Enumerable.Range(0, resolvedPoolningFactor)
            .Select(id => factory.StartNew(() => Run(container, _workQueue, id, _poolTokenSource),
                TaskCreationOptions.LongRunning))
            .ToList();

        // Disposing the old queue cancels the requests still waiting in it and interrupts those
        // running; cancelling the old token then ends the old workers' loops.
        oldWorkQueue.Dispose();
        oldPoolTokenSource.Cancel();
        Log.Info("Worker pool ready");
    }

    /// <summary>
    /// Creates the DI container used by the workers, with the compare and license validation modules.
    /// </summary>
    /// <returns>A loaded and started container.</returns>
    private static IocContainer CreateCompareContainer(RunnerConfig runnerConfig)
    {
        var wordInteropPolicy = new Office.Word.WordInteropPolicy { InstancePolicy = runnerConfig.WordInteropInstancePolicy };

        var compareModule = new CompareRunnerModule(
            wordInteropPolicy,
            runnerConfig.DocxToPdfConversionEngine);
        var licenseModule = new CompareTool.Licensing.CompareToolLicenseValidationModule();
        var iocContainer = new IocContainer();
        iocContainer.LoadAndStart(compareModule, licenseModule);
        return iocContainer;
    }

    /// <summary>
    /// Worker thread function, takes requests from the queue and passes them to a RequestHandler.
    /// </summary>
    /// <param name="container">Dependency container</param>
    /// <param name="requestQueue">Work queue</param>
    /// <param name="id"></param>
    /// <param name="stopSignal"></param>
    private static void Run(
        IocContainer container, WorkQueue requestQueue, int id, CancellationTokenSource stopSignal)
    {
        var sw = new Stopwatch();
        Log.Info($"({id}) Worker started on thread {Thread.CurrentThread.Name}");
        while (!stopSignal.IsCancellationRequested)
        {
            PendingRequest? pending = null;
            try
            {
                // Waits with no timeout; cancelling stopSignal throws OperationCanceledException,
                // which the outer catch absorbs while pending is null, and the loop then exits. A
                // false result, when the queue is complete and empty, goes back to the stop check.
                if (!requestQueue.Tasks.TryTake(out pending, -1, stopSignal.Token))
                {
                    continue;
                }

                var request = pending.Request;
                var requestName = request.GetType().Name;
                Log.Info($"({request.ContextId}) Processing {requestName} on worker {id}");
                sw.Restart();
                // The scope is disposed at the end of each iteration, including when a cancelled
                // request is discarded below.
                using var scope = RequestScope.Start(container, request);
                var worker = scope.Get<RequestHandler>();
                // A request cancelled while it waited in the queue is discarded without calling
                // the handler; its caller's task was already cancelled by the token registration.
                if (pending.CancellationToken.IsCancellationRequested)
                {
                    Log.Info($"({request.ContextId}) Task cancelled, discarding {requestName}.");
                    if (requestQueue.Interrupts.TryRemove(request.Id, out var cancel))
                        cancel.Dispose();

                    pending.Response.TrySetCanceled();
                    continue;
                }

                try
                {
                    // The linked token is passed on so the handler can observe cancellation by the
                    // caller or by disposal of the queue.
                    var response = worker.Handle(request, pending.CancellationToken);
                    Log.Info(
                        $"({request.ContextId}) {requestName} completed on worker {id}, elapsed {sw.ElapsedMilliseconds / 1000.0}s");
                    pending.Response.TrySetResult(response);
                }
                catch (TaskCanceledException)
                {
                    // Only TaskCanceledException maps to cancellation; any other exception,
                    // including a plain OperationCanceledException, reaches the next catch and
                    // faults the response.
                    pending.Response.TrySetCanceled();
                }
                catch (Exception e)
                {
                    pending.Response.TrySetException(e);
                }

                // Removing the entry ends tracking, so a later Dispose of the queue no longer
                // cancels this source.
                if (requestQueue.Interrupts.TryRemove(pending.Request.Id, out var interrupt))
                    interrupt.Dispose();
            }
            catch (Exception e)
            {
                // Failures outside handling, such as creating the scope or resolving the handler,
                // fault the pending response; when TryTake itself threw, pending is still null and
                // nothing is completed.
                pending?.Response.TrySetException(e);
            }
        }

        Log.Info($"({id}) Worker terminating on {Thread.CurrentThread.Name}");
    }

    /// <summary>
    /// Allows task to be sent asynchronously and request/response correlated.
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    public async Task<TResponse> RunAsync<TResponse>(
        RequestBase request,
        CancellationToken cancellationToken = default)
        where TResponse : ResponseBase
    {
        // Checked before enqueueing, so an already-cancelled call never reaches the queue.
        cancellationToken.ThrowIfCancellationRequested();
        // Fails when StartPools has not been called, since the constructor leaves the worker list
        // empty.
        Assert.That(_workerTasks.Count > 0, "Task sent to empty worker pool");
        try
        {
            var task = _workQueue.Add(request, cancellationToken);
            var response = await task.ConfigureAwait(false);
            Log.Info($"({request.ContextId}) Request {request.Id} got response of type {response.GetType().Name}");
            return GetResultFromResponse<TResponse>(response);
        }
        catch (TaskCanceledException e)
        {
            // A cancelled completion source surfaces as TaskCanceledException when awaited; it is
            // rethrown as OperationCanceledException, keeping only the message.
            throw new OperationCanceledException(e.Message);
        }
    }

    public TResponse Run<TResponse>(
        RequestBase request,
        CancellationToken cancellationToken = default)
        where TResponse : ResponseBase
    {
        cancellationToken.ThrowIfCancellationRequested();
        Assert.That(_workerTasks.Count > 0, "Task sent to empty worker pool");
        var task = _workQueue.Add(request, cancellationToken);
        try
        {
            // Blocks the calling thread until a worker completes the response;
            // GetAwaiter().GetResult throws the TaskCanceledException itself rather than an
            // AggregateException.
            var response = task.GetAwaiter().GetResult();
            return GetResultFromResponse<TResponse>(response);
        }
        catch (TaskCanceledException e)
        {
            throw new OperationCanceledException(e.Message);
        }
    }

    private static TResponseType GetResultFromResponse<TResponseType>(ResponseBase response)
        where TResponseType : ResponseBase
    {
        // ReSharper disable once ConvertSwitchStatementToSwitchExpression
        switch (response)
        {
            // The requested type is matched first, so if TResponseType were ExceptionResponse,
            // such a response would be returned, not thrown.
            case TResponseType t:
                return t;
            case OperationCancelledResponse:
                throw new OperationCanceledException();
            case ExceptionResponse exceptionResponse:
                // For example, Run<PptxViewerPdfResponse> given an ExceptionResponse throws
                // WorkerCommunicationException with its FriendlyErrorMessage or, when that is
                // null, the carried exception's message.
                throw new WorkerCommunicationException(exceptionResponse.FriendlyErrorMessage ?? exceptionResponse.Exception.Message, exceptionResponse.Exception.ToException());
            default:
                throw new WorkerCommunicationException("response had unexpected type: " + response.GetType().Name);
        }
    }

    public PersistentRunnersService()
    {
        _poolTokenSource = new CancellationTokenSource();
        _workQueue = new WorkQueue();
        _workerTasks = new List<Task>();
    }

    protected override void PerformDispose(bool disposing)
    {
        // When called from a finalizer, nothing is released.
        if (!disposing) return;
        // The queue is disposed before the token is cancelled, so waiting requests are cancelled
        // and running ones interrupted before the workers are told to stop.
        _workQueue.Dispose();
        _poolTokenSource.Cancel();
    }
}
