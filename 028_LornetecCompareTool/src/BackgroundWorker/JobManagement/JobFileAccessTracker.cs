using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using log4net;
using Lornetec.CompareTool.BackgroundWorker.Core;

namespace Lornetec.CompareTool.BackgroundWorker.JobManagement;

/// <summary>
/// Tracks which embedded files are associated with each background job
/// so we can mark them as accessed when the job is viewed.
/// </summary>
public class JobFileAccessTracker
{
    private static readonly ILog log = LogManager.GetLogger(typeof(JobFileAccessTracker));
    /// <summary>
    /// Sets are created lazily per job and are never thread-safe on their own, so every read or
    /// write of a set must lock that set instance.
    /// </summary>
    private readonly ConcurrentDictionary<string, HashSet<string>> jobEmbeddedFiles; // jobId -> set of embedded folder names (Guids)

    public JobFileAccessTracker()
    {
        jobEmbeddedFiles = new ConcurrentDictionary<string, HashSet<string>>();
    }

    /// <summary>
    /// Registers an embedded file as being used by a specific job.
    /// </summary>
    public void RegisterJobFile(string jobId, string filePath)
    {
        if (string.IsNullOrEmpty(jobId) || string.IsNullOrEmpty(filePath)) return;
        
        // Only register if it's a tracked file
        if (!EmbeddedFileTracker.Instance.IsTrackedFile(filePath)) return;

        // The parent folder name is the tracking key, so two files in the same folder count as one
        // entry.
        string folderName = ExtractGuidFromPath(filePath);

        if (string.IsNullOrEmpty(folderName)) return;

        // GetOrAdd may run the factory more than once under contention, but only one set is
        // stored, so locking the returned instance is enough.
        var set = jobEmbeddedFiles.GetOrAdd(jobId, _ => new HashSet<string>());
        lock (set)
        {
            // HashSet.Add returns false for a folder already registered, so duplicate
            // registrations are silently ignored and logged once.
            if (set.Add(folderName))
            {
                log.Debug($"Registered embedded file {folderName} for job {jobId}");
            }
        }
    }

    /// <summary>
    /// Marks all embedded files associated with a job as accessed.
    /// Called when a job is viewed or downloaded.
    /// </summary>
    public void MarkJobAccessed(string jobId)
    {
        if (string.IsNullOrEmpty(jobId)) return;

        if (!jobEmbeddedFiles.TryGetValue(jobId, out var files)) return;

        HashSet<string> clone;
        // The set is copied under the lock so the tracker calls below run without holding it; a
        // concurrent registration cannot throw during enumeration.
        lock (files)
        {
            clone = new HashSet<string>(files);
        }

        foreach (var file in clone)
        {
            // One failing file must not stop the rest from being marked, so each call is caught
            // and logged on its own.
            try
            {
                EmbeddedFileTracker.Instance.MarkFileAccessed(file);
            }
            catch (Exception ex)
            {
                log.Warn($"Failed to mark file {file} as accessed for job {jobId}: {ex.Message}");
            }
        }
        
        if (clone.Count > 0)
        {
            log.Debug($"Marked {clone.Count} embedded files as accessed for job {jobId}");
        }
    }

    /// <summary>
    /// Unregisters a job and its associated files from tracking.
    /// </summary>
    public void UnregisterJob(string jobId)
    {
        // Removing the job drops only this tracker's record; nothing is marked accessed here.
        if (jobEmbeddedFiles.TryRemove(jobId, out var files))
        {
            log.Debug($"Unregistered job {jobId} with {files.Count} embedded files");
        }
    }

    /// <summary>
    /// Extracts the GUID folder name from an embedded file path.
    /// </summary>
    private static string ExtractGuidFromPath(string filePath)
    {
        try
        {
            // Extract GUID from path like: .../embedded/a1b2c3d4-e5f6-7890-1234-56789abcdef0/filename.pdf
            var dir = Path.GetDirectoryName(filePath);
            // A bare file name has no directory part, which yields null and the file is skipped by
            // the caller.
            if (!string.IsNullOrEmpty(dir))
            {
                return Path.GetFileName(dir); // This should be the GUID
            }
        }
        catch (Exception)
        {
            // Path parsing failed, ignore
        }
        return null;
    }

    /// <summary>
    /// Gets statistics about tracked jobs and their associated files.
    /// </summary>
    public (int totalJobs, int totalFiles) GetStats()
    {
        var totalJobs = jobEmbeddedFiles.Count;
        // Each set is counted under its own lock, so the total is not a single consistent snapshot
        // across jobs.
        var totalFiles = jobEmbeddedFiles.Values.Sum(files => { lock(files){ return files.Count; } });
        return (totalJobs, totalFiles);
    }
}
