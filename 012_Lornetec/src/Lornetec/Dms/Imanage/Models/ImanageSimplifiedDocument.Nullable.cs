namespace Lornetec.Dms.Imanage.Models
{
    /// <summary>
    /// Represents a simplified version of
    /// <see cref="Document"/> that contains only the basic fields.
    /// </summary>
    /// <param name="Id">Document ID.</param>
    /// <param name="HttpLink">Link to the document.</param>
    /// <param name="Library">Document database.</param>
    public record ImanageSimplifiedDocument(
        string? Id,
        string HttpLink,
        string? Library);
}
