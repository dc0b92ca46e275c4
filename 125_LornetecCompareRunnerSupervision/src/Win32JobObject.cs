namespace Lornetec.CompareRunner.Supervision;

using System.Diagnostics;
using System.Runtime.Versioning;
using Infra;

/// <summary>
/// A kill-on-close Windows Job Object for runner processes: every process started through
/// <see cref="StartProcessInJob"/> is placed in this one job, so they share its memory limit, and
/// disposing the job (or the master exiting) terminates them.
/// </summary>
[SupportedOSPlatform("windows")]
public sealed class Win32JobObject : WorkerInfrastructureProcessHost
{
    private readonly IntPtr _job;

    public Win32JobObject(ulong memoryLimitBytes)
    {
        IntPtr job = IntPtr.Zero;
        GuardNativeLibraryLoaded("Win32 job", () => job = Win32Native.CreateKillOnCloseJob());
        _job = job;

        try
        {
            // The limit covers all processes in the job together.
            Win32Native.SetLimits(_job, Win32Native.JobObjectLimitKillOnJobClose | Win32Native.JobObjectLimitJobMemory, processMemoryLimit: 0, jobMemoryLimit: memoryLimitBytes);
        }
        catch
        {
            Win32Native.CloseJob(_job);
            throw;
        }
    }

    /// <summary>
    /// Starts the process and puts it in the job; if it cannot be put in the job it is killed, so no
    /// runner lives outside the job.
    /// </summary>
    public Process StartProcessInJob(string exePath, string workingDir, IReadOnlyList<string> args)
    {
        Process process = BeginWrappedProcess(exePath, workingDir, args);
        try
        {
            Win32Native.AssignProcess(_job, process.Handle);
        }
        catch
        {
            try
            {
                process.Kill(true);
            }
            catch
            {
                /* best effort */
            }

            process.Dispose();
            throw;
        }

        return process;
    }

    protected override void PerformDispose(bool disposing)
    {
        // Closing the last handle of a kill-on-close job terminates every process still in it.
        Win32Native.CloseJob(_job);
    }
}
