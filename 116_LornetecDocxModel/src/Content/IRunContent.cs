namespace Lornetec.Docx.Model.Content
{
    /// <summary>
    /// Content of a run (text, breaks, tabs, field characters...); the model keeps no run element, so run content sits in the paragraph.
    /// </summary>
    public interface IRunContent : IParagraphContent
    {
    }
}
