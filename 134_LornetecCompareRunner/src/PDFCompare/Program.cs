/*
 * Starts a child compare process inside a Win32 job object and passes it a server pipe identifier
 * plus two config values as command-line arguments. Each Run call then exchanges one request and
 * one response with the child over that pipe. A small state machine kept in an int moves the
 * runner between READY, ASSIGNED and CANCELLED by compare-and-swap, so callers must Claim before
 * Run and may Release afterwards. Sends share a one-slot semaphore with Cancel, which tries to
 * push a cancellation message and arms a timer that kills the process after a grace period.
 * Timeouts and I/O failures force-kill the process, and disposal tears down the timer, pipe and
 * semaphore before giving the process a short wait to exit.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.CompareRunner.Messages;
using Lornetec.CompareRunner.Supervision;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.DesktopCommunicationUtils.Messages;
using Lornetec.DesktopCommunicationUtils.Pipes;
using Lornetec.Utilities.NetFramework.Windows;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Disposable;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using Lornetec.Utilities.NetStandard.Extensions;
using JetBrains.Annotations;
using log4net;

namespace Lornetec.CompareRunner.PDFCompare
{
    /// <summary>
    /// Owns one child process and its pipe for its whole life; disposal releases both and then
    /// invokes the callback passed to the constructor.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public sealed class Runner : DisposableBase
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(Runner));

        /// <summary>
        /// Grace period between Cancel arming the kill timer and KillSub firing. For example, a
        /// Cancel at t=0 leads to a kill at t=30s unless the process has exited or the runner has
        /// been disposed by then.
        /// </summary>
        private static readonly TimeSpan OsCut = TimeSpan.FromSeconds(30);
        /// <summary>
        /// Longest time Cancel blocks waiting for the send lock. If a Run is still sending after 5
        /// seconds, the cancellation message is skipped and only the kill timer remains.
        /// </summary>
        private static readonly TimeSpan OriCut = TimeSpan.FromSeconds(5);

        private readonly Action onDispose;

        private readonly ServerPipe pipe;

        private readonly Process sub;
        /// <summary>
        /// Created disarmed, with infinite due time and period; only Cancel arms it, for a single
        /// tick with no repeat.
        /// </summary>
        private readonly Timer killer;
        /// <summary>
        /// Serializes writes to the pipe so a cancellation message from Cancel is never written
        /// while a request from Run is being sent.
        /// </summary>
        private readonly SemaphoreSlim _sendLock;

        /// <summary>
        /// The initial value 0 is READY, so a freshly constructed runner can be claimed straight
        /// away.
        /// </summary>
        private int _state; // Store as int for Interlocked  

        private readonly RunnerConfig runnerConfig;

        public Runner(
            [NotNull] RunnerConfig runnerConfig,
            [NotNull] Win32JobObject win32JobObject,
            [NotNull] string exeFullPath,
            [NotNull] Action onDispose)
        {
            this._sendLock = new SemaphoreSlim(initialCount: 1, maxCount: 1);
            this.runnerConfig = runnerConfig;
            this.onDispose = onDispose;

            // The pipe's own receive timeout is the launch timeout. Waiting for a comparison
            // result is bounded separately by ComparisonTimeout in
            // ReceiveResponseWithTimeoutHandling.
            this.pipe = new ServerPipe(receiveTimeout: this.runnerConfig.ComparisonLaunchTimeout);
            this.killer = new Timer(this.KillSub, null, Timeout.Infinite, Timeout.Infinite);

            // Passed positionally: the pipe identifier first, then the two enum values as their
            // names.
            var arguments = new[]
            {
                this.pipe.ServerPipeIdentifier,
                this.runnerConfig.WordInteropInstancePolicy.ToString(),
                          this.runnerConfig.DocxToPdfConversionEngine.ToString(),
            };

            try
            {
                // The working directory is the executable's parent directory. A Win32Exception
                // from the start is rethrown as LornetecIoException.
                this.sub = win32JobObject.StartProcessInJob(exeFullPath, exeFullPath.GetParentDir(), arguments);
            }
            catch (Win32Exception win32Exception)
            {
                // Wrap.
                throw new LornetecIoException(win32Exception);
            }

            Logger.Debug($"Compare runner process started (PID: {this.sub.Id}, Args: {string.Join(" ", arguments)})");
        }

        public int ProcessId => this.sub.Id;

        /// <summary>
        /// Any one of these conditions is enough to report the runner as not running: cancelled,
        /// exited, disposed, or the pipe has failed.
        /// </summary>
        public bool Running =>
            this.Confirmed != Confirmation.CANCELLED &&
            !this.sub.HasExited &&
            !this.Disposed &&
            !this.pipe.HasFailed;

        private Confirmation Confirmed => (Confirmation)Volatile.Read(ref this._state);
        /// <summary>
        /// Returns the state seen before the swap. The swap only happens when that value equals
        /// currently, so callers compare the result with currently to learn whether they won.
        /// </summary>
        private Confirmation ReadyIfCurrently(Confirmation newState, Confirmation currently) =>
            (Confirmation)Interlocked.CompareExchange(ref this._state, (int)newState, (int)currently);

        /// <summary>
        /// Moves READY to ASSIGNED atomically. Two concurrent claims cannot both succeed, because
        /// only one compare-exchange can see READY. Claiming from ASSIGNED or CANCELLED throws.
        /// </summary>
        public void Claim()
        {
            Confirmation prev = this.ReadyIfCurrently(Confirmation.ASSIGNED, Confirmation.READY);
            if (prev != Confirmation.READY)
            {
                throw new InvalidOperationException(
                    $"Runner PID {this.sub.Id} cannot be claimed from state {prev}.");
            }
        }

        /// <summary>
        /// Returns ASSIGNED to READY. A CANCELLED runner stays CANCELLED, so it can never be
        /// claimed again; the result of the swap is ignored.
        /// </summary>
        public void Release()
        {
            this.ReadyIfCurrently(Confirmation.READY, Confirmation.ASSIGNED);
        }

        /// <summary>
        /// Requires the ASSIGNED state. CANCELLED gives OperationCanceledException, and any other
        /// state throws InvalidOperationException before anything is sent.
        /// </summary>
        public async Task<TResponse> Run<TResponse>([NotNull] RequestBase request) where TResponse : ResponseBase
        {
            Confirmation state = this.Confirmed;
            if (state == Confirmation.CANCELLED)
            {
                throw new OperationCanceledException();
            }

            if (state != Confirmation.ASSIGNED)
            {
                throw new InvalidOperationException(
                    $"Runner PID {this.sub.Id} entered Run from state {state}; Claim was not called.");
            }

            if (!this.Running)
            {
                throw new WorkerCommunicationException(DialogPlaceholder.BuildContentWithPlaceholders(
                                     "Lornetec Desktop was not able to start a compare process due to unknown reason. \n\n Please contact your administrator. \n\n If you need more assistant, please contact us at\n{{CONTACT_PLACEHORDER}}.",
                                     "support@vendor.example")
                               );
            }

            try
            {
                return await this.PerformTransactionWithTimeout<TResponse>(request).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex.HasException<WorkerTimeoutException>() || ex.HasException<LornetecIoException>())
            {
                this.ForceKillSub();
                throw;
            }
            catch (Exception ex) when (ex.HasException<TaskCanceledException>())
            {
                throw new OperationCanceledException();
            }
            catch (Exception ex) when (!(ex is OperationCanceledException) && !(ex is LornetecIoException) && !(ex is WorkerCommunicationException))
            {
                throw new WorkerCommunicationException(DialogPlaceholder.BuildContentWithPlaceholders(
                                     "Lornetec Desktop was not able to start a compare process due to unknown reason. \n\n Please contact your administrator. \n\n If you need more assistant, please contact us at\n{{CONTACT_PLACEHORDER}}.",
                                     "support@vendor.example"),
                                 ex);
            }
        }

        /// <summary>
        /// Only acts on an alive, ASSIGNED runner. A second call, or a call on a READY runner,
        /// fails the compare-exchange and returns without sending anything.
        /// </summary>
        public void Cancel()
        {
            if (this.Disposed || this.sub.HasExited)
            {
                return;
            }

            if (this.ReadyIfCurrently(Confirmation.CANCELLED, Confirmation.ASSIGNED) != Confirmation.ASSIGNED)
            {
                return;
            }

            Logger.Info($"Sending cancellation request to PID {this.sub.Id} on request pipe; will hard-kill in {OsCut} if still running.");

            try
            {
                // The timer is armed before any attempt to send, so the kill still happens if the
                // lock is unavailable or sending hangs. ObjectDisposedException is ignored because
                // disposal may run concurrently.
                this.killer.Change(OsCut, Timeout.InfiniteTimeSpan);
            }
            catch (ObjectDisposedException)
            {
            }

            bool acquired;
            try
            {
                // This is a synchronous wait that blocks the calling thread for up to OriCut.
                acquired = this._sendLock.Wait(OriCut);
            }
            catch (ObjectDisposedException)
            {
                return;
            }

            if (!acquired)
            {
                Logger.Warn($"Could not acquire send lock to deliver cancellation to PID {this.sub.Id} within {OriCut}; relying on kill timer.");
                return;
            }

            try
            {
                // Goes over the same pipe as requests, with ComparisonId.Null as its id.
                this.pipe.Send(new CancellationRequest(ComparisonId.Null));
            }
            catch (Exception exception)
            {
                Logger.Warn("Exception while sending cancellation: " + exception);
            }
            finally
            {
                // Guarded because the semaphore may have been disposed meanwhile.
                try { this._sendLock.Release(); } catch (ObjectDisposedException) { }
            }
        }

        /// <summary>
        /// Timer callback; the state argument is unused. A late tick after disposal or process exit
        /// does nothing.
        /// </summary>
        private void KillSub(object _)
        {
            if (this.Disposed || this.sub.HasExited)
            {
                return;
            }

            Logger.Info($"Cancel grace period elapsed; force-killing PID {this.sub.Id}.");
            this.ForceKillSub();
        }


        /// <summary>
        /// Sends the request, then waits for one response and maps it. Success returns the typed
        /// response. A cancellation acknowledgement becomes OperationCanceledException. An
        /// ExceptionResponse uses its friendly message if present, otherwise the carried
        /// exception's message.
        /// </summary>
        private async Task<TResponse> PerformTransactionWithTimeout<TResponse>([NotNull] RequestBase request)
            where TResponse : ResponseBase
        {
            Logger.Info($"({request.ContextId}) About to send a {request.GetType().Name} to PID {this.sub.Id}");

            await this.SendRequestWithTimeoutHandling(request).ConfigureAwait(false);

            Logger.Info($"({request.ContextId}) Waiting for {typeof(TResponse)} from PID {this.sub.Id}");
            ResponseBase response = await this.ReceiveResponseWithTimeoutHandling(request).ConfigureAwait(false);
            Logger.Info($"({request.ContextId}) Received a response from PID {this.sub.Id}");

            switch (response)
            {
                // Success
                case TResponse tResponse:
                    return tResponse;

                // Server acknowledged that it has cancelled our request.
                // This is a normal outcome - just propagate it as OperationCancelledException.
                case OperationCancelledResponse:
                    throw new OperationCanceledException();

                // The server acknowledged that our request failed
                case ExceptionResponse exceptionResponse:
                    throw new WorkerCommunicationException(
                        exceptionResponse.FriendlyErrorMessage ?? exceptionResponse.Exception.Message,
                        exceptionResponse.Exception.ToException());

                // Unexpected response type.
                default:
                    throw new WorkerCommunicationException("response had unexpected type: " + response.GetType().Name);
            }
        }

        /// <summary>
        /// Races the pipe read against a ComparisonTimeout delay. The read uses
        /// CancellationToken.None, so it is left pending when the delay wins, and the delay is not
        /// cancelled when the read wins.
        /// </summary>
        private async Task<ResponseBase> ReceiveResponseWithTimeoutHandling([NotNull] RequestBase request)
        {
            try
            {
                Task<string> pipeTask = this.pipe.ReceiveRawAsync(CancellationToken.None);

                var timeout = Task.Delay(delay: this.runnerConfig.ComparisonTimeout);

                var t = await Task.WhenAny(pipeTask, timeout).ConfigureAwait(false);
                if (t == timeout)
                {
                    Logger.Info($"({request.ContextId}) Receiving response from PID {this.sub.Id} timed out");

                    // Wrap.
                    throw new WorkerTimeoutException(this.BuildReceiveTimeoutExceptionMessage(request));
                }

                // A cancelled read becomes OperationCancelledResponse, which
                // PerformTransactionWithTimeout turns into OperationCanceledException.
                if (t.IsCanceled)
                {
                    Logger.Info($"({request.ContextId}) Received cancellation for PID {this.sub.Id}");
                    return new OperationCancelledResponse(request);
                }

                // Reading Result does not block here, because WhenAny has already returned this
                // completed task.
                return ResponseDeserializer.ToResponseBase(pipeTask.Result);
            }
            catch (Exception ex) when (ex.HasException<TimeoutException>())
            {
                Logger.Info($"({request.ContextId}) Receiving response from PID {this.sub.Id} timed out");

                // Wrap.
                throw new WorkerTimeoutException(this.BuildReceiveTimeoutExceptionMessage(request));
            }
        }


        private async Task SendRequestWithTimeoutHandling([NotNull] RequestBase request)
        {
            // The lock is held for the whole send, including the wait on a timed-out send after
            // the kill.
            await this._sendLock.WaitAsync().ConfigureAwait(false);

            Task sendTask = null;
            try
            {
                // Checking after the lock is acquired means a Cancel that ran first stops this
                // request from being written.
                if (this.Confirmed == Confirmation.CANCELLED)
                {
                    throw new OperationCanceledException();
                }

                bool sendTimedOut = false;
                try
                {
                    sendTask = this.pipe.SendAsync(request);

                    var timeoutTask = Task.Delay(this.runnerConfig.ComparisonLaunchTimeout);

                    // The send is bounded by ComparisonLaunchTimeout, not by ComparisonTimeout.
                    if (ReferenceEquals(
                        await Task.WhenAny(sendTask, timeoutTask)
                            .ConfigureAwait(false),
                        timeoutTask))
                    {
                        sendTimedOut = true;
                    }
                    else
                    {
                        await sendTask.ConfigureAwait(false);
                    }
                }
                catch (Exception e) when (e.HasException<TimeoutException>())
                {
                    sendTimedOut = true;
                }

                if (sendTimedOut)
                {
                    Logger.Info($"({request.ContextId}) Sending request to PID {this.sub.Id} timed out");
                    // Kills the process first, then awaits the abandoned send. Its exception is
                    // observed and discarded, and the lock is not released while that send is
                    // still pending.
                    this.ForceKillSub();
                    if (sendTask != null) { try { await sendTask.ConfigureAwait(false); } catch { } }
                    throw new WorkerTimeoutException(this.BuildSendTimeoutExceptionMessage(request));
                }
            }
            finally
            {
                // Released on every path, including the cancellation throw.
                this._sendLock.Release();
            }
        }

        private string BuildSendTimeoutExceptionMessage([NotNull] RequestBase request)
        {
            return $"It looks like sending request of type" +
                   $"[{request.GetType().FullName}] did not " +
                   $"succeed - timeout of {this.runnerConfig.ComparisonLaunchTimeout} " +
                   $"exceeded. We will kill the worker process.";
        }


        private string BuildReceiveTimeoutExceptionMessage([NotNull] RequestBase request)
        {

            return $"We sent request of type[{request.GetType().FullName}] and it looks like the " +
                   $"worker subprocess did not respond: timeout of {this.runnerConfig.ComparisonTimeout} " +
                   $"has been exceeded. We will kill the compare runner process.";
        }

        #region Disposable

        /// <summary>
        /// Any exception from Kill is logged and swallowed, so callers inside catch blocks still
        /// rethrow their own exception.
        /// </summary>
        private void ForceKillSub()
        {
            try
            {
                Logger.Info($"Forcefully killing the process {this.sub.Id}...");
                this.sub.Kill();
            }
            catch (Exception ex)
            {
                Logger.Warn("Exception thrown when trying to kill the " +
                            "compare runner subprocess: " + ex);
            }
        }

        /// <summary>
        /// The timer is disposed first so KillSub cannot fire mid-teardown. The pipe and lock are
        /// closed next, then the process gets up to 2000 ms to exit before it is killed. The
        /// callback runs last, after the process object is disposed.
        /// </summary>
        protected override void PerformDispose(bool disposing)
        {
            Logger.Debug($"Disposing runner {this.sub.Id} {disposing}");

            this.killer.Dispose();
            this.pipe.Dispose();
            this._sendLock.Dispose();

            // Only kill if the process is still running after a short wait.
            try
            {
                if (!this.sub.HasExited && !this.sub.WaitForExit(2000))
                {
                    this.sub.Kill();
                }
            }
            catch (Exception ex)
            {
                Logger.Warn("Exception while ensuring runner process exited: " + ex);
            }

            this.sub.Dispose();

            this.onDispose?.Invoke();
        }

        #endregion

        /// <summary>
        /// Stored as integers in _state; READY being 0 matches the field's default value.
        /// </summary>
        private enum Confirmation
        {
            READY = 0,
            ASSIGNED = 1,
            CANCELLED = 2,
        }
    }
}
