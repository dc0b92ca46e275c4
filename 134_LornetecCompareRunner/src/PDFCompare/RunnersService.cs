using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.CompareRunner.Supervision;
using Lornetec.DesktopCommunicationUtils.Messages;
using Lornetec.Utilities.NetStandard.Disposable;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.CompareRunner.Grains.Contracts;
using log4net;

namespace Lornetec.CompareRunner.PDFCompare
{
   /// <summary>
   /// Marked Windows-only because the runner processes are held in a Win32 job object.
   /// </summary>
   [System.Runtime.Versioning.SupportedOSPlatform("windows")]
   public class RunnersService : DisposableBase, IRunnersService
   {
      private static readonly ILog Log = LogManager.GetLogger(typeof(RunnersService));

      private readonly ConcurrentDictionary<string, Runner> _runners = new ConcurrentDictionary<string, Runner>();
      private Win32JobObject _jobObject;

      private RunnerPool _availableRunnersPool;

      public void StartPools(RunnerConfig runnerConfig)
      {
         // The memory limit and the process cap are worked out before anything is created, so a
         // failing resolver leaves no job object behind.
         var memoryLimitBytes = RunnerLimits.ResolveMemoryLimit();
         var maxConcurrentRunners = RunnerLimits.ResolveConcurrencyLimit(runnerConfig.RunnerProcessMax);

         // Bytes are shown as whole megabytes. For example, 2147483648 bytes logs as 2048MB, and
         // any remainder under 1 MB is dropped.
         Log.Info($"Creating Job object with memory limit: {memoryLimitBytes / 1024ul / 1024ul}MB");
         // Every runner process made by the factory below is placed in this one job object, so
         // they all share its memory limit.
         _jobObject = new Win32JobObject(memoryLimitBytes);

         Log.Info($"Creating runner pool with max processes: {maxConcurrentRunners}");

         var runnerFactory = new RunnerFactory(runnerConfig, _jobObject, (string)CompareRunnerExecutable.Path);
         
         // Keep 2 runners warm - there are compare requests made ~8s before a compare call is
         // made so this provides minimum overhead for repeated requests
         _availableRunnersPool = RunnerPool.Create(runnerFactory, maxConcurrentRunners, warmSize: 2);
      }

      public void Reload(RunnerConfig config)
      {
         try
         {
            // The old pool, the in-flight runners and the job object are disposed before new ones
            // are built. A failure in either step is only logged, which can leave the service with
            // no pool.
            PerformDispose(true);
            StartPools(config);
         } catch (Exception e)
         {
            Log.Error("Unable to reload ", e);
         }
      }

      public async Task<TResponse> RunAsync<TResponse>(RequestBase request, CancellationToken cancellationToken = default) where TResponse : ResponseBase
      {
         return await RunAsyncInternal<TResponse>(request, cancellationToken).ConfigureAwait(false);
      }

      private async Task<TResponse> RunAsyncInternal<TResponse>(RequestBase request, CancellationToken cancellationToken) where TResponse : ResponseBase
      {
         Log.Info($"({request.ContextId}) Requesting runner from pool for request of type {request.GetType().FullName}");
         var pool = _availableRunnersPool.AssertNotNull();
            var runner = await pool.GetRunner().ConfigureAwait(false);

         // Request ids must be unique while in flight. A second request with the same id fails
         // this assert after it has already taken a runner from the pool.
         Assert.That(_runners.TryAdd(request.Id, runner), "result");

         // Used to cancel server side actual execution of a compare job when
         // the request expires or is cancelled client side.
         CancellationTokenRegistration cancellationTokenRegistration = default;

         try
         {
            // The callback is registered only once a runner is held, so a cancel has a process to
            // stop. If the token is already cancelled, Register runs the callback at once and the
            // runner is cancelled before Run starts.
            cancellationTokenRegistration = cancellationToken.Register(state => ((Runner)state).Cancel(), runner);

            return await runner.Run<TResponse>(request).ConfigureAwait(false);
         } finally
         {
            // Unregister the cancellation token
            cancellationTokenRegistration.Dispose();
            // The runner is untracked before it goes back to the pool, so a concurrent dispose
            // does not also dispose a runner that the pool now owns.
            _runners.TryRemove(request.Id, out _);
            pool.ReturnRunner(runner);
         }
      }

      /// <summary>
      /// We detect timeout by looking through the exception chain of an exception thrown from the runner. If we have a
      /// LornetecIoException that is caused by the runner being taken away by job management, then we can kind of
      /// assume that the IO exception is being caused by the expected kill and is really a timeout.
      /// Sometimes we get a TimeoutException and sometimes we get a LornetecIoException.
      /// </summary>
      private static bool DetectTimeout(Exception exception)
      {
         return exception.HasException<WorkerTimeoutException>() ||
                exception.HasException<LornetecIoException>() ||
                exception.HasException<TimeoutException>();
      }

      public TResponse Run<TResponse>(RequestBase request, CancellationToken cancellationToken = default) where TResponse : ResponseBase
      {
         // Runs the async path on the thread pool, so blocking on the result does not wait on the
         // caller's synchronization context.
         return Task.Run(() => RunAsync<TResponse>(request, cancellationToken)).GetAwaiter().GetResult();
      }

      protected override void PerformDispose(bool disposing)
      {
         if (!disposing)
         {
            return;
         }
         // The pool is disposed first so it hands out no more runners while the in-flight ones are
         // torn down.
         _availableRunnersPool?.Dispose();

         foreach (var runner in _runners.Values)
         {
            try
            {
               runner.Dispose();
            } catch (Exception e)
            {
               Log.Error("Unable to dispose Runner.", e);
            }
         }
         _runners.Clear();

         // The job object is disposed last, after every runner that was placed in it.
         _jobObject?.Dispose();
      }
   }
}
