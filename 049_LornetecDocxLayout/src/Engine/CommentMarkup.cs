/*
 * Bundles one comment layout result: a scale with X and Y offsets, the panel rectangle, and the
 * balloons, range highlights, brackets and connectors to draw. Each list defaults to empty rather
 * than null, and only the assembly can construct it.
 */
using System;
using System.Collections.Generic;
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

public sealed record CommentMarkup
{
	public double Scale { get; init; }

	public double OffsetX { get; init; }

	public double OffsetY { get; init; }

	public LayoutRect Panel { get; init; }

	public IReadOnlyList<CommentBalloonFrame> Balloons { get; init; } = Array.Empty<CommentBalloonFrame>();

	public IReadOnlyList<CommentRangeHighlight> Highlights { get; init; } = Array.Empty<CommentRangeHighlight>();

	public IReadOnlyList<CommentRangeBracket> Brackets { get; init; } = Array.Empty<CommentRangeBracket>();

	public IReadOnlyList<CommentConnector> Connectors { get; init; } = Array.Empty<CommentConnector>();

	internal CommentMarkup()
	{
	}
}
