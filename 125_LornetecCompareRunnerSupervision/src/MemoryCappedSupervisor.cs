/*
 * Wraps another supervisor and checks each started child's memory every two seconds on a timer
 * thread, killing the whole process tree of any child over the byte limit. Reserving and starting
 * pass straight to the inner supervisor. Start also records the process by PID so the poll can
 * find it. Exited children are dropped from that record during polling, and disposal stops the
 * timer before disposing the inner supervisor.
 */
namespace Lornetec.CompareRunner.Supervision;

using System.Collections.Concurrent;
using System.Diagnostics;
using Lornetec.Utilities.NetStandard.Disposable;
using log4net;

internal sealed class MemoryCappedSupervisor : DisposableBase, IChildSupervisor
{
    private static readonly ILog s_log = LogManager.GetLogger(typeof(MemoryCappedSupervisor));
    private static readonly TimeSpan s_pollInterval = TimeSpan.FromSeconds(2);

    private readonly IChildSupervisor _inner;
    private readonly ulong _memoryLimit;
    /// <summary>
    /// Keyed by PID and concurrent because Start and the timer callback run on different threads,
    /// and PollOnce removes entries while it enumerates.
    /// </summary>
    private readonly ConcurrentDictionary<int, Process> _children = new();
    private readonly Timer _timer;

    public MemoryCappedSupervisor(IChildSupervisor inner, ulong memoryLimit)
    {
        _inner = inner;
        _memoryLimit = memoryLimit;
        // The first poll runs one interval after construction, not immediately.
        _timer = new Timer(Poll, state: null, dueTime: s_pollInterval, period: s_pollInterval);
    }

    public string ReserveWatchdog(
        Task<ReadOnlyMemory<byte>> initialPayload)
    {
        return _inner.ReserveWatchdog(initialPayload);
    }

    public Process Start(
        string exePath,
        string workingDir,
        IReadOnlyList<string> args,
        string watchdogToken
    )
    {
        Process process = _inner.Start(exePath, workingDir, args, watchdogToken);
        _children[process.Id] = process;
        return process;
    }

    private void Poll(object? state)
    {
        try
        {
            // Every exception is caught, because one escaping a thread-pool timer callback would
            // terminate the process.
            PollOnce();
        }
        catch (Exception ex)
        {
            s_log.Error("Memory cap poll failed", ex);
        }
    }

    private void PollOnce()
    {
        foreach ((int pid, Process process) in _children)
        {
            ulong bytes;
            try
            {
                // Refresh comes first so that HasExited and WorkingSet64 are not stale cached
                // values.
                process.Refresh();
                if (process.HasExited)
                {
                    _children.TryRemove(pid, out _);
                    continue;
                }

                bytes = GetMemoryBytes(process);
            }
            catch (Exception ex)
            {
                s_log.Warn($"Child PID {pid} memory read failed: {ex.Message}");
                continue;
            }

            // The comparison is strict, so a child using exactly the limit survives.
            if (bytes > _memoryLimit)
            {
                Enforce(pid, process, bytes);
            }
        }
    }

    private static ulong GetMemoryBytes(Process process)
    {
        if (OperatingSystem.IsMacOS())
        {
            return MacProcessMemory.PhysFootprint(process.Id);
        }

        return (ulong)process.WorkingSet64;
    }

    private void Enforce(int pid, Process process, ulong bytes)
    {
        s_log.Warn(
            $"Child PID {pid} uses {bytes / 1024 / 1024}MB, over the {_memoryLimit / 1024 / 1024}MB limit; killing"
        );
        try
        {
            // Kill(true) also kills descendants; the entry stays until a later poll sees the
            // process exited.
            process.Kill(true);
        }
        catch (Exception ex)
        {
            s_log.Warn($"Child PID {pid} kill incomplete: {ex.Message}");
        }
    }

    protected override void PerformDispose(bool disposing)
    {
        if (!disposing)
        {
            return;
        }

        // Disposing the timer first keeps new polls from starting while the children are torn
        // down.
        _timer.Dispose();
        _children.Clear();
        _inner.Dispose();
    }
}
