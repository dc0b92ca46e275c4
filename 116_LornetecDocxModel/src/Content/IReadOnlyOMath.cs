namespace Lornetec.Docx.Model.Content
{
    /// <summary>
    /// Read-only view of an office math zone (m:oMath).
    /// </summary>
    public interface IReadOnlyOMath : IReadOnlyDocxContentContainer, IReadOnlyParagraphContent
    {
    }
}
