namespace Lornetec.CompareTool.Services.SmartFileOrdering;

/// <summary>
/// The kind of version pattern detected in a filename.
/// </summary>
internal enum VersionType
{
    /// <summary>
    /// Default when no version pattern is recognised in a filename.
    /// </summary>
    Unknown,
    Numeric,
    Semantic,
    Date,
    Keyword,
}
