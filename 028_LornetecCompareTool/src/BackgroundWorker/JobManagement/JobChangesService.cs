/*
 * Looks up a tracked background job and returns the text of its changes file, wrapped in a result
 * object. An "ideal" changes artifact listed in the job's result files is preferred; otherwise the
 * file at ChangesJsonPath is returned, tagged "raw". An unknown job or an unset path gives
 * NotFound, while a missing raw file or any exception gives Error. Files are read synchronously,
 * and no state is kept beyond the tracker reference.
 */
using System;
using System.IO;
using Lornetec.CompareTool.Core;
using log4net;

namespace Lornetec.CompareTool.BackgroundWorker.JobManagement
{
    /// <summary>
    /// Service for handling job changes data operations.
    /// Encapsulates business logic for retrieving and managing background comparison changes data.
    /// </summary>
    public class JobChangesService
    {
        private static readonly log4net.ILog _log = LogManager.GetLogger(typeof(JobChangesService));
        /// <summary>
        /// Source of job records; GetJob returning null is treated as an unknown job.
        /// </summary>
        private readonly JobTracker _jobManager;

        public JobChangesService(JobTracker jobManager)
        {
            _jobManager = jobManager;
        }

        /// <summary>
        /// Retrieves changes data for a specific job ID.
        /// </summary>
        /// <param name="jobId">The job ID to retrieve changes data for</param>
        /// <returns>BackgroundJobChangesDataResult containing the changes data or error information</returns>
        public BackgroundJobChangesDataResult GetJobChangesData(string jobId)
        {
            // IO failures from ReadAllText and other exceptions become an Error result, so callers
            // inspect the result instead of catching.
            try
            {
                _log.Info($"GetJobChangesData called for job: {jobId}");
                
                var job = _jobManager.GetJob(jobId);
                if (job == null)
                {
                    _log.Warn($"Job {jobId} not found in JobManager");
                    return BackgroundJobChangesDataResult.NotFound(jobId);
                }

                _log.Info($"Job {jobId} found with status: {job.Status}, type: {job.ComparisonType}");
                _log.Info($"Job ChangesJsonPath: {job.ChangesJsonPath ?? "null"}");

                // Check if job has ideal-format changes data in ResultFiles
                // Do this BEFORE the ChangesJsonPath check since ideal changes are stored in ResultFiles
                if (job.ResultFiles.TryGetValue(ArtifactIdentifiers.IdealChangesData, out var idealChangesPath) &&
                    !string.IsNullOrEmpty(idealChangesPath) && File.Exists(idealChangesPath))
                {
                    // Reached only when the ideal key is present, its path is non-empty and the
                    // file exists; otherwise control falls through to ChangesJsonPath even if the
                    // ideal key is listed.
                    _log.Info($"Reading ideal-format changes file for job {jobId}: {idealChangesPath}");
                    var idealChangesContent = File.ReadAllText(idealChangesPath);
                    // ComparisonType is null when the job has none; otherwise it is URL form, e.g.
                    // SideBySide becomes "side-by-side".
                    var idealChangesData = new BackgroundJobChangesData
                    {
                        JobId = jobId,
                        ChangesJsonContent = idealChangesContent,
                        ComparisonType = job.ComparisonType?.ToUrlFormat(),
                        DataFormat = "ideal"
                    };
                    _log.Info($"Returning ideal-format changes for job {jobId} (length: {idealChangesContent.Length})");
                    return BackgroundJobChangesDataResult.Success(idealChangesData);
                }

                // An unset path is reported as NotFound, unlike a set path whose file is missing,
                // which is an Error below.
                if (job.ChangesJsonPath == null)
                {
                    _log.Warn($"Job {jobId} has no ChangesJsonPath set");
                    return BackgroundJobChangesDataResult.NotFound(jobId);
                }

                _log.Info($"Checking if changes file exists: {job.ChangesJsonPath}");
                if (File.Exists(job.ChangesJsonPath))
                {
                    _log.Info($"Reading changes file: {job.ChangesJsonPath}");
                    var changesJson = File.ReadAllText(job.ChangesJsonPath);
                    _log.Info($"Successfully read changes data for job {jobId}, content length: {changesJson.Length} characters");
                    // Math.Min keeps Substring in range: 50-character content logs all 50
                    // characters, and longer content logs the first 200.
                    _log.Debug($"Changes JSON preview: {changesJson.Substring(0, Math.Min(200, changesJson.Length))}...");
                    
                    var changesData = new BackgroundJobChangesData
                    {
                        JobId = jobId,
                        ChangesJsonContent = changesJson,
                        ComparisonType = job.ComparisonType?.ToUrlFormat(),
                        DataFormat = "raw" // Indicates this is QuickCompare-format data
                    };

                    _log.Info($"Returning success result for job {jobId} with comparison type: {changesData.ComparisonType}");
                    return BackgroundJobChangesDataResult.Success(changesData);
                }

                // The path was recorded but the file is gone, so this is an Error rather than
                // NotFound.
                _log.Error($"Changes file does not exist at path: {job.ChangesJsonPath}");
                return BackgroundJobChangesDataResult.Error($"Changes file not found for job {jobId}");
            }
            catch (Exception ex)
            {
                _log.Error($"Exception in GetJobChangesData for job {jobId}: {ex.Message}", ex);
                return BackgroundJobChangesDataResult.Error($"Changes data query failed: {ex.Message}");
            }
        }
    }
}
