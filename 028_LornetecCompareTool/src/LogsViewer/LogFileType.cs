namespace Lornetec.CompareTool.LogsViewer;

/// <summary> The LogFileType that can get use with <see cref="LogFileRetriever"/>. </summary>
public enum LogFileType
{
    /// <summary>
    /// Selects which log file is retrieved for viewing.
    /// </summary>
    App,
    Viewer,
    Telemetry,
    Perf,
    Compare
}
