/*
 * One colored rectangle over a comment's anchored text, tied internally to the layout line it lies
 * on.
 */
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

public sealed record CommentRangeHighlight
{
	public string CommentId { get; init; }

	public LayoutRect Bounds { get; init; }

	public ColorRgb Color { get; init; }

	internal LineFrame Line { get; init; }

	internal CommentRangeHighlight()
	{
	}
}
