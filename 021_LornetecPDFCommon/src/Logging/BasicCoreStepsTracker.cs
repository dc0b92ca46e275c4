/*
 * Times the steps of one comparison through a Benchmark built from its id: start, each labelled
 * step, and stop, which returns the report; Mode is always "core".
 */
namespace Lornetec.PDF.Common.Logging;

public class BasicCoreStepsTracker : ICoreStepsTracker
{
    private readonly Benchmark _benchmark;

    public BasicCoreStepsTracker(string comparisonId)
    {
        _benchmark = new Benchmark(comparisonId);
    }
    
    public void Track(string actionLabel)
    {
        _benchmark.TrackAndPauseTimer(actionLabel);
        _benchmark.ResumeStepStopwatch();
    }

    public void TrackStart()
    {
        _benchmark.TrackStart();
    }

    public BenchmarkReport TrackStop()
    {
        return _benchmark.TrackStop();
    }

    public string Mode => "core";
}
