/*
 * Times a named operation as a series of labeled steps and builds semicolon-separated log lines
 * for them. TrackStart resets both stopwatches, clears the steps and snapshots process CPU time
 * and working set. Each TrackAndPauseTimer stops the step stopwatch, measures CPU and memory
 * change since the last snapshot, records a BenchmarkTick and takes a new snapshot.
 * ResumeStepStopwatch must be called before the next step is timed, and TrackStop closes the total
 * timer and returns every recorded tick together with a summary.
 */
using System.Diagnostics;
using log4net;
using System.Reflection;
using System.Text;
using System.Globalization;

namespace Lornetec.PDF.Common.Logging;

public class Benchmark
{
    /// <summary>
    /// Static log4net logger obtained under the name PerfLogger for the executing assembly.
    /// </summary>
    public static readonly ILog PerformanceLogger =
        LogManager.GetLogger (Assembly.GetExecutingAssembly (), "PerfLogger");

    public string OperationId { get; private set; }
    private readonly Stopwatch _totaltimeStopWatch;
    private readonly Stopwatch _stepTimeStopwatch;
    /// <summary>
    /// _prevTimeSpan and _prevworkingSet are the baselines each step is measured against;
    /// ResetCpuTimeHelpers refreshes both.
    /// </summary>
    private TimeSpan _prevTimeSpan;
    private long _prevworkingSet;
    private readonly List<BenchmarkTick> _steps;
    private BenchmarkSummary _lastReport;

    public Benchmark(string operationId)
    {
        _totaltimeStopWatch = new Stopwatch ();
        _stepTimeStopwatch = new Stopwatch ();
        _steps = new List<BenchmarkTick> ();
        OperationId = operationId;
    }

    public void TrackStart()
    {
        _totaltimeStopWatch.Reset ();
        _totaltimeStopWatch.Start ();

        _stepTimeStopwatch.Reset ();
        _stepTimeStopwatch.Start ();

        _steps.Clear ();
        ResetCpuTimeHelpers ();
    }

    public BenchmarkTick TrackAndPauseTimer(string actionLabel)
    {
        _stepTimeStopwatch.Stop ();
        // TotalProcessorTime counts CPU time across the whole process, so the difference is the
        // CPU used since the previous snapshot.
        var currentTimeSpan = Process.GetCurrentProcess ().TotalProcessorTime;
        var processTime = currentTimeSpan - _prevTimeSpan;

        // Divides CPU time by the step's wall time. For example, 0.5 s of CPU over a 0.25 s step
        // gives 2.0, so the percentage below can go above 100 when several cores are busy.
        var ticksPerSecons = (double)processTime.Ticks / _stepTimeStopwatch.Elapsed.Ticks;

        var cpuUtilization = ticksPerSecons * 100;
        var currentSet = Process.GetCurrentProcess ().WorkingSet64;

        //MB
        var currentSetDelta = (currentSet - this._prevworkingSet) / 1024 / 1024;
        // Integer division truncates to whole megabytes, so the 0.# formats below print no
        // fraction; the delta is negative when the working set shrank.
        var currentSetMb = currentSet / 1024 / 1024;
        var peakSet = Process.GetCurrentProcess ().PeakWorkingSet64 / 1024 / 1024;

        var logText = new StringBuilder ();
        // Field order is operation, label, seconds, CPU percent, working-set delta, working set
        // and peak working set, all formatted with the current culture, so decimal separators
        // depend on the locale.
        logText.Append ($"{OperationId};{actionLabel};").Append (CultureInfo.CurrentCulture, $"{_stepTimeStopwatch.Elapsed.TotalSeconds:0.###};")
               .Append (CultureInfo.CurrentCulture, $"{cpuUtilization:0.###};")
               .Append (CultureInfo.CurrentCulture, $"{currentSetDelta:0.#};")
               .Append (CultureInfo.CurrentCulture, $"{currentSetMb:0.#};")
               .Append (CultureInfo.CurrentCulture, $"{peakSet:0.#}");

        // Takes a new snapshot after measuring, so the next step's CPU and memory deltas start
        // from here rather than from TrackStart.
        ResetCpuTimeHelpers ();
        var result = new BenchmarkTick
                     {
                         OperationId      = OperationId,
                         ActionLabel      = actionLabel,
                         TimeTicks        = _stepTimeStopwatch.Elapsed.Ticks,
                         CpuTimePercent   = cpuUtilization,
                         WorkingSetDelta  = currentSetDelta,
                         WorkingSet       = currentSetMb,
                         LogLine          = logText.ToString ()
                     };

        // The step stopwatch is left reset and stopped; until ResumeStepStopwatch is called, the
        // next step accumulates no wall time.
        _stepTimeStopwatch.Reset ();

        _steps.Add (result);
        return result;
    }

    public void ResumeStepStopwatch ()
    {
        _stepTimeStopwatch.Start ();
    }

    public BenchmarkReport TrackStop()
    {
        _totaltimeStopWatch.Stop ();
        // The summary line uses a fixed WHOLE marker in the label slot and writes the total
        // seconds unformatted.
        var r = $"{OperationId};" + "=================WHOLE=======================" + $";{_totaltimeStopWatch.Elapsed.TotalSeconds}";

        this._lastReport = new BenchmarkSummary
                           {
                               OperationId = OperationId,
                               Time    = _totaltimeStopWatch.Elapsed,
                               LogLine = r

                           };
        _totaltimeStopWatch.Reset ();
        // After stopping, OperationId becomes IDLE, so any tick taken later carries that id rather
        // than the original one.
        OperationId = "IDLE";
        // ToList copies the steps, so a later TrackStart clearing _steps leaves this report
        // intact.
        return new BenchmarkReport
               {
                   Steps   = _steps.ToList (),
                   Summary = _lastReport
               };
    }


    private void ResetCpuTimeHelpers()
    {
        _prevTimeSpan = Process.GetCurrentProcess ().TotalProcessorTime;
        this._prevworkingSet = Process.GetCurrentProcess ().WorkingSet64;
    }
}
