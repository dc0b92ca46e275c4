/*
 * Health report for an instance, with an optional current task.
 */
using System;

namespace Lornetec.HttpListener.CompareTool.Services.V2;

public class HealthResult
{
    public string Status { get; set; } = "";
    public string Version { get; set; } = "";
    public string Instance { get; set; } = "";
    public string? Message { get; set; }
    public CurrentTaskInfo? CurrentTask { get; set; }
    /// <summary>
    /// Stamped in UTC when the object is built, not when it is sent.
    /// </summary>
    public DateTime Timestamp { get; set; } = DateTime.UtcNow;
}
