/*
 * Starts an owned NamedPipeServer in the background and stops it when this object is disposed.
 * RunServer stores the Task returned by Run, and that stored Task is the only running flag.
 * PerformDispose cancels the server's CancellationTokenSource, disposes the Task only if it has
 * already completed, and then disposes the server.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.CompareTool.Ipc.NamedPipe;
using Lornetec.Utilities.NetStandard.Disposable;
using log4net;

namespace Lornetec.CompareTool.BackgroundWorker
{
    public class BackgroundRequestsManager : LockableDisposableBase
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly NamedPipeServer _namedPipeServer;
        private Task _pipeServerTask;

        public BackgroundRequestsManager(NamedPipeServer server)
        {
            _namedPipeServer = server;
        }

        private bool IsServerRunning()
        {
            // Stays true after the task finishes or is cancelled, because nothing clears the
            // field, so a second RunServer call never restarts the server.
            return _pipeServerTask != null;
        }

        public void RunServer()
        {
            if (IsServerRunning())
            {
                return;
            }

            Log.Debug("Starting the PipeServer ...");
            try
            {
                _pipeServerTask = _namedPipeServer.Run();
            }
            catch (OperationCanceledException)
            {
                // ignore
            }
        }

        private void StopServer()
        {
            if (!IsServerRunning())
            {
                return;
            }

            try
            {
                _namedPipeServer.CancellationTokenSource.Cancel();
                // Task.Dispose throws for a task that has not completed, so a task that is still
                // running is left undisposed.
                if (_pipeServerTask?.IsCompleted == true)
                {
                    _pipeServerTask.Dispose();
                }
            }
            catch (ThreadAbortException ex)
            {
                Log.Error(ex);
            }
        }

        protected override void PerformDispose(bool disposing)
        {
            StopServer();
            _namedPipeServer.Dispose();
        }
    }
}
