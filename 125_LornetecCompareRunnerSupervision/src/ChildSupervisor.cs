namespace Lornetec.CompareRunner.Supervision;

/// <summary>
/// Process supervision for raster child processes.
/// <para>
/// On Windows, spawned children are bound to a kill-on-close Job Object, so closing the
/// master (or crashing) terminates them; <see cref="IChildSupervisor.ReserveWatchdog"/> is a no-op.
/// </para>
/// <para>
/// On POSIX, spawned children are given the name of a watchdog named pipe; the watchdog
/// reserves a named pipe server and the child connects on startup (see
/// <see cref="WatchdogPipe"/>). If the pipe is removed or closed, the child exits.
/// </para>
/// <para>
/// On Windows the kill-on-close job object bounds child memory natively (a kernel limit),
/// so <see cref="Create"/> does not add a userspace memory cap there; on POSIX it layers a
/// periodic memory poll so a child's runaway allocation is killed before the host does something
/// silly like invoking the OOM killer.
/// </para>
/// </summary>
public static class ChildSupervisor
{
    /// <summary>
    /// Creates the platform supervisor.
    /// </summary>
    /// <param name="memoryLimit">Per-child memory cap in bytes; on POSIX a child that exceeds
    /// it is killed.</param>
    public static IChildSupervisor Create(ulong memoryLimit)
    {
        // Windows takes the job-object path, where the memory limit is applied by the job itself,
        // so no polling wrapper is layered on top.
        if (OperatingSystem.IsWindows())
        {
            return new Win32JobSupervisor(memoryLimit);
        }

        // Everywhere else the pipe watchdog handles parent loss, and the memory cap is enforced by
        // wrapping it in a poller.
        IChildSupervisor inner = new NamedPipeSupervisor();
        return new MemoryCappedSupervisor(inner, memoryLimit);
    }
}
