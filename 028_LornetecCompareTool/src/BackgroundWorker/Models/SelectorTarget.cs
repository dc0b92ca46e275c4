namespace Lornetec.CompareTool.BackgroundWorker.Models;

/// <summary>
/// Where a single-sided launch goes: the default routing, always a new selector window, or merged
/// into the open selector (from the "target" value of a launch URL: "new", "merge").
/// </summary>
public enum SelectorTarget
{
    Default,
    New,
    Merge
}
