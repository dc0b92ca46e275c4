namespace Lornetec.Docx.Model.Comments
{
    /// <summary>
    /// Read-only view of the block content of a comment.
    /// </summary>
    public interface IReadOnlyCommentContent : Content.IReadOnlyDocxContentContainer
    {
    }
}
