/*
 * Removes and summarizes background comparison jobs kept in a concurrent dictionary that the
 * caller owns and passes into each method. The service keeps no job state of its own beyond a
 * static logger, so the caller decides when cleanup runs and which collection it touches. Both
 * removal paths go through TryRemove, so a job already removed by another thread is skipped rather
 * than counted. Statistics are computed from one snapshot of the values and returned in a plain
 * settable data holder.
 */
#pragma warning disable CS1591

namespace Lornetec.CompareTool.BackgroundWorker.JobManagement {
    using System;
    using System.Collections.Concurrent;
    using System.Linq;
    using log4net;

    /// <summary>
    /// Service for cleaning up old background jobs and managing job lifecycle.
    /// </summary>
    public class JobCleanupService
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(JobCleanupService));

        /// <summary>
        /// Cleans up jobs older than the specified time span.
        /// </summary>
        public int CleanupOldJobs(ConcurrentDictionary<string, BackgroundComparisonJob> backgroundJobs, TimeSpan maxAge) {
            // For example, a maxAge of 24 hours at noon UTC gives a cutoff of noon the previous
            // day; the comparison holds only if CreatedAt is stored in UTC.
            DateTime cutoff = DateTime.UtcNow - maxAge;
            // Only jobs created strictly before the cutoff qualify, and the list fixes the
            // candidates before any removal starts.
            var oldJobs = backgroundJobs.Values.Where(job => job.CreatedAt < cutoff).ToList();

            int removedCount = 0;
            foreach (var job in oldJobs) {
                // Removal is by JobId, so it only works when the dictionary key equals the job's
                // JobId; a false result means the entry is already gone and it is not counted.
                if (backgroundJobs.TryRemove(job.JobId, out var removedJob)) {
                    log.Info($"Cleaned up old background job: {job.JobId} (created: {job.CreatedAt})");
                    removedCount++;
                }
            }

            // The summary line is skipped when nothing was removed, so an idle cleanup cycle adds
            // no log noise.
            if (removedCount > 0) {
                log.Info($"Cleaned up {removedCount} old background jobs");
            }

            return removedCount;
        }

        /// <summary>
        /// Removes a specific job from the collection.
        /// </summary>
        public bool RemoveJob(ConcurrentDictionary<string, BackgroundComparisonJob> backgroundJobs, string jobId) {
            if (backgroundJobs.TryRemove(jobId, out var removedJob)) {
                log.Info("Removed background job: " + jobId);
                return true;
            }
            // A missing id is reported as a warning and false rather than an exception, so callers
            // can treat a repeated removal as harmless.
            log.Warn("Failed to remove background job: " + jobId + " (not found)");
            return false;
        }

        /// <summary>
        /// Gets statistics about background jobs.
        /// </summary>
        public JobCollectionStats GetJobStats(ConcurrentDictionary<string, BackgroundComparisonJob> backgroundJobs) {
            // Taking one snapshot keeps every count and age consistent with the same set of jobs;
            // a job whose status is none of the five listed counts only toward TotalJobs.
            var jobs = backgroundJobs.Values.ToList();

            // With no jobs both ages are zero; with jobs created 10 and 2 minutes ago,
            // OldestJobAge is 10 minutes and NewestJobAge is 2 minutes.
            return new JobCollectionStats {
                TotalJobs = jobs.Count,
                CompletedJobs = jobs.Count(j => j.Status == JobStatus.Completed),
                FailedJobs = jobs.Count(j => j.Status == JobStatus.Failed),
                CancelledJobs = jobs.Count(j => j.Status == JobStatus.Cancelled),
                ProcessingJobs = jobs.Count(j => j.Status == JobStatus.Processing),
                QueuedJobs = jobs.Count(j => j.Status == JobStatus.Queued),
                OldestJobAge = jobs.Any() ? DateTime.UtcNow - jobs.Min(j => j.CreatedAt) : TimeSpan.Zero,
                NewestJobAge = jobs.Any() ? DateTime.UtcNow - jobs.Max(j => j.CreatedAt) : TimeSpan.Zero
            };
        }
    }

    /// <summary>
    /// Statistics about background job collection.
    /// </summary>
    public class JobCollectionStats
    {
        /// <summary>
        /// These backing fields hold values filled in once by GetJobStats and are not validated or
        /// recomputed.
        /// </summary>
        private int totalJobs;
        private int completedJobs;
        private int failedJobs;
        private int cancelledJobs;
        private int processingJobs;
        private int queuedJobs;
        private System.TimeSpan oldestJobAge;
        private System.TimeSpan newestJobAge;

        public int TotalJobs {
            get {
                return totalJobs;
            }
            set {
                totalJobs = value;
            }
        }

        public int CompletedJobs {
            get {
                return completedJobs;
            }
            set {
                completedJobs = value;
            }
        }

        public int FailedJobs {
            get {
                return failedJobs;
            }
            set {
                failedJobs = value;
            }
        }

        public int CancelledJobs {
            get {
                return cancelledJobs;
            }
            set {
                cancelledJobs = value;
            }
        }

        public int ProcessingJobs {
            get {
                return processingJobs;
            }
            set {
                processingJobs = value;
            }
        }

        public int QueuedJobs {
            get {
                return queuedJobs;
            }
            set {
                queuedJobs = value;
            }
        }

        public TimeSpan OldestJobAge {
            get {
                return oldestJobAge;
            }
            set {
                oldestJobAge = value;
            }
        }

        public TimeSpan NewestJobAge {
            get {
                return newestJobAge;
            }
            set {
                newestJobAge = value;
            }
        }
    }
}
