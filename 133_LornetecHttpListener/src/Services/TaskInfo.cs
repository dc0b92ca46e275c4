using System;
using System.Collections.Generic;

namespace Lornetec.HttpListener.Services
{
    /// <summary>
    /// Information about an active long-running task.
    /// </summary>
    public class TaskInfo
    {
        public string TaskId { get; set; } = "";
        public TaskType TaskType { get; set; }
        public string Description { get; set; } = "";
        public DateTime StartTime { get; set; }
        public TimeSpan GracePeriod { get; set; }
        public TimeSpan MaxReasonableDuration { get; set; }

        /// <summary>
        /// Whether this task is still within its grace period.
        /// </summary>
        public bool IsWithinGracePeriod => (DateTime.UtcNow - StartTime) <= GracePeriod;

        /// <summary>
        /// Whether this task's duration exceeds what we consider reasonable.
        /// </summary>
        public bool IsOverdue => (DateTime.UtcNow - StartTime) > MaxReasonableDuration;

        /// <summary>
        /// How long this task has been running.
        /// </summary>
        public TimeSpan Duration => DateTime.UtcNow - StartTime;
    }

    /// <summary>
    /// Predefined timeouts for different types of operations.
    /// </summary>
    public static class TaskTimeouts
    {
        /// <summary>
        /// Default timeouts for different task types.
        /// </summary>
        public static readonly Dictionary<TaskType, (TimeSpan gracePeriod, TimeSpan maxDuration)> Defaults = new Dictionary<TaskType, (TimeSpan gracePeriod, TimeSpan maxDuration)>
        {
            [TaskType.Export] = (TimeSpan.FromMinutes(2), TimeSpan.FromMinutes(5)),
            [TaskType.ViewerOpening] = (TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(2)),
            [TaskType.Comparison] = (TimeSpan.FromMinutes(2), TimeSpan.FromMinutes(10)),
            [TaskType.BackgroundJob] = (TimeSpan.FromMinutes(3), TimeSpan.FromMinutes(30)),
            [TaskType.DmsPicker] = (TimeSpan.FromMinutes(5), TimeSpan.FromMinutes(10))
        };

        /// <summary>
        /// Gets the appropriate timeouts for a task type.
        /// </summary>
        public static (TimeSpan gracePeriod, TimeSpan maxDuration) GetDefaults(TaskType taskType)
        {
            return Defaults.TryGetValue(taskType, out var timeouts) 
                ? timeouts 
                : (TimeSpan.FromSeconds(20), TimeSpan.FromMinutes(5));
        }
    }
}
