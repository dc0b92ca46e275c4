namespace Lornetec.Docx.Model.Content
{
    /// <summary>
    /// Content that may stand directly inside a paragraph.
    /// </summary>
    public interface IParagraphContent : IDocxContent
    {
    }
}
