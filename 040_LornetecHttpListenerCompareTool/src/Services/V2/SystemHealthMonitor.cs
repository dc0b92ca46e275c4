using System;
using System.Reflection;
using Lornetec.CompareTool.Ipc.NamedPipe;
using log4net;

namespace Lornetec.HttpListener.CompareTool.Services.V2;

/// <summary>
/// Monitors the overall health of the CompareTool system by checking pending long-running tasks
/// and IPC connectivity to the word plugin addin.
/// </summary>
public class SystemHealthMonitor
{
    /// <summary>
    /// Logger named after the declaring type.
    /// </summary>
    private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType);

    /// <summary>
    /// Used only for a connection probe when deciding healthy versus unhealthy.
    /// </summary>
    private readonly NamedPipeClient _ipcClient;
    private readonly LongRunningTaskRegistry _taskRegistry;

    public SystemHealthMonitor(NamedPipeClient ipcClient, LongRunningTaskRegistry taskRegistry)
    {
        _ipcClient = ipcClient;
        _taskRegistry = taskRegistry;
    }

    /// <summary>
    /// Performs a comprehensive health check of the system.
    /// </summary>
    /// <returns>A HealthResult indicating the current system status</returns>
    public HealthResult GetHealth()
    {
        // Any exception turns into an "error" result, so health callers always get a response.
        try
        {
            // Get version once for consistent use across all responses
            var version = GetAssemblyVersion();

            // Clean up expired tasks first
            _taskRegistry?.CleanupExpiredTasks();

            // Check for pending long-running tasks
            var activeTask = _taskRegistry?.GetActiveTask();
            // Order matters: a task inside its grace period reports busy without probing IPC at
            // all.
            if (activeTask != null)
            {
                // Word plugin is busy with a long-running operation
                if (activeTask.IsWithinGracePeriod)
                {
                    return new HealthResult
                    {
                        Status = "busy",
                        Version = version,
                        Instance = "desktop",
                        CurrentTask = new CurrentTaskInfo
                        {
                            TaskType = activeTask.TaskType.ToString().ToLowerInvariant(),
                            Description = activeTask.Description,
                            StartTime = activeTask.StartTime,
                            Duration = activeTask.Duration,
                            GracePeriod = activeTask.GracePeriod,
                            IsWithinGracePeriod = true,
                            IsOverdue = false
                        }
                    };
                }
                else
                {
                    // Task exceeded grace period - verify if addin is truly unresponsive
                    Log.Debug($"Task '{activeTask.TaskId}' ({activeTask.TaskType}) exceeded grace period - checking IPC");

                    // IPC is probed only after the grace period, telling a hung backend from one
                    // that is just slow.
                    if (!IsIpcResponsive())
                    {
                        // IPC is unresponsive - report as unhealthy (not busy)
                        Log.Warn($"Task '{activeTask.TaskId}' ({activeTask.TaskType}) exceeded grace period and IPC is unresponsive - marking as unhealthy");
                        // The task is unregistered so the next check does not report it again and
                        // gives a plain IPC result.
                        _taskRegistry?.UnregisterTask(activeTask.TaskId);

                        return new HealthResult
                        {
                            Status = "unhealthy",
                            Version = version,
                            Instance = "desktop",
                            Message = $"Backend became unresponsive during {activeTask.TaskType.ToString().ToLowerInvariant()} operation"
                        };
                    }
                    else
                    {
                        // IPC is responsive - addin is healthy despite long-running task
                        Log.Debug($"Task '{activeTask.TaskId}' ({activeTask.TaskType}) is long-running but IPC responsive - continuing as busy");
                        // Busy is kept while IPC answers, and IsOverdue is passed through from the
                        // task.
                        return new HealthResult
                        {
                            Status = "busy",
                            Version = version,
                            Instance = "desktop",
                            CurrentTask = new CurrentTaskInfo
                            {
                                TaskType = activeTask.TaskType.ToString().ToLowerInvariant(),
                                Description = activeTask.Description,
                                StartTime = activeTask.StartTime,
                                Duration = activeTask.Duration,
                                GracePeriod = activeTask.GracePeriod,
                                IsWithinGracePeriod = false,
                                IsOverdue = activeTask.IsOverdue
                            }
                        };
                    }
                }
            }

            // With no active task, the status depends only on whether the pipe accepts a
            // connection.
            var ipcHealthy = IsIpcResponsive();
            var status = ipcHealthy ? "healthy" : "unhealthy";

            return new HealthResult
            {
                Status = status,
                Version = version,
                Instance = "desktop"
            };
        }
        catch (Exception ex)
        {
            // Full exception goes to the log; the response holds only a generic message.
            Log.Error("Error during health check", ex);

            // Return error status on health check failure
            return new HealthResult
            {
                Status = "error",
                Version = GetAssemblyVersion(),
                Instance = "desktop",
                Message = "Health check failed due to internal error"
            };
        }
    }

    /// <summary>
    /// Checks if the IPC connection to Word plugin addin is responsive.
    /// </summary>
    /// <returns>True if IPC is responsive, false otherwise</returns>
    private bool IsIpcResponsive()
    {
        // Any exception from the connection probe counts as unresponsive rather than failing the
        // health check.
        try
        {
            // Quick test connection to validate IPC responsiveness
            return _ipcClient.CanConnect();
        }
        catch (Exception ex)
        {
            // Logged at Debug because an unreachable pipe is an expected health state, not a
            // fault.
            Log.Debug($"IPC connection failed: {ex.Message}");
            return false;
        }
    }


    /// <summary>
    /// Gets the assembly version of the HttpListener.
    /// </summary>
    /// <returns>The assembly version string</returns>
    internal static string GetAssemblyVersion()
    {
        // Falls back to "unknown" on a missing version or any error, so health responses always
        // carry a version.
        try
        {
            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            return assembly.GetName().Version?.ToString() ?? "unknown";
        }
        catch
        {
            return "unknown";
        }
    }
}
