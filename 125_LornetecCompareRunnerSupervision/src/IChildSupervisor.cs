namespace Lornetec.CompareRunner.Supervision;

using System.Diagnostics;

using Lornetec.Utilities.NetStandard.Disposable;

/// <summary>
/// Manages lifetime of child processes so that they exit when the master goes away. On Windows this is a kill-on-close Job Object;
/// on POSIX this is a named-pipe watchdog.
/// </summary>
public interface IChildSupervisor : IDisposable
{
    /// <summary>
    /// Reserves a watchdog channel and returns an opaque token for <see cref="Start"/>, pinning the
    /// payload before any child is launched. Where a watchdog channel is used, the payload is sent
    /// to the child once it connects.
    /// </summary>
    string ReserveWatchdog(Task<ReadOnlyMemory<byte>> initialPayload);

    /// <summary>
    /// Starts a process whose lifetime is bound to this supervisor using the watchdog reserved by
    /// <see cref="ReserveWatchdog"/>.
    /// </summary>
    Process Start(
        string exePath,
        string workingDir,
        IReadOnlyList<string> args,
        string watchdogToken
    );
}
