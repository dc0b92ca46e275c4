using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Ids;
using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace Lornetec.Docx.ChangeList.Models.Tokens;

/// <summary>
/// A paired token which represents a reference to a comment in the document, including both
/// starting and ending references to a comment.
/// </summary>
internal sealed record CommentReferenceToken : Token
{
    private readonly CommentId commentId;

    /// <summary>
    /// The ID of the underlying comment.
    /// </summary>
    public CommentId CommentId
    {
        get => commentId;
        init => commentId = value;
    }

    /// <summary>
    /// Create a comment reference token. (Used for both starting and ending comment tokens)
    /// </summary>
    /// <param name="Id">The token ID</param>
    /// <param name="Type">The token type</param>
    /// <param name="ParentId">The parent token ID</param>
    /// <param name="CommentId">The ID of the comment to which this token pertains</param>
    /// <param name="Revision">The revision applied to this token</param>
    public CommentReferenceToken(TokenId Id,
        TokenType Type,
        TokenId ParentId,
        CommentId CommentId,
        Revision? Revision)
        : base(Id, Type, ParentId: ParentId, Revision: Revision)
    {
        commentId = CommentId;
    }

    /// <summary>
    /// The short form "Type(CommentId)" shows whether this is a start or an end. PrintMembers is
    /// still overridden so that CommentId appears in any record-style output that calls it.
    /// </summary>
    public override string ToString() => $"{Type}({CommentId})";

    [SuppressMessage("ReSharper", "RedundantOverriddenMember")]
    protected override bool PrintMembers(StringBuilder builder)
    {
        // A comma is added only when the base printed members, which keeps the list well formed.
        if (base.PrintMembers(builder))
        {
            builder.Append(", ");
        }

        builder.Append(nameof(CommentId));
        builder.Append(" = ");
        builder.Append(CommentId);
        return true;
    }
}
