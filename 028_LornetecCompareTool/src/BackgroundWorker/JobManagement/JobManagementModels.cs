using System;
using System.Collections.Generic;

namespace Lornetec.CompareTool.BackgroundWorker.JobManagement
{
    /// <summary>
    /// Changes JSON data extracted from a completed job
    /// </summary>
    public class BackgroundJobChangesData
    {
        public string JobId { get; set; }
        public string? ChangesJsonContent { get; set; }
        public string ComparisonType { get; set; }
        public string DataFormat { get; set; }

        /// <summary>
        /// ComparisonType and DataFormat are left unset, so they start as null even though they are
        /// declared non-nullable; check them before use.
        /// </summary>
        public BackgroundJobChangesData()
        {
            JobId = "";
            // Starts as an empty string, not null, so a new instance reads as "no content" unless
            // a caller sets it to null.
            ChangesJsonContent = "";
        }
    }

    /// <summary>
    /// Job status result
    /// </summary>
    public class BackgroundJobStatusResult
    {
        public bool IsSuccess { get; set; }
        public string? ErrorMessage { get; set; }
        public BackgroundJobStatus? JobStatus { get; set; }

        /// <summary>
        /// Only the success path sets JobStatus; on NotFound or Error it stays null, so check
        /// IsSuccess before reading it.
        /// </summary>
        public static BackgroundJobStatusResult Success(BackgroundJobStatus status) => new()
        {
            IsSuccess = true,
            JobStatus = status
        };

        /// <summary>
        /// A null jobId is interpolated as an empty string, which gives "Job  not found".
        /// </summary>
        public static BackgroundJobStatusResult NotFound(string jobId) => new()
        {
            IsSuccess = false,
            ErrorMessage = $"Job {jobId} not found"
        };

        public static BackgroundJobStatusResult Error(string message) => new()
        {
            IsSuccess = false,
            ErrorMessage = message
        };
    }

    /// <summary>
    /// Result from canceling a background job
    /// </summary>
    public class BackgroundJobCancelResult
    {
        public bool IsSuccess { get; set; }
        public string? ErrorMessage { get; set; }
        public string? JobId { get; set; }

        /// <summary>
        /// Error results leave JobId null, so callers that need the job id after a failure must
        /// keep their own copy.
        /// </summary>
        public static BackgroundJobCancelResult Success(string jobId) => new()
        {
            IsSuccess = true,
            JobId = jobId
        };

        public static BackgroundJobCancelResult Error(string message) => new()
        {
            IsSuccess = false,
            ErrorMessage = message
        };
    }

    /// <summary>
    /// Result from multi-format export operation
    /// </summary>
    public class BackgroundJobMultiExportResult
    {
        public bool IsSuccess { get; set; }
        public string? ErrorMessage { get; set; }
        public string? JobId { get; set; }
        public string? CategoryId { get; set; }
        /// <summary>
        /// This Success flag and Message are separate from IsSuccess and ErrorMessage, and neither
        /// factory method sets them, so each pair must be read on its own terms.
        /// </summary>
        public bool Success { get; set; }
        public string? Message { get; set; }
        public string[]? ExportedFiles { get; set; }
        public string[]? FileUuids { get; set; }
        public string? ZipPath { get; set; }

        /// <summary>
        /// Used both when the job is missing and when it has no results, so the message cannot tell
        /// the two cases apart.
        /// </summary>
        public static BackgroundJobMultiExportResult NotFound(string jobId) => new()
        {
            IsSuccess = false,
            ErrorMessage = $"Job {jobId} not found or has no results"
        };

        public static BackgroundJobMultiExportResult Error(string message) => new()
        {
            IsSuccess = false,
            ErrorMessage = message
        };
    }

    /// <summary>
    /// Result from viewer launch operation
    /// </summary>
    public class BackgroundJobViewerResult
    {
        public bool IsSuccess { get; set; }
        public string? ErrorMessage { get; set; }
        public string? JobId { get; set; }

        /// <summary>
        /// NotFound leaves JobId null even though the id is known; it appears only inside
        /// ErrorMessage.
        /// </summary>
        public static BackgroundJobViewerResult Success(string jobId) => new()
        {
            IsSuccess = true,
            JobId = jobId
        };

        public static BackgroundJobViewerResult NotFound(string jobId) => new()
        {
            IsSuccess = false,
            ErrorMessage = $"Job {jobId} not found"
        };

