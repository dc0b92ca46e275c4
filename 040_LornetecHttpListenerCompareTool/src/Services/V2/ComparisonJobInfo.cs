using System;
using Lornetec.HttpListener.CompareTool.Models;

namespace Lornetec.HttpListener.CompareTool.Services.V2
{
    public class CompareResult
    {
        public string ComparisonId { get; set; } = "";
        public string Status { get; set; } = "";
        public string? Message { get; set; }
    }
    
    /// <summary>
    /// Information about a comparison job.
    /// </summary>
    public class ComparisonJobInfo
    {
        public string JobId { get; set; } = "";
        public string Status { get; set; } = "queued";
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
        public DateTime LastAccessedAt { get; set; } = DateTime.UtcNow;
        public DateTime? CompletedAt { get; set; }
        public int ProgressPercentage { get; set; } = 0;
        public string? ProgressMessage { get; set; }
        public string? ProgressStep { get; set; }
        public int? CurrentStepEstimateMs { get; set; } // Estimated time for current step in milliseconds
        public DateTime? CurrentStepStartTime { get; set; } // When the current step started
        public string? ErrorMessage { get; set; }
        public string? ResultPath { get; set; }
        public CompareRequest? OriginalRequest { get; set; }
    }

    /// <summary>
    /// Result from upload endpoint following v2 API standard naming.
    /// </summary>
    public class FileUploadResult
    {
        public string Token { get; set; } = "";           // File token that can be used in comparison requests
        public string FileName { get; set; } = "";        // Original file name
        public long FileSize { get; set; }                // File size in bytes
        public string FileType { get; set; } = "";        // File type/extension
    }

    /// <summary>
    /// Result from job export options endpoint.
    /// </summary>
    public class JobExportOptionsResult
    {
        public string JobId { get; set; } = "";
        public string ComparisonType { get; set; }
        public object ExportCategories { get; set; }
    }

    /// <summary>
    /// Result from job changes data endpoint.
    /// </summary>
    public class JobChangesDataResult
    {
        public string JobId { get; set; } = "";
        public string ChangesJsonContent { get; set; } = "";
        public string ComparisonType { get; set; }
        public string? DataFormat { get; set; }
    }

    /// <summary>
    /// Result from job multi-export endpoint.
    /// </summary>
    public class JobMultiExportResult
    {
        public string JobId { get; set; } = "";
        public string CategoryId { get; set; } = "";
        public bool Success { get; set; }
        public string Message { get; set; } = "";
        public string[] ExportedFiles { get; set; }
        public string ZipPath { get; set; }
    }

    /// <summary>
    /// Result from job viewer creation endpoint.
    /// </summary>
    public class JobViewerResult
    {
        public string JobId { get; set; } = "";
        public string Status { get; set; } = "";
        public string Message { get; set; } = "";
    }
}
