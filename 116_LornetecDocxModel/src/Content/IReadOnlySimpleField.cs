namespace Lornetec.Docx.Model.Content
{
    /// <summary>
    /// Read-only view of a simple field (w:fldSimple).
    /// </summary>
    public interface IReadOnlySimpleField : IReadOnlyDocxContentContainer, IReadOnlyRevisable, IReadOnlyParagraphContent, IField
    {
    }
}
