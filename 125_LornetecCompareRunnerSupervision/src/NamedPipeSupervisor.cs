namespace Lornetec.CompareRunner.Supervision;

using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO.Pipes;
using Lornetec.Utilities.NetStandard.Disposable;

// Lets a child know that the process that set it off, went away. This is necessary where a child's
// parent process can't confer a guarantee it will be around (nix process semantics). The master
// reserves a pipe and hands its name to the child; the child connects to the pipe at startup.
// If the master goes away, its end of the pipe gets closed and the child sees EOF.
/// <summary>
/// POSIX child supervision: each spawned child connects to a named pipe reserved by the master;
/// a background task waits on <c>WaitForConnectionAsync</c> until the child connects and then sends
/// an initial payload. Closing the master end or tearing the reservation down causes the child to
/// observe EOF and exit.
/// </summary>
internal sealed class NamedPipeSupervisor : DisposableBase, IChildSupervisor
{
    /// <summary>
    /// Maps a token to a launched child together with its pipe, so that exiting or disposing can
    /// close the right pipe.
    /// </summary>
    private readonly ConcurrentDictionary<string, ChildEntry> _children = new();
    /// <summary>
    /// Pipes reserved but not yet used to start a child; Start removes each one, so a token can be
    /// used only once.
    /// </summary>
    private readonly ConcurrentDictionary<string, NamedPipeServerStream> _reserved = new();

    public string ReserveWatchdog(
        Task<ReadOnlyMemory<byte>> initialPayload)
    {
        (string name, NamedPipeServerStream server) = WatchdogPipe.Reserve(initialPayload);
        _reserved[name] = server;
        return name;
    }

    public Process Start(
        string exePath,
        string workingDir,
        IReadOnlyList<string> args,
        string watchdogToken
    )
    {
        // The token is taken out before the launch, so if a second Start reuses it, that call
        // fails here.
        if (!_reserved.TryRemove(watchdogToken, out NamedPipeServerStream? server))
        {
            throw new InvalidOperationException(
                $"Unknown watchdog token '{watchdogToken}'; call ReserveWatchdog first"
            );
        }

        var psi = new ProcessStartInfo
        {
            FileName = exePath,
            WorkingDirectory = workingDir,
            UseShellExecute = false,
            CreateNoWindow = true,
        };
        foreach (string arg in args) psi.ArgumentList.Add(arg);

        Process process;
        try
        {
            process =
                Process.Start(psi) ?? throw new InvalidOperationException(
                    "Process.Start returned null for " + exePath
                );
        }
        catch
        {
            // If the launch fails, the reserved pipe is disposed so the relay task stops and the
            // server instance is freed.
            try
            {
                server.Dispose();
            }
            catch
            {
                /* best effort */
            }

            throw;
        }

        // The entry has to be registered before the Exited handler is attached, otherwise the
        // handler might run and find nothing to remove.
        _children[watchdogToken] = new ChildEntry(process, server);
        process.EnableRaisingEvents = true;
        process.Exited += (_, _) =>
        {
            if (_children.TryRemove(watchdogToken, out ChildEntry? entry))
            {
                try
                {
                    entry.ServerPipe.Dispose();
                }
                catch
                {
                    /* best effort */
                }
            }
        };
        // If the child exited before the Exited handler was attached, that event may never fire,
        // so it is checked again here; TryRemove ensures the pipe is disposed only once.
        if (process.HasExited && _children.TryRemove(watchdogToken, out ChildEntry? entry0))
        {
            try
            {
                entry0.ServerPipe.Dispose();
            }
            catch
            {
                /* best effort */
            }
        }

        return process;
    }

    protected override void PerformDispose(bool disposing)
    {
        if (!disposing) return;

        foreach (KeyValuePair<string, NamedPipeServerStream> pair in _reserved)
        {
            try
            {
                pair.Value.Dispose();
            }
            catch
            {
                /* best effort */
            }
        }

        _reserved.Clear();

        foreach (KeyValuePair<string, ChildEntry> pair in _children)
        {
            try
            {
                // Closing the server ends gives each child EOF, so it can shut itself down before
                // the wait and the forced kill below.
                pair.Value.ServerPipe.Dispose();
            }
            catch
            {
                /* best effort */
            }
        }

        // Each child gets up to five seconds to exit on its own before its process tree is killed;
        // all of them are waited on together.
        Task[] waits = _children.Values.Select(
            entry => Task.Run(() =>
                {
                    try
                    {
                        entry.Process.WaitForExit(milliseconds: 5000);
                    }
                    catch
                    {
                        /* best effort */
                    }

                    if (!IsExited(entry.Process))
                    {
                        try
                        {
                            entry.Process.Kill(true);
                        }
                        catch
                        {
                            /* best effort */
                        }
                    }

                    try
                    {
                        entry.Process.Dispose();
                    }
                    catch
                    {
                        /* best effort */
                    }
                }
            )
        ).ToArray();
        try
        {
            // The six-second cap covers the five-second grace period plus the time to kill, so
            // disposing cannot hang on a child that does not respond.
            Task.WaitAll(waits, TimeSpan.FromSeconds(6));
        }
        catch
        {
            /* best effort */
        }

        _children.Clear();
    }

    private static bool IsExited(Process process)
    {
        try
        {
            return process.HasExited;
        }
        catch
        {
            // If the process state cannot be queried, the child is treated as exited, so no kill
            // is tried on a handle that is not usable.
            return true;
        }
    }

    private sealed record ChildEntry(Process Process, NamedPipeServerStream ServerPipe);
}
