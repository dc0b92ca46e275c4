using System.Collections.Generic;

namespace Lornetec.Docx.RedlineSideBySide;

/// <summary>
/// One OOXML comment lifted into the side-by-side comments-pane model: its authoring metadata,
/// its content spans, and the threading linkage.
/// </summary>
/// <param name="Id">The OOXML comment ID.</param>
/// <param name="Author">The comment author name carried in attribution.</param>
/// <param name="Date">The comment timestamp. Optional.</param>
/// <param name="Initials">The comment author initials. Optional.</param>
/// <param name="ThreadRootId">The top-level thread comment ID in nested reply chains. Optional.</param>
/// <param name="Resolved">Whether the comment thread is marked resolved.</param>
/// <param name="LeftId">The OOXML comment ID in the left (before) document, if any.</param>
/// <param name="RightId">The OOXML comment ID in the right (after) document, if any.</param>
/// <param name="Content">The content spans of the comment.</param>
internal sealed record SbsComment(
    string Id, string Author, string? Date, string? Initials, string? ThreadRootId, bool Resolved,
    string? LeftId, string? RightId, IReadOnlyList<CommentContent> Content);
