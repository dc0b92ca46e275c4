namespace Lornetec.Docx.Model.Content
{
    /// <summary>
    /// Read-only view of the document body.
    /// </summary>
    public interface IReadOnlyBody : IReadOnlyDocxContentContainer
    {
    }
}
