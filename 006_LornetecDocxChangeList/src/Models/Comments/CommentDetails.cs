using Lornetec.Docx.ChangeList.Models.Operations;
using Lornetec.Docx.ChangeList.Models.Tokens;
using Lornetec.Docx.Model.Comments;
using Lornetec.Docx.Model.Ids;
using Lornetec.Utilities.NetStandard.Extensions;
using CommentId = Lornetec.Docx.Model.Ids.CommentId;

namespace Lornetec.Docx.ChangeList.Models.Comments;

/// <param name="Id">A unique value to differentiate this comment from others.</param>
/// <param name="Date">An RFC3339 timestamp indicating when this comment was created.</param>
/// <param name="Author">A value indicating who created this comment.</param>
/// <param name="CommentToken">The root token that contains the comment text.</param>
/// <param name="Operations">
///     A sequence of operations as a result of modifying a comment using track changes. If no operations are specified, the
///     comment has not been modified using track changes.
/// </param>
/// <param name="ThreadRootId">The id of the comment that started this thread, or the current comment.</param>
/// <param name="Initials">
///     A value indicating who created this comment. This may be the initials or some other short identifier. This
///     value may be <c>null</c>.
/// </param>
/// <param name="Resolved">A value indicating whether the comment has been resolved.</param>
internal sealed record CommentDetails(
        CommentId Id, string? Date, string? Author, string? Initials, RootToken CommentToken,
        IReadOnlyList<IOperation> Operations, CommentId ThreadRootId, bool Resolved)
{
    /// <summary>
    ///     Creates a new <see cref="CommentDetails" /> instance.
    /// </summary>
    /// <param name="comment">The comment to draw core details from.</param>
    /// <param name="commentToken">The root token that contains the comment text.</param>
    /// <param name="operations">The set of operations that affected this comment.</param>
    /// <param name="threadRootId">The comment that start the thread this comment is found in.</param>
    /// <returns>A new instance based on the provided arguments.</returns>
    public static CommentDetails From(
            IComment comment, RootToken commentToken, IEnumerable<IOperation> operations, CommentId threadRootId)
    {
        // Only a CommentModern can report itself resolved, so any other IComment gives Resolved
        // false whatever its real state.
        return new CommentDetails(
                                comment.CommentId,
                                comment.DateUtc,
                                comment.Author,
                                comment.Initials,
                                commentToken,
                                operations.AsReadOnlyList(),
                                threadRootId,
                                (comment as CommentModern)?.Status == ThreadStatus.Resolved);
    }
}
