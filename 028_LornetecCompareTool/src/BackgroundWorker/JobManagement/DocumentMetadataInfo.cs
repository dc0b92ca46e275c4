namespace Lornetec.CompareTool.BackgroundWorker.JobManagement;

/// <summary>
/// Represents metadata about a document in the comparison
/// </summary>
public record DocumentMetadataInfo
{
    /// <summary>
    /// Author of the document
    /// </summary>
    public string? Author { get; init; }
    
    /// <summary>
    /// Last modified by author
    /// </summary>
    public string? LastAuthor { get; init; }
    
    /// <summary>
    /// Document creation date
    /// </summary>
    public DateTime? CreationDate { get; init; }
    
    /// <summary>
    /// Document last modified date
    /// </summary>
    public DateTime? LastModifiedDate { get; init; }
    
    /// <summary>
    /// File size in bytes
    /// </summary>
    public long? FileSize { get; init; }
    
    /// <summary>
    /// Number of pages in the document
    /// </summary>
    public int? PageCount { get; init; }
    
    /// <summary>
    /// Number of words in the document
    /// </summary>
    public int? WordCount { get; init; }
    
    /// <summary>
    /// Whether the document is likely an image-only document
    /// </summary>
    public bool? IsLikelyImage { get; init; }
    
    /// <summary>
    /// Additional document properties
    /// </summary>
    public Dictionary<string, object> AdditionalMetadata { get; init; } = new();
}
