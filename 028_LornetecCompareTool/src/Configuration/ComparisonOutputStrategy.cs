namespace Lornetec.CompareTool.Configuration;

/// <summary>
/// Explicit values are persisted; do not renumber existing members.
/// </summary>
public enum ComparisonOutputStrategy
{
    /// <summary>Remember the last selected format (stateful default).</summary>
    RememberLast = 0,

    /// <summary>Always use the per-input-type default format; user cannot change it.</summary>
    Fixed = 1
}
