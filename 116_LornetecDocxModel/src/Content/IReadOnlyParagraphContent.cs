namespace Lornetec.Docx.Model.Content
{
    /// <summary>
    /// Read-only view of content that stands directly inside a paragraph.
    /// </summary>
    public interface IReadOnlyParagraphContent : IReadOnlyDocxContent
    {
    }
}
