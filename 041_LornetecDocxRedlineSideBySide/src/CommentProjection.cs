using System;
using System.Collections.Generic;

namespace Lornetec.Docx.RedlineSideBySide;

/// <summary>
/// The comments-pane model for one side-by-side comparison: the assembled comments, the per-side
/// anchor streams, and a count of records rejected in assembly.
/// </summary>
/// <param name="Comments">The assembled comments pane.</param>
/// <param name="LeftAnchors">Left-document comment anchor events.</param>
/// <param name="RightAnchors">Right-document comment anchor events.</param>
/// <param name="Unmatched">Records rejected during assembly.</param>
internal sealed record CommentProjection(
    IReadOnlyList<SbsComment> Comments,
    IReadOnlyList<SourceCommentAnchor> LeftAnchors,
    IReadOnlyList<SourceCommentAnchor> RightAnchors,
    int Unmatched)
{
    /// <summary>The zero-comment projection.</summary>
    public static readonly CommentProjection Empty =
        new CommentProjection(Array.Empty<SbsComment>(), Array.Empty<SourceCommentAnchor>(),
            Array.Empty<SourceCommentAnchor>(), 0);
}
