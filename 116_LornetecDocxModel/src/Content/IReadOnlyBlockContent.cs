namespace Lornetec.Docx.Model.Content
{
    /// <summary>
    /// Read-only view of block-level content.
    /// </summary>
    public interface IReadOnlyBlockContent : IReadOnlyDocxContent
    {
    }
}
