namespace Lornetec.CompareTool.CompareSelector;

/// <summary>
/// How an incoming launch is delivered to the selector windows.
/// </summary>
public enum SendDisposition
{
    /// <summary>Nothing to send; the window is only focused.</summary>
    FocusOnly,
    /// <summary>A quick-compare action that runs straight away.</summary>
    AutoRun,
    /// <summary>Opens a new selector window.</summary>
    NewSurface,
    /// <summary>One side is known; merged into the existing window.</summary>
    MergeSideKnown,
    /// <summary>Files without a side; added to the existing window.</summary>
    MergeSideless,
}
