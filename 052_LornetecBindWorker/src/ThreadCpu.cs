using System.Runtime.InteropServices;

namespace Lornetec.Bind.Worker;

/// <summary>
/// CPU time spent by the calling thread (not wall time): GetThreadTimes on Windows,
/// clock_gettime(CLOCK_THREAD_CPUTIME_ID) elsewhere.
/// </summary>
internal static partial class ThreadCpu
{
    private const int ClockThreadCpuTimeId = 3;

    public static TimeSpan Now()
    {
        if (OperatingSystem.IsWindows())
        {
            GetThreadTimes(GetCurrentThread(), out _, out _, out var kernel, out var user);
            // FILETIME counts 100-nanosecond units, the same as TimeSpan ticks.
            return TimeSpan.FromTicks(kernel + user);
        }

        clock_gettime(ClockThreadCpuTimeId, out var time);
        return TimeSpan.FromTicks(time.Seconds * TimeSpan.TicksPerSecond + time.Nanoseconds / 100);
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct TimeSpec
    {
        public long Seconds;
        public long Nanoseconds;
    }

    [LibraryImport("libc", SetLastError = true)]
    private static partial int clock_gettime(int clockId, out TimeSpec time);

    [LibraryImport("kernel32.dll")]
    private static partial nint GetCurrentThread();

    [LibraryImport("kernel32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static partial bool GetThreadTimes(nint thread, out long creation, out long exit, out long kernel, out long user);
}
