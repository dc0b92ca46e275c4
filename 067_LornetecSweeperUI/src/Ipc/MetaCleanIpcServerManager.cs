/*
 * Owns a named-pipe server and starts it when no run task is still in progress, so a completed or
 * faulted run can be started again. Dispose requests cancellation through the server's token
 * source and then disposes the server.
 */
using System;
using System.Threading.Tasks;

using Lornetec.CompareTool.Ipc.NamedPipe;
using Lornetec.Utilities.NetStandard.Disposable;

using log4net;

namespace Lornetec.Sweeper.UI.Ipc;

internal sealed class MetaCleanIpcServerManager : IDisposable
{
    private static readonly ILog logger = LogManager.GetLogger(typeof(MetaCleanIpcServerManager));

    private readonly NamedPipeServer pipeServer;

    private Task? serverTask;

    public MetaCleanIpcServerManager(NamedPipeServer server)
    {
        pipeServer = server;
    }

    public System.Threading.WaitHandle ServerReady => pipeServer.ServerReady;

    public void RunServer()
    {
        // A task that has not completed means the server is running; a completed task, faulted or
        // not, lets a new run start.
        if (serverTask is not null && !serverTask.IsCompleted)
        {
            logger.Info("[IPC] Server is already running, skipping start");
            return;
        }

        if (serverTask is not null && serverTask.IsFaulted)
        {
            logger.Warn("[IPC] Previous server task faulted, restarting");
        }

        logger.Info("[IPC] Starting MetaClean IPC PipeServer...");
        try
        {
            // An exception thrown while starting is logged and rethrown; a failure inside the
            // returned task is seen here only as IsFaulted on a later RunServer call.
            serverTask = pipeServer.Run();
            logger.Info("[IPC] MetaClean IPC PipeServer started successfully");
        }
        catch (Exception ex)
        {
            logger.Error("[IPC] Failed to start MetaClean IPC PipeServer", ex);
            throw;
        }
    }

    private void StopTask()
    {
        // Cancellation is skipped if the server was never started, and the task is not awaited.
        if (serverTask is not null)
        {
            try
            {
                pipeServer.CancellationTokenSource.Cancel();
            }
            catch (Exception ex)
            {
                logger.Error("[IPC] Error stopping MetaClean IPC PipeServer", ex);
            }
        }
    }

    public void Dispose()
    {
        StopTask();
        // The server is disposed right after cancellation is requested, without waiting for its
        // task to end.
        pipeServer.Dispose();
    }
}
