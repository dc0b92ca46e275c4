namespace Lornetec.Docx.Layout.Model;

/// <summary>One w:comment from comments.xml: its id, author, date and story blocks.</summary>
internal sealed record Comment(
    string Id,
    string? Author,
    DateTime? Date,
    IReadOnlyList<DocumentBlock> Blocks)
{
    /// <summary>The commentsEx done flag; null when the comment has no extended entry.</summary>
    public bool? Done { get; init; }
}

/// <summary>The document's comments in comments.xml order.</summary>
internal sealed record CommentCollection(IReadOnlyList<Comment> Comments);
