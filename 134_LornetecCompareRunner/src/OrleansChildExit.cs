namespace Lornetec.CompareRunner
{
    /// <summary>
    /// Exit codes for silo child processes. The named codes correspond to bootstrap and
    /// host phases; the negative ones are Windows status codes for native crashes (access
    /// violation, stack overflow) that a managed shutdown path can't observe otherwise.
    /// </summary>
    internal static class OrleansChildExit
    {
        public const int Ok = 0;
        public const int WatchdogStopTimeout = 12;
        public const int WatchdogStopFaulted = 13;
        public const int Bootstrap = 20;
        public const int HostBuild = 21;
        public const int HostRun = 22;
        public const int UnhandledManaged = 99;

        /// <summary>
        /// Maps a child exit code to a short label for logs; unknown codes yield "unclassified".
        /// </summary>
        public static string Classify(int exitCode)
        {
            return exitCode switch
            {
                Ok => "clean",
                WatchdogStopTimeout => "watchdog-stop-timeout",
                WatchdogStopFaulted => "watchdog-stop-faulted",
                Bootstrap => "phase=bootstrap",
                HostBuild => "phase=host-build",
                HostRun => "phase=host-run",
                UnhandledManaged => "unhandled-managed",
                137 => "sigkill",
                unchecked((int)0xC0000005) => "access-violation",
                unchecked((int)0xC0000374) => "native-heap-corruption",
                unchecked((int)0xC0000094) => "divide-by-zero",
                unchecked((int)0xC00000FD) => "stack-overflow",
                _ => "unclassified",
            };
        }
    }
}
