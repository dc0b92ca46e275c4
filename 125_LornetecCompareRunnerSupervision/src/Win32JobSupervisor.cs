namespace Lornetec.CompareRunner.Supervision;

using System.Diagnostics;
using System.Runtime.Versioning;
using Infra;

// Resource isolation for children. This prevents one rogue process exhausting memory to the extent
// that everything else goes down. Uses Windows Job Objects.
/// <summary>
/// Windows child supervision via a kill-on-close Job Object (<see cref="Win32Native"/>): children run in their own process
/// group bound to this object; closing the parent tears them down.
/// </summary>
[SupportedOSPlatform("windows")]
internal sealed class Win32JobSupervisor : WorkerInfrastructureProcessHost, IChildSupervisor
{
    public Win32JobSupervisor(ulong memoryLimitBytes)
    {
        // The job object is created and assigned before any child is started, so that every later
        // child starts inside it.
        GuardNativeLibraryLoaded("Win32 job", () => Win32Native.AssignChildProcessesToJobObject());

        // The memory cap is enforced by the job itself, which is why ChildSupervisor adds no
        // poller on Windows.
        Win32Native.SetJobMaximumBytesAllocated(memoryLimitBytes);
    }

    // Win32 accepts no watchdog token. Since we have a job object and such for Win32 this isn't
    // needed but some kind of guard needs to be there to be shape compatible with the logic
    // elsewhere.
    public string ReserveWatchdog(
        Task<ReadOnlyMemory<byte>> initialPayload)
    {
        // An empty token is the only value Start accepts; the payload is ignored because there is
        // no pipe to send it on.
        return string.Empty;
    }

    public Process Start(
        string exePath,
        string workingDir,
        IReadOnlyList<string> args,
        string watchdogToken
    )
    {
        if (!string.IsNullOrEmpty(watchdogToken))
        {
            // Any non-empty token could only have come from a pipe supervisor, so mixing the two
            // is rejected.
            throw new InvalidOperationException("Unsupported watchdog token for the win32 supervisor");
        }

        return BeginWrappedProcess(exePath, workingDir, args);
    }
}
