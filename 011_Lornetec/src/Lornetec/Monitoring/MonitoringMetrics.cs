/*
 * Metric names for tracked events: attempts, file sizes, page and character counts and rates, and
 * process performance figures.
 */
namespace Lornetec.Monitoring
{
    public static class MonitoringMetrics
    {
        public const string AttemptNumber = nameof(AttemptNumber);
        /// <summary>
        /// The values drop the Kb suffix of the member names, "FileSizeLeft" and "FileSizeRight",
        /// so the reported name doesn't state the unit.
        /// </summary>
        public const string FileSizeLeftKb = "FileSizeLeft";
        public const string FileSizeRightKb = "FileSizeRight";
        public const string PagesCountLeft = nameof(PagesCountLeft);
        public const string PagesCountRight = nameof(PagesCountRight);
        public const string PagesCountSum = nameof(PagesCountSum);
        public const string PagesPerSecond = nameof(PagesPerSecond);
        public const string CharsCountLeft = nameof(CharsCountLeft);
        public const string CharsCountRight = nameof(CharsCountRight);
        public const string CharsCountSum = nameof(CharsCountSum);
        public const string CharsPerSecond = nameof(CharsPerSecond);
        public const string CharsPerPage = nameof(CharsPerPage);
        /// <summary>
        /// Dotted literals, so renaming these members leaves the reported names unchanged.
        /// </summary>
        public const string PerfWorkingSet = "Perf.WorkingSet";
        public const string PerfWorkingSetAvg = "Perf.WorkingSetAvg";
        public const string PerfWorkingSetMax = "Perf.WorkingSetMax";
        public const string PerfCpuPercentAvg = "Perf.CpuPercentAvg";

        public const string WorkingSetSize = nameof(WorkingSetSize);
    }
}
