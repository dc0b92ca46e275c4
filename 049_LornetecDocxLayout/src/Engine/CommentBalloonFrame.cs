/*
 * Carries the finished layout of one comment balloon: its identity, author and date, parent link
 * and done flag, colors and geometry, text clip, truncation state and mark, and the text blocks
 * placed inside it. Only code in the same assembly can create one, through the internal
 * constructor and init setters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

public sealed record CommentBalloonFrame
{
	public string CommentId { get; init; }

	public int Number { get; init; }

	public string Label { get; init; }

	public string Author { get; init; }

	public DateTimeOffset? Date { get; init; }

	public string ParentCommentId { get; init; }

	public bool Done { get; init; }

	public ColorRgb StrokeColor { get; init; }

	public ColorRgb FillColor { get; init; }

	public LayoutRect Bounds { get; init; }

	public double CornerRadius { get; init; }

	public double StrokeWidth { get; init; }

	public bool Truncated { get; init; }

	public LayoutRect TextClip { get; init; }

	public CommentTruncationMark TruncationMark { get; init; }

	public IReadOnlyList<BlockFrame> Blocks { get; init; } = Array.Empty<BlockFrame>();

	/// <summary>
	/// Builds a new array on every read by taking each block's lines in order; if Blocks is empty,
	/// the result is an empty array.
	/// </summary>
	public IReadOnlyList<LineFrame> Lines => (from block in Blocks
		from line in block.Lines
		select line).ToArray();

	internal CommentBalloonFrame()
	{
	}
}
