/*
 * Times the steps of one comparison with a Benchmark named by the comparison id, and writes each
 * step tick and the final summary to the shared performance logger. The factory builds a new
 * tracker for each comparison.
 */
using Lornetec.PDF.Common.Logging;

namespace Lornetec.CompareRunner
{

    /// <summary>
    /// Tracks the timing of comparison steps and writes each step to the performance log.
    /// </summary>
    public class DesktopCoreStepsTracker: ICoreStepsTracker
    {
        private readonly Benchmark _benchmark;

        public DesktopCoreStepsTracker(string comparisonId)
        {
            _benchmark = new Benchmark(comparisonId);
        }


        public void Track(string actionLabel)
        {
            var tick = _benchmark.TrackAndPauseTimer(actionLabel);
            Benchmark.PerformanceLogger.Info(tick.LogLine);

            // The stopwatch is resumed only after the log write, so writing the tick is not timed
            // as part of the next step.
            _benchmark.ResumeStepStopwatch();
        }

        public void TrackStart()
        {
            _benchmark.TrackStart();
        }

        public BenchmarkReport TrackStop()
        {
            var report = _benchmark.TrackStop();
            Benchmark.PerformanceLogger.Info(report.Summary.LogLine);
            return report;
        }

        public string Mode => "desktop-handling";
    }

    public class DesktopCoreStepsTrackerFactory: ICoreStepsTrackerFactory
    {
        public ICoreStepsTracker Build(string comparison)
        {
            return new DesktopCoreStepsTracker(comparison);
        }
    }
}
