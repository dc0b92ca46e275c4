/*
 * Reads a macOS process's physical memory footprint through libproc's proc_pid_rusage, and throws
 * a Win32Exception carrying the native error when the call fails.
 */
namespace Lornetec.CompareRunner.Supervision;

using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;

[SupportedOSPlatform("macos")]
internal static class MacProcessMemory
{
    [DllImport("libproc", SetLastError = true)]
    private static extern int proc_pid_rusage(int pid, int flavor, [Out] ulong[] buffer);

    public static ulong PhysFootprint(int pid)
    {
        // rusage_info_v0: uuid[16] + user_time + system_time + pkg_idle_wkups + interrupt_wkups
        //                 + pageins + wired/resident/phys_footprint + ... (all u64)
        ulong[] buffer = new ulong[12];
        if (proc_pid_rusage(pid, 0, buffer) != 0)
        {
            throw new Win32Exception(Marshal.GetLastPInvokeError());
        }

        // Per the layout above, the 16-byte uuid fills slots 0 and 1, which puts phys_footprint at
        // slot 9.
        return buffer[9];
    }
}
