namespace Lornetec.Docx.Model.Content
{
    /// <summary>
    /// Read-only view of the block content of a text box (w:txbxContent).
    /// </summary>
    public interface IReadOnlyTextBoxContent : IReadOnlyDocxContentContainer
    {
    }
}
