/*
 * Snapshot of a running task's type, timing and grace and overdue flags; the flags are stored
 * values, not computed from the times.
 */
using System;

namespace Lornetec.HttpListener.CompareTool.Services.V2;

public class CurrentTaskInfo
{
    public string TaskType { get; set; } = "";
    public string Description { get; set; } = "";
    public DateTime StartTime { get; set; }
    public TimeSpan Duration { get; set; }
    public TimeSpan GracePeriod { get; set; }
    public bool IsWithinGracePeriod { get; set; }
    public bool IsOverdue { get; set; }
}
