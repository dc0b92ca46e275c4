/*
 * Applies aggregation to each sheet of a recorded EventRegistry before serialization. A no-op
 * registry is returned unchanged, and any other registry type throws.
 */
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using Lornetec.Xlsx.ChangeList.Transforms;

namespace Lornetec.Xlsx.ChangeList;

public static class Postprocessing
{
    public static T Run<T>(T changeLog) where T : IEventRegistry
    {
        switch (changeLog)
        {
            case NoOpEventRegistry registry:
                return changeLog;
            case EventRegistry eventRegistry:
                var aggregated = EventTransform.ApplySheets(eventRegistry, AggregationTransform.Run);
                // The cast goes through object because C# does not allow a direct cast from this
                // result to the generic T.
                return (T) (object) aggregated;
            default:
                throw new InvalidCaseException(changeLog);
        }
    }
}
