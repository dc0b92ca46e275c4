using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using log4net;

namespace Lornetec.HttpListener.CompareTool.Services
{
    /// <summary>
    /// Manages long-running tasks that should block auto-update installation.
    /// Extends auto-update deferral logic to prevent installing updates during exports, comparisons, or other critical operations.
    /// </summary>
    public class LongRunningTaskRegistry : IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(LongRunningTaskRegistry));

        private readonly Dictionary<string, TaskInfo> _activeTasks = [];
        private readonly ReaderWriterLockSlim _lock = new(LockRecursionPolicy.NoRecursion);
        private volatile bool _isDisposed;

        /// <summary>
        /// Registers a new long-running task that will block auto-update installation.
        /// </summary>
        /// <param name="taskId">Unique identifier for the task.</param>
        /// <param name="taskType">Type of operation (Export, ViewerOpening, Comparison, BackgroundJob).</param>
        /// <param name="description">Human-readable description of what the task is doing.</param>
        /// <param name="gracePeriod">Time period after task start when update installation is still allowed.</param>
        public void RegisterTask(string taskId, TaskType taskType, string description, TimeSpan gracePeriod)
        {
            // After disposal every member is a silent no-op, so late callers neither throw nor
            // touch the disposed lock.
            if (_isDisposed) return;

            if (string.IsNullOrEmpty(taskId))
                throw new ArgumentException("Task ID cannot be null or empty", nameof(taskId));

            if (string.IsNullOrEmpty(description))
                throw new ArgumentException("Task description cannot be null or empty", nameof(description));

            // Only the max duration comes from the per-type defaults; the grace period is the
            // caller's argument. The indexer throws KeyNotFoundException for a task type that has
            // no entry in Defaults, unlike TaskTimeouts.GetDefaults, which falls back.
            var (_, defaultMaxDuration) = TaskTimeouts.Defaults[taskType];

            var taskInfo = new TaskInfo
            {
                TaskId = taskId,
                TaskType = taskType,
                Description = description,
                StartTime = DateTime.UtcNow,
                GracePeriod = gracePeriod,
                MaxReasonableDuration = defaultMaxDuration
            };

            _lock.EnterWriteLock();
            try
            {
                // Registering an id that is already present replaces its entry, which also
                // restarts its StartTime, grace period and expiry clock.
                _activeTasks[taskId] = taskInfo;
                Log.Debug($"Registered task '{taskId}' ({taskType}): {description}");
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Unregisters a long-running task, allowing auto-update installation (if no other tasks are active).
        /// </summary>
        /// <param name="taskId">The task identifier to remove.</param>
        public void UnregisterTask(string taskId)
        {
            if (_isDisposed) return;
            // An empty or null id is ignored here rather than rejected, so unregistering can be
            // called unconditionally from cleanup paths.
            if (string.IsNullOrEmpty(taskId)) return;

            _lock.EnterWriteLock();
            try
            {
                if (_activeTasks.TryGetValue(taskId, out var taskInfo))
                {
                    _activeTasks.Remove(taskId);
                    var duration = DateTime.UtcNow - taskInfo.StartTime;
                    Log.Debug($"Unregistered task '{taskId}' ({taskInfo.TaskType}) after {duration.TotalSeconds:F1}s");
                }
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Gets the currently active task (most recently started), or null if no tasks are active.
        /// </summary>
        public TaskInfo GetActiveTask()
        {
            if (_isDisposed) return null;

            _lock.EnterReadLock();
            try
            {
                if (!_activeTasks.Any())
                    return null;

                // Return the most recently started task
                return _activeTasks.Values.OrderByDescending(t => t.StartTime).First();
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Checks if any long-running tasks are currently active.
        /// </summary>
        public bool HasActiveTasks()
        {
            if (_isDisposed) return false;

            _lock.EnterReadLock();
            try
            {
                return _activeTasks.Count > 0;
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Checks if the current active task is still within its grace period.
        /// </summary>
        public bool IsTaskWithinGracePeriod()
        {
            // Only the most recently started task is checked. An older task that is past its own
            // grace period does not make this false while a newer one is still inside its grace
            // period.
            var activeTask = GetActiveTask();
            return activeTask?.IsWithinGracePeriod ?? false;
        }

        /// <summary>
        /// Cleans up tasks that have exceeded their maximum reasonable duration (safety net).
        /// </summary>
        public void CleanupExpiredTasks()
        {
            if (_isDisposed) return;

            var now = DateTime.UtcNow;
            var expiredTaskIds = new List<string>();

            // Expired ids are collected under the read lock so the scan does not block other
            // readers. The write lock is taken only when there is something to remove.
            _lock.EnterReadLock();
            try
            {
                foreach (var kvp in _activeTasks)
                {
                    var taskInfo = kvp.Value;
                    if (now - taskInfo.StartTime > taskInfo.MaxReasonableDuration)
                    {
                        expiredTaskIds.Add(kvp.Key);
                    }
                }
            }
            finally
            {
                _lock.ExitReadLock();
            }

            if (expiredTaskIds.Count > 0)
            {
                _lock.EnterWriteLock();
                try
                {
                    foreach (var taskId in expiredTaskIds)
                    {
                        // Between the two locks a task may have been unregistered or
                        // re-registered, so each id is looked up again. A re-registered task with
                        // the same id is still removed, because the age check is not repeated.
                        if (_activeTasks.TryGetValue(taskId, out var taskInfo))
                        {
                            _activeTasks.Remove(taskId);
                            // The duration is measured from the same 'now' that was used to decide
                            // expiry, so the logged value matches the reason for removal.
                            var duration = now - taskInfo.StartTime;
                            Log.Warn($"Cleaned up expired task '{taskId}' ({taskInfo.TaskType}) after {duration.TotalMinutes:F1} minutes: {taskInfo.Description}");
                        }
                    }
                }
                finally
                {
                    _lock.ExitWriteLock();
                }
            }
        }

        /// <summary>
        /// Gets the total number of active tasks (for monitoring/debugging).
        /// </summary>
        public int ActiveTaskCount
        {
            get
            {
                if (_isDisposed) return 0;

                _lock.EnterReadLock();
                try
                {
                    return _activeTasks.Count;
                }
                finally
                {
                    _lock.ExitReadLock();
                }
            }
        }

        public void Dispose()
        {
            if (_isDisposed) return;

            // The flag is set before the lock is taken so that new calls bail out early. A call
            // that has already passed its flag check can still race with the lock's disposal
            // below.
            _isDisposed = true;

            _lock.EnterWriteLock();
            try
            {
                var taskCount = _activeTasks.Count;
                if (taskCount > 0)
                {
                    Log.Info($"Disposing with {taskCount} active tasks");
                    _activeTasks.Clear();
                }
            }
            finally
            {
                _lock.ExitWriteLock();
                _lock.Dispose();
            }

            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// Information about a long-running task.
    /// </summary>
    public class TaskInfo
    {
        /// <summary>Unique identifier for this task.</summary>
        public string TaskId { get; set; } = "";

        /// <summary>Type of operation.</summary>
        public TaskType TaskType { get; set; }

        /// <summary>Human-readable description of what this task is doing.</summary>
        public string Description { get; set; } = "";

        /// <summary>When this task was started (UTC).</summary>
        public DateTime StartTime { get; set; }

        /// <summary>
        /// Time period after task start when update installation is still allowed.
        /// </summary>
        public TimeSpan GracePeriod { get; set; }

        /// <summary>
        /// Maximum reasonable duration for this task. Used for cleanup of stuck tasks.
        /// </summary>
        public TimeSpan MaxReasonableDuration { get; set; }

        /// <summary>Duration the task has been running.</summary>
        public TimeSpan Duration => DateTime.UtcNow - StartTime;

        /// <summary>Whether this task is still within its grace period.</summary>
        public bool IsWithinGracePeriod => Duration <= GracePeriod;

        /// <summary>Whether this task has exceeded its maximum reasonable duration.</summary>
        public bool IsOverdue => Duration > MaxReasonableDuration;
    }

    /// <summary>
    /// Default timeout values for different task types.
    /// </summary>
    public static class TaskTimeouts
    {
        /// <summary>
        /// Each entry is a grace period and a hard cap. For example, an Export allows updates
        /// during its first 2 minutes and is dropped by CleanupExpiredTasks after 5 minutes.
        /// </summary>
        public static readonly Dictionary<TaskType, (TimeSpan gracePeriod, TimeSpan maxDuration)> Defaults = new()
        {
            [TaskType.Export] = (TimeSpan.FromMinutes(2), TimeSpan.FromMinutes(5)),
            [TaskType.ViewerOpening] = (TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(2)),
            [TaskType.Comparison] = (TimeSpan.FromMinutes(2), TimeSpan.FromMinutes(10)),
            [TaskType.BackgroundJob] = (TimeSpan.FromMinutes(3), TimeSpan.FromMinutes(30)),
            [TaskType.DmsPicker] = (TimeSpan.FromMinutes(5), TimeSpan.FromMinutes(10)),
            [TaskType.DmsQuery] = (TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(2))
        };

        /// <summary>
        /// Gets the default grace period and max duration for a given task type.
        /// </summary>
        public static (TimeSpan gracePeriod, TimeSpan maxDuration) GetDefaults(TaskType taskType)
        {
            return Defaults.TryGetValue(taskType, out var defaults) 
                ? defaults 
                : (TimeSpan.FromSeconds(20), TimeSpan.FromMinutes(5)); // Fallback defaults
        }
    }

    /// <summary>
    /// Metadata about a managed file.
    /// </summary>
    public sealed class ManagedFileMetadata
    {
        /// <summary>
        /// Declared as init, but the constructor sets every value, so object-initializer values are
        /// applied on top of the constructor's.
        /// </summary>
        public string FilePath { get; init; }
        public string OriginalFileName { get; init; }
        public DateTime CreatedAt { get; init; }
        public DateTime ExpiresAt { get; init; }
        public DateTime LastAccessedAt { get; set; }
        public long FileSizeBytes { get; init; }
        public bool IsLocked { get; set; }

        public ManagedFileMetadata(string filePath, string originalFileName, DateTime createdAt, DateTime expiresAt, long fileSizeBytes)
        {
            FilePath = filePath;
            OriginalFileName = originalFileName;
            CreatedAt = createdAt;
            ExpiresAt = expiresAt;
            LastAccessedAt = createdAt;
            FileSizeBytes = fileSizeBytes;
            IsLocked = false;
        }
    }
}
