namespace Lornetec.Xlsx.ChangeList.Transforms;

/// <summary>
/// Rewrites the recorded events of a registry sheet by sheet, leaving the source registry as it was.
/// </summary>
public static class EventTransform
{
    /// <summary>
    /// Workbook events are carried over in order; every sheet registry is replaced by the
    /// transform's result under the same sheet id.
    /// </summary>
    public static EventRegistry ApplySheets(
        EventRegistry registry,
        Func<WorksheetEventRegistry, WorksheetEventRegistry> transform)
    {
        return new EventRegistry
        {
            BookEvents = registry.BookEvents.ToList(),
            SheetEvents = registry.SheetEvents.ToDictionary(kv => kv.Key, kv => transform(kv.Value))
        };
    }
}
