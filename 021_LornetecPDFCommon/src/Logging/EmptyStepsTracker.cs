/*
 * No-op tracker whose tracking calls do nothing; TrackStop returns a new report with empty
 * strings, zero time and no steps on every call.
 */
namespace Lornetec.PDF.Common.Logging;

public class EmptyStepsTracker: ICoreStepsTracker
{
    public static readonly EmptyStepsTracker Instance = new();

    public void Track(string actionLabel)
    {
        
    }

    public void TrackStart()
    {
        
    }

    public BenchmarkReport TrackStop()
    {
        return new ()
               {
                    Summary = new BenchmarkSummary() { OperationId = string.Empty, Time = default, LogLine = string.Empty},
                    Steps = new List<BenchmarkTick>()
               };
    }

    /// <summary>
    /// Mode is do-nothing, so ComparisonStepsTracker only starts this tracker when that mode is
    /// requested.
    /// </summary>
    public string Mode => "do-nothing";
}
