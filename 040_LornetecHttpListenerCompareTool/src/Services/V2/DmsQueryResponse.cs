/*
 * Describes whether a path belongs to a document management system; every field besides the flag
 * and type may be null.
 */
namespace Lornetec.HttpListener.CompareTool.Services.V2;

public class DmsQueryResponse
{
    public bool IsDms { get; set; }
    public string DmsType { get; set; } = "";
    public string? DocumentId { get; set; }
    public string? Version { get; set; }
    public string? Comments { get; set; }
    public string? DisplayName { get; set; }
    public string? FileName { get; set; }
    public string? NormalizedPath { get; set; }
}
