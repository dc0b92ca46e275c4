namespace Lornetec.Docx.Layout.Model;

/// <summary>Zero-extent comment start or end anchor.</summary>
internal sealed record CommentAnchor(string Id, CommentAnchorKind Kind) : Inline
{
    /// <summary>
    /// Anchors are never treated as inside a deleted range.
    /// </summary>
    public bool InDeletedRange => false;
}
