/*
 * Wraps a named-pipe server so it is started at most once and shut down when the wrapper is
 * disposed. RunServer keeps the task returned by server.Run() in serverTask, and that task is the
 * only marker of a started server. Disposal runs PerformDispose, which first stops the server by
 * cancelling the server's own CancellationTokenSource and then disposes the server itself. A
 * cancellation thrown while starting is logged and swallowed, which leaves serverTask null so a
 * later RunServer can try again; any other start failure is rethrown.
 */
using System;
using System.Threading.Tasks;
using Lornetec.CompareTool.Ipc.NamedPipe;
using Lornetec.Utilities.NetStandard.Disposable;
using log4net;

namespace Lornetec.CompareTool.BackgroundWorker.Communication
{
    public class IpcServerManager : LockableDisposableBase
    {
        private readonly NamedPipeServer server;
        private static readonly ILog log = LogManager.GetLogger(typeof(IpcServerManager));
        private Task? serverTask;
        public IpcServerManager(NamedPipeServer server)
        {
            log.Info("[IPC] IpcServerManager constructor called");
            this.server = server;
            log.Info("[IPC] IpcServerManager constructor completed");
        }

        /// <summary>
        /// serverTask is never set back to null, so after a stop RunServer still treats the server
        /// as started and will not restart it.
        /// </summary>
        private bool IsStarted => serverTask != null;

        public void RunServer()
        {
            log.Info("[IPC] IpcServerManager.RunServer() called");
            // check for double started case:
            if (IsStarted)
            {
                log.Info("[IPC] Server is already running, skipping start");
                return;
            }
            log.Info("[IPC] Starting the PipeServer via NamedPipeServer.Run()...");
            try{
                // Only a successful return assigns the field, so if Run throws, IsStarted stays
                // false.
                serverTask = server.Run();
                log.Info("[IPC] PipeServer started successfully");
            }
            catch (OperationCanceledException e){
                log.Info($"[IPC] PipeServer start was cancelled: {e}");
                // If the server is cancelled while starting we shouldn't throw.
                return;
            }
            catch (Exception e){
                log.Error($"[IPC] Failed to start PipeServer: {e}");
                throw;
            }
        }

        private void StopServer()
        {
            // from RunServer, only actually stop if it got started prior
            if (!IsStarted)
            {
                return;
            }

            try
            {
                // Cancelling is requested before a completed task is disposed, so the run loop gets the
                // stop signal first.
                server.CancellationTokenSource.Cancel();
                // Task.Dispose throws on a task that has not finished, so a task still running is
                // left undisposed.
                if (serverTask != null && serverTask.IsCompleted)
                {
                    serverTask.Dispose();
                }
            }
            catch (System.Threading.ThreadAbortException ex)
            {
                log.Error(ex);
            }
        }

        protected override void PerformDispose(bool disposing)
        {
            // The server is disposed even when it was never started, because StopServer simply
            // returns in that case.
            StopServer();
            server.Dispose();
        }
    }
}
