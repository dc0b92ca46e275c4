namespace Lornetec.Docx.Model.Content
{
    /// <summary>
    /// Read-only view of run content.
    /// </summary>
    public interface IReadOnlyRunContent : IReadOnlyParagraphContent
    {
    }
}
