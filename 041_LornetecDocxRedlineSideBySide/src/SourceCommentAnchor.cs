#nullable enable

namespace Lornetec.Docx.RedlineSideBySide;

/// A comment's anchor: the [Start, End) range it covers in a source paragraph
internal sealed record SourceCommentAnchor(string CommentId, string ParaId, int Start, int End, string Part = "");
