namespace Lornetec.CompareTool.Configuration;

/// <summary>
/// Explicit values keep persisted settings stable if members are reordered.
/// </summary>
public enum CompareToolMode
{
    Default = 0,
    Legal = 1,
    /// <summary>
    /// The quick-compare edition: side by side is the only comparison output it offers.
    /// </summary>
    QuickCompare = 2
}
