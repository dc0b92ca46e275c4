/*
 * A step tracker records labeled actions, is started and stopped, and returns a BenchmarkReport
 * when stopped. A factory builds one tracker per comparison, and string constants name the tracker
 * modes.
 */
namespace Lornetec.PDF.Common.Logging;

public interface ICoreStepsTracker
{
    void Track(string actionLabel);

    void TrackStart();

    BenchmarkReport TrackStop();

    public string Mode
    {
        get;
    }
}

public interface ICoreStepsTrackerFactory
{
    public ICoreStepsTracker Build(
        string comparison);
}

public static class CoreStepTrackerModes
{
    public const string Core = "core";
    public const string Backend = "rabbit-msg-handling";
    public const string DoNothing = "do-nothing";
    public const string Desktop = "desktop-handling";
}
