namespace Lornetec.CompareTool.LogsViewer;

/// <summary>
/// The payload of the log viewer's "logs.error" event: the message the web app shows.
/// </summary>
public sealed class LogViewerErrorTransport
{
    public string? ErrorMessage { get; set; }
}
