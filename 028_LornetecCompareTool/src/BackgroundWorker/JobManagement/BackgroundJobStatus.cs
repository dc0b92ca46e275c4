using System;
using System.Collections.Generic;

namespace Lornetec.CompareTool.BackgroundWorker.JobManagement;

/// <summary>
/// Represents the status of a background job
/// </summary>
public class BackgroundJobStatus
{
    /// <summary>
    /// Unique identifier for the job
    /// </summary>
    public string JobId { get; set; } = "";
    
    /// <summary>
    /// Current status of the job
    /// </summary>
    public string Status { get; set; } = "";
    
    /// <summary>
    /// Progress percentage (0-100)
    /// </summary>
    public int ProgressPercentage { get; set; }
    
    /// <summary>
    /// Human-readable progress message
    /// </summary>
    public string? ProgressMessage { get; set; }
    
    /// <summary>
    /// Current step being executed
    /// </summary>
    public string? CurrentStep { get; set; }
    
    /// <summary>
    /// Estimated time for current step in milliseconds (from Step.TimeEstimate)
    /// </summary>
    public int? CurrentStepEstimateMs { get; set; }
    
    /// <summary>
    /// UTC timestamp when current step started
    /// </summary>
    public DateTime? CurrentStepStartTime { get; set; }
    
    /// <summary>
    /// Error message if the job failed
    /// </summary>
    public string? ErrorMessage { get; set; }
    
    /// <summary>
    /// Error code if the job failed
    /// </summary>
    public string? ErrorCode { get; set; }
    
    /// <summary>
    /// Detailed error information if the job failed
    /// </summary>
    public object? ErrorDetails { get; set; }
    
    /// <summary>
    /// Timestamp when the job was created
    /// </summary>
    public DateTime CreatedAt { get; set; }
    
    /// <summary>
    /// Timestamp when the job completed (if applicable)
    /// </summary>
    public DateTime? CompletedAt { get; set; }
    
    /// <summary>
    /// Comparison type for URL routing (sbs, redline-pdf, redline-docx, etc.)
    /// </summary>
    public string? ComparisonType { get; set; }
    
    /// <summary>
    /// Map of artifact types to file paths from completed job
    /// </summary>
    public Dictionary<string, string> ResultFiles { get; set; } = new();
    
    /// <summary>
    /// Path to changes JSON file (for SBS comparisons)
    /// </summary>
    public string? ChangesJsonPath { get; set; }
}
