using Lornetec.Docx.ChangeList.Models.Primitives;
using Lornetec.Docx.Model.Ids;
using Lornetec.Utilities.NetStandard.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace Lornetec.Docx.ChangeList.Models.Tokens;

/// <summary>
/// A container token that represents the range covered by a comment in the document and
/// provides access to its child tokens.
/// </summary>
internal sealed record CommentAnchorToken : ContainerToken
{
    /// <summary>
    /// A comment anchor always passes a null Revision to its base. The anchor itself is never
    /// marked as revised; any revisions sit on its child tokens.
    /// </summary>
    private readonly CommentId commentId;

    /// <summary>
    /// The ID of the comment this token represents.
    /// </summary>
    public CommentId CommentId
    {
        get => commentId;
        init => commentId = value;
    }

    /// <summary>
    /// Create a comment anchor token.
    /// </summary>
    /// <param name="Id">The ID of the token</param>
    /// <param name="ParentId">The ID of the parent token</param>
    /// <param name="CommentId">The ID of the comment to which this token pertains</param>
    /// <param name="ChildTokens">The set of child tokens for this token</param>
    /// <param name="Region">The regions for this token</param>
    public CommentAnchorToken(
        TokenId Id,
        TokenId ParentId,
        CommentId CommentId,
        ImmutableList<Token> ChildTokens,
        ImmutableList<SimpleRegion>? Region)
        : base(Id,
            TokenType.CommentAnchor,
            ParentId: ParentId,
            ChildTokens: ChildTokens,
            Revision: null,
            Region: Region)
    {
        commentId = CommentId;
    }

    /// <summary>
    /// The layout matches the other tokens: the type name, then braces around the base members
    /// followed by CommentId.
    /// </summary>
    public override string ToString()
    {
        StringBuilder builder = new();
        builder.Append("CommentAnchorToken");
        builder.Append(" { ");
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }

        builder.Append('}');
        return builder.ToString();
    }

    [SuppressMessage("ReSharper", "RedundantOverriddenMember")]
    protected override bool PrintMembers(StringBuilder builder)
    {
        // The separator is added only after base members, so a base that prints nothing still
        // yields "CommentAnchorToken { CommentId = ... }".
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
