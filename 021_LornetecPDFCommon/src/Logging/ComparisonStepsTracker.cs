/*
 * Gates an ICoreStepsTracker by mode. The tracker is built lazily from the factory, and TrackStart
 * only starts it when the requested mode matches the tracker's Mode; Track forwards only while
 * running. TrackStop with a matching mode returns the report, stores it in LastReport and drops
 * the tracker so the next TrackStart builds a fresh one.
 */
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.PDF.Common.Logging;

public class ComparisonStepsTracker
{
    private readonly ICoreStepsTrackerFactory _factory;

    private ICoreStepsTracker? _coreStepsTracker;
    private bool _isRunning;
    public BenchmarkReport? LastReport { get; private set; }

    public ComparisonStepsTracker(ICoreStepsTrackerFactory factory)
    {
        _factory = factory;
    }

    public void TrackStart(string comparisonId, string mode)
    {
        LastReport = null;
        // If a start with a mismatched mode left a tracker behind, that tracker is kept and this
        // comparisonId is not applied to it.
        _coreStepsTracker ??= _factory.Build(comparisonId);
        if (mode != _coreStepsTracker.Mode)
            return;
        _coreStepsTracker.TrackStart();
        _isRunning = true;
    }

    public void Track(string actionLabel)
    {
        if (_isRunning)
        {
            _coreStepsTracker.AssertNotNull().Track(actionLabel);
        }
    }

    public BenchmarkReport? TrackStop(string mode)
    {
        BenchmarkReport? report = null;
        if (_isRunning && mode == _coreStepsTracker.AssertNotNull().Mode)
        {
            report = _coreStepsTracker.TrackStop();
            _isRunning = false;
            _coreStepsTracker = null;
            this.LastReport = report;
        }

        return report;
    }

   
}
