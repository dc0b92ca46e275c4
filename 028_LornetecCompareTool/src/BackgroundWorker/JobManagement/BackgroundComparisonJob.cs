using Lornetec.CompareTool.CustomControls.DisplayStep;
using Lornetec.CompareTool.ComparisonProgress;
using Lornetec.CompareTool.ComparisonProgress.ComparisonResults;
using Lornetec.CompareRunner;
using Lornetec.CompareTool.Core;

namespace Lornetec.CompareTool.BackgroundWorker.JobManagement;

/// <summary>
/// Represents a background comparison job that can be queued and processed independently
/// </summary>
public class BackgroundComparisonJob
{
    /// <summary>
    /// Unique identifier for this job
    /// </summary>
    public string JobId { get; set; } = "";
    
    /// <summary>
    /// When this job was created/queued
    /// </summary>
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    
    /// <summary>
    /// When this job completed (success or failure)
    /// </summary>
    public DateTime? CompletedAt { get; set; }
    
    /// <summary>
    /// Current status of the job
    /// </summary>
    public JobStatus Status { get; set; } = JobStatus.Queued;
    
    /// <summary>
    /// Progress percentage (0-100)
    /// </summary>
    public int ProgressPercentage { get; set; }
    
    /// <summary>
    /// Current progress message
    /// </summary>
    public string ProgressMessage { get; set; } = "";

    /// <summary>
    /// Name of the current processing step
    /// </summary>
    public string? CurrentStep { get; set; }

    /// <summary>
    /// Timestamp when current step started processing
    /// </summary>
    public DateTime? CurrentStepStartTime { get; set; }
    
    /// <summary>
    /// Error message if job failed
    /// </summary>
    public string? ErrorMessage { get; set; }

    /// <summary>
    /// Steps of the job with their display information
    /// </summary>
    public List<DisplayStep> Steps { get; set; } = new();
    
    /// <summary>
    /// The comparison context containing all details about the comparison
    /// </summary>
    public ComparisonContext ComparisonContext { get; set; } = null!;

    /// <summary>
    /// Type of comparison
    /// </summary>
    public BackgroundComparisonType? ComparisonType { get; set; }

    /// <summary>
    /// Result files from the comparison, keyed by artifact
    /// </summary>
    public Dictionary<ArtifactIdentifiers, string> ResultFiles { get; set; } = new();
    
    /// <summary>
    /// Path to the changes JSON file
    /// </summary>
    public string? ChangesJsonPath { get; set; }
    
    /// <summary>
    /// Path to the clauses JSON file
    /// </summary>
    public string? ClausesJsonPath { get; set; }
    
    /// <summary>
    /// Path to the scroll map JSON file
    /// </summary>
    public string? ScrollMapJsonPath { get; set; }

    /// <summary>
    /// Path to the viewer PDF. It is rendered without comments and change-list filtering, so it is
    /// kept out of ResultFiles, whose RedlinePdf entry the exports take as they find it.
    /// </summary>
    public string? ViewerPdfPath { get; set; }
    
    /// <summary>
    /// Comparison result of the job
    /// </summary>
    public IComparisonResult? ComparisonResult { get; set; }
    
    /// <summary>
    /// Metadata about the left/original document
    /// </summary>
    public DocumentMetadataInfo? LeftDocumentMetadata { get; set; }
    
    /// <summary>
    /// Metadata about the right/revised document
    /// </summary>
    public DocumentMetadataInfo? RightDocumentMetadata { get; set; }

    /// <summary>
    /// The resolved redline author name to use for this comparison.
    /// </summary>
    public string? ResolvedRedlineAuthor { get; set; }

    /// <summary>
    /// Name of the redline profile used for this comparison (if any profile was applied).
    /// </summary>
    public string? RedlineProfileName { get; set; }

    /// <summary>
    /// The redline profile used for this comparison.
    /// </summary>
    public RedlineProfile? RedlineProfile { get; set; }

    /// <summary>
    /// Resolved settings dictionary for this comparison.
    /// </summary>
    public Dictionary<string, object>? ResolvedSettings { get; set; } = new();
    
    /// <summary>
    /// Statistics about the comparison (word changes, table changes, image changes, versions, and file names)
    /// </summary>
    public ComparisonStatistics? Statistics { get; set; }
    
    /// <summary>
    /// List of page numbers that have changes
    /// </summary>
    public List<int>? ChangedPagesList { get; set; }
}
