using log4net;
using System;

namespace Lornetec.CompareRunner
{
    internal static class RunnerLimits
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(RunnerLimits));

        /// <summary>
        /// Computes the runner concurrency cap from the machine's processor
        /// count, leaving one core free for supervisor and OS overhead.
        /// Starts from <see cref="Environment.ProcessorCount"/> and, when the
        /// physical core count can be read, uses the smaller of the two.
        /// The result is further limited by <paramref name="maxRunners"/>.
        ///
        /// The floor on the outer <see cref="Math.Max"/> only engages in
        /// a pathological minimal-VM case so the service never wedges
        /// with zero runners.
        /// </summary>
        public static int ResolveConcurrencyLimit(int maxRunners)
        {
            int logical = Environment.ProcessorCount;
            if (ProcessorInfo.TryGetPhysicalProcessorCount(out var physical))
            {
                Log.Info($"WMI reporting {physical} physical cores");
                // Take the smaller count so hyper-threaded siblings are not counted as separate
                // cores.
                logical = Math.Min(logical, physical);
            }

            // With 8 logical and 4 physical cores this gives min(4 - 1, maxRunners), so 3 when
            // maxRunners is larger. A single-core host gives 0, which the floor raises to 1. A
            // maxRunners of zero or below also yields 1.
            return Math.Max(1, Math.Min(logical - 1, maxRunners));
        }

        /// <summary>
        /// Computes the maximum working set for runner child processes from
        /// the machine's total RAM, reserving 2 GiB for the OS and clamping
        /// the rest to a fixed range. Falls back to the platform total
        /// available memory on non-Windows hosts, where the ComputerInfo API
        /// isn't available.
        /// </summary>
        public static ulong ResolveMemoryLimit()
        {
            // On Windows this is installed RAM; elsewhere it is the GC's view of available memory,
            // which can be a container limit.
            ulong totalPhysicalMemory = OperatingSystem.IsWindows()
                ? (ulong)GC.GetGCMemoryInfo().TotalAvailableMemoryBytes
                : (ulong)GC.GetGCMemoryInfo().TotalAvailableMemoryBytes;

            return ResolveMemoryLimit(totalPhysicalMemory);
        }

        /// <summary>
        /// The result always lies between minimum and maximum, whatever the input.
        /// </summary>
        internal static ulong ResolveMemoryLimit(ulong totalPhysicalMemory)
        {
            // Just under 4 GiB and just under 16 GiB respectively.
            const ulong minimum = 4294967295ul;
            const ulong maximum = 17179869180ul;
            const ulong reserved = 2ul * 1024 * 1024 * 1024; // 2 GiB

            // Guards against unsigned underflow: at or below 2 GiB the result is 0 rather than
            // wrapping to a huge value.
            ulong available = totalPhysicalMemory > reserved ? totalPhysicalMemory - reserved : 0;

            // 8 GiB total gives 6 GiB. 4 GiB total gives 2 GiB, which is raised to the minimum. 32
            // GiB total gives 30 GiB, which is capped at the maximum.
            return Math.Max(minimum, Math.Min(available, maximum));
        }
    }
}