        public static BackgroundJobViewerResult Error(string message) => new()
        {
            IsSuccess = false,
            ErrorMessage = message
        };
    }

    /// <summary>
    /// Result from getting changes JSON data from a job
    /// </summary>
    public class BackgroundJobChangesDataResult
    {
        public bool IsSuccess { get; set; }
        public string? ErrorMessage { get; set; }
        public BackgroundJobChangesData? ChangesData { get; set; }

        /// <summary>
        /// ChangesData is set only on success and stays null for NotFound and Error.
        /// </summary>
        public static BackgroundJobChangesDataResult Success(BackgroundJobChangesData data) => new()
        {
            IsSuccess = true,
            ChangesData = data
        };

        /// <summary>
        /// Covers both a missing job and a job without changes data, so the message does not say
        /// which one happened.
        /// </summary>
        public static BackgroundJobChangesDataResult NotFound(string jobId) => new()
        {
            IsSuccess = false,
            ErrorMessage = $"Job {jobId} not found or has no changes data"
        };

        public static BackgroundJobChangesDataResult Error(string message) => new()
        {
            IsSuccess = false,
            ErrorMessage = message
        };
    }

    /// <summary>
    /// Result from launching a background job comparison
    /// </summary>
    public class BackgroundJobLaunchResult
    {
        public bool IsSuccess { get; set; }
        public string? ErrorMessage { get; set; }
        public string? JobId { get; set; }

        /// <summary>
        /// JobId is set only on success; an Error result carries just the message.
        /// </summary>
        public static BackgroundJobLaunchResult Success(string jobId) => new()
        {
            IsSuccess = true,
            JobId = jobId
        };

        public static BackgroundJobLaunchResult Error(string message) => new()
        {
            IsSuccess = false,
            ErrorMessage = message
        };
    }

    /// <summary>
    /// Response from GetJobStatusAsync containing job status information
    /// </summary>
    public class JobStatusResponse
    {
        /// <summary>
        /// Defaults to an empty string so a partly filled response never has null id or status
        /// text.
        /// </summary>
        public string JobId { get; set; } = "";
        public string Status { get; set; } = "";

        /// <summary>
        /// Overall progress percentage (0-100)
        /// </summary>
        public int ProgressPercentage { get; set; }

        /// <summary>
        /// Human-readable progress message
        /// </summary>
        public string? ProgressMessage { get; set; }

        /// <summary>
        /// Current step name (e.g., "Resolving URLs", "Format conversion")
        /// </summary>
        public string? CurrentStep { get; set; }

        /// <summary>
        /// Estimated duration for the current step in milliseconds
        /// </summary>
        public int? CurrentStepEstimateMs { get; set; }

        /// <summary>
        /// When the current step started (for progress estimation)
        /// </summary>
        public DateTime? CurrentStepStartTime { get; set; }

        public string? ErrorMessage { get; set; }
        public string? ErrorCode { get; set; }
        /// <summary>
        /// Typed as object, so its shape depends on whoever fills it; check the runtime type before
        /// reading fields.
        /// </summary>
        public object? ErrorDetails { get; set; }
        /// <summary>
        /// Not nullable, so a response that never sets it holds DateTime.MinValue rather than null.
        /// </summary>
        public DateTime CreatedAt { get; set; }
        public DateTime? CompletedAt { get; set; }
        public string? ComparisonType { get; set; }
        /// <summary>
        /// Starts empty rather than null, so it can be enumerated without a null check.
        /// </summary>
        public Dictionary<string, string> ResultFiles { get; set; } = new();

        /// <summary>
        /// Path to the changes JSON file (for JsonExport jobs)
        /// </summary>
        public string? ChangesJsonPath { get; set; }
    }

    /// <summary>
    /// Response from job export execution containing success status and output details
    /// </summary>
    public class JobExportExecutionResponse
    {
        public string JobId { get; set; } = "";
        public string ExportId { get; set; } = "";
        public bool Success { get; set; }
        public string Message { get; set; } = "";
        /// <summary>
        /// Nullable even when Success is true; check it before opening the output.
        /// </summary>
        public string? ResultPath { get; set; }
    }

    /// <summary>
    /// Response from GetJobViewerAsync containing job viewer information
    /// </summary>
    public class JobViewerResponse
    {
        public string JobId { get; set; } = "";
        public string Status { get; set; } = "";
        public string Message { get; set; } = "";
    }
}
