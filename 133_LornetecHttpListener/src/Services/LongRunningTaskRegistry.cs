using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using log4net;

namespace Lornetec.HttpListener.Services
{
    /// <summary>
    /// Thread-safe registry of long-running tasks, used to decide whether shutdown should wait for active work.
    /// </summary>
    public class LongRunningTaskRegistry : IDisposable
    {
        static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        readonly Dictionary<string, TaskInfo> _activeTasks = new Dictionary<string, TaskInfo>();
        readonly ReaderWriterLockSlim _lock = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);
        volatile bool _disposed;

        /// <summary>
        /// Registers a task as starting. Call this when beginning long-running operations.
        /// </summary>
        /// <param name="taskId">Unique identifier for the task</param>
        /// <param name="taskType">Type of task for appropriate timeout handling</param>
        /// <param name="description">Human-readable description of the task</param>
        /// <param name="gracePeriod">How long to wait before shutting down if this task is active</param>
        public void RegisterTask(string taskId, TaskType taskType, string description, TimeSpan gracePeriod)
        {
            if (_disposed)
                return;

            if (string.IsNullOrEmpty(taskId))
                throw new ArgumentException("Task ID cannot be null or empty", nameof(taskId));
                
            if (string.IsNullOrEmpty(description))
                throw new ArgumentException("Task description cannot be null or empty", nameof(description));

            var (_, maxDuration) = TaskTimeouts.Defaults[taskType];
            var taskInfo = new TaskInfo
            {
                TaskId = taskId,
                TaskType = taskType,
                Description = description,
                StartTime = DateTime.UtcNow,
                GracePeriod = gracePeriod,
                MaxReasonableDuration = maxDuration
            };

            _lock.EnterWriteLock();
            try
            {
                _activeTasks[taskId] = taskInfo;
                Log.Debug($"Registered task '{taskId}' ({taskType}): {description}");
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Unregisters a task as completed. Call this when a long-running operation finishes.
        /// </summary>
        /// <param name="taskId">The task identifier to unregister</param>
        public void UnregisterTask(string taskId)
        {
            if (_disposed || string.IsNullOrEmpty(taskId))
                return;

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
        /// Gets information about the most recently registered active task.
        /// Returns null if no tasks are active.
        /// </summary>
        public TaskInfo GetActiveTask()
        {
            if (_disposed)
                return null;

            _lock.EnterReadLock();
            try
            {
                if (_activeTasks.Count == 0)
                    return null;

                // Return most recent task
                return _activeTasks.Values.OrderByDescending(t => t.StartTime).First();
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Checks if any tasks are currently registered as active.
        /// </summary>
        public bool HasActiveTasks()
        {
            if (_disposed)
                return false;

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
        /// Checks if the most recent active task is still within its grace period.
        /// </summary>
        public bool IsTaskWithinGracePeriod()
        {
            return GetActiveTask()?.IsWithinGracePeriod ?? false;
        }

        /// <summary>
        /// Cleanup method for tasks that might have gotten stuck.
        /// Removes tasks that have exceeded their maximum reasonable duration.
        /// </summary>
        public void CleanupExpiredTasks()
        {
            if (_disposed)
                return;

            var now = DateTime.UtcNow;
            var tasksToRemove = new List<string>();

            _lock.EnterReadLock();
            try
            {
                foreach (var kvp in _activeTasks)
                {
                    var task = kvp.Value;
                    var totalDuration = now - task.StartTime;

                    if (totalDuration > task.MaxReasonableDuration)
                    {
                        tasksToRemove.Add(kvp.Key);
                    }
                }
            }
            finally
            {
                _lock.ExitReadLock();
            }

            // Remove expired tasks
            if (tasksToRemove.Count > 0)
            {
                _lock.EnterWriteLock();
                try
                {
                    foreach (var taskId in tasksToRemove)
                    {
                        if (_activeTasks.TryGetValue(taskId, out var taskInfo))
                        {
                            _activeTasks.Remove(taskId);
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
        /// Gets the count of currently active tasks.
        /// </summary>
        public int ActiveTaskCount
        {
            get
            {
                if (_disposed)
                    return 0;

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
            if (_disposed)
                return;

            _disposed = true;

            _lock.EnterWriteLock();
            try
            {
                var count = _activeTasks.Count;
                if (count > 0)
                {
                    Log.Info($"Disposing with {count} active tasks");
                }
                _activeTasks.Clear();
            }
            finally
            {
                _lock.ExitWriteLock();
                _lock.Dispose();
            }

            GC.SuppressFinalize(this);
        }
    }
}
