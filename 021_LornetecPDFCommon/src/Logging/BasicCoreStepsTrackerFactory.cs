/*
 * Builds a fresh tracker per comparison id, so no two trackers share a Benchmark.
 */
namespace Lornetec.PDF.Common.Logging;

public class BasicCoreStepsTrackerFactory : ICoreStepsTrackerFactory
{
    public ICoreStepsTracker Build(string comparison)
    {
        return new BasicCoreStepsTracker(comparison);
    }
}
