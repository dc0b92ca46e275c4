using System.IO;

namespace Lornetec.HttpListener.CompareTool.Models;

/// <summary>
/// Request for external comparison selection.
/// </summary>
public record ExternalSelectRequest
{
    /// <summary>
    /// Source of the comparison request (e.g., "word", "excel", "powerpoint").
    /// </summary>
    public string Source { get; init; }

    /// <summary>
    /// File path of the older document.
    /// </summary>
    public string Older { get; init; }

    /// <summary>
    /// File path of the newer document.
    /// </summary>
    public string Newer { get; init; }

    /// <summary>iManage DMS documents.</summary>
    public string[] Documents { get; init; }

    /// <summary>
    /// Whether to bring the CompareTool window to the front.
    /// Default is true.
    /// </summary>
    public bool BringToFront { get; init; } = true;

    /// <summary>
    /// Whether to automatically run the comparison.
    /// Default is null (use application default).
    /// </summary>
    public bool? AutoRun { get; init; }

    /// <summary>
    /// Destination for the comparison output.
    /// </summary>
    public string Target { get; init; }
}
