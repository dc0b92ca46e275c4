/*
 * Describes the mark that goes with a truncated balloon: a rounded rectangle, fill and stroke
 * colors, stroke thickness in points, and its own text blocks, which default to empty.
 */
using System;
using System.Collections.Generic;
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

public sealed record CommentTruncationMark
{
	public LayoutRect Bounds { get; init; }

	public double CornerRadius { get; init; }

	public ColorRgb FillColor { get; init; }

	public ColorRgb StrokeColor { get; init; }

	public double ThicknessPoints { get; init; }

	public IReadOnlyList<BlockFrame> Blocks { get; init; } = Array.Empty<BlockFrame>();

	internal CommentTruncationMark()
	{
	}
}
