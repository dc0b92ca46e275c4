/*
 * Ignores the comparison id and hands out the one shared EmptyStepsTracker instance.
 */
namespace Lornetec.PDF.Common.Logging;

public class EmptyStepsTrackerFactory : ICoreStepsTrackerFactory
{

    public ICoreStepsTracker Build(string comparison)
    {
        return EmptyStepsTracker.Instance;
    }
}
