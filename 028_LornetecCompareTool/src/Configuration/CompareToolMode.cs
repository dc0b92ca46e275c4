namespace Lornetec.CompareTool.Configuration;

/// <summary>
/// Explicit values keep persisted settings stable if members are reordered.
/// </summary>
public enum CompareToolMode
{
    Default = 0,
    Legal = 1
}
