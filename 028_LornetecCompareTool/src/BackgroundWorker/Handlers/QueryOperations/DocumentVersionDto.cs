/*
 * Carries one document version's data; the three string properties start as empty strings, while
 * size, timestamp, extension and metadata stay null until set.
 */
namespace Lornetec.CompareTool.BackgroundWorker.Handlers.QueryOperations;

public class DocumentVersionDto
{
    public string Version { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Path { get; set; } = string.Empty;
    public bool IsLatest { get; set; }
    public long? Size { get; set; }
    public DateTime? LastModified { get; set; }
    public string? FileExtension { get; set; }
    public Dictionary<string, object>? Metadata { get; set; }
}
