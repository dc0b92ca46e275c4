namespace Lornetec.Docx.RedlineSideBySide;

/// <summary>
/// One content span of a comment body.
/// </summary>
/// <param name="Kind">The kind of the span.</param>
/// <param name="Text">The text for the span.</param>
internal sealed record CommentContent(SpanKind Kind, string Text);
