using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// Measures a run of blocks laid out as one keep-together group, each block after its predecessors in an unbounded
/// column.
/// </summary>
internal static class KeepGroupMeasurer
{
	/// <summary>
	/// The fit facts of blocks[start..end] as one group, laid out from the top of an unbounded column with the
	/// space-after of each block carried into the next. Text-frame paragraphs and a positioned table at the end of
	/// the run are weightless.
	/// </summary>
	internal static KeepGroupFit MeasureGroup(IReadOnlyList<DocumentBlock> blocks, int start, int end, double x, double width, double pendingAfter, bool pageHasContent, double defaultTabStop, LayoutOptions options, IBlockFlow flow, LayoutContext ctx)
	{
		List<KeepGroupMember> members = new(Math.Max(0, end - start + 1));
		for (int i = start; i <= end; i++)
		{
			DocumentBlock block = blocks[i];
			if (block is ParagraphModel { Properties: { TextFrame: not null } })
			{
				members.Add(KeepGroupMember.Weightless);
				continue;
			}

			// A positioned table floats off the body flow only when it ends the run; in any other
			// place it is measured.
			if (i == end && block is TableModel { Properties: { Position: not null } })
			{
				members.Add(KeepGroupMember.Weightless);
				continue;
			}

			IBlockLayout blockLayout = BlockLayout.Create(block, defaultTabStop, options, flow);
			BlockPlacement placement = new(pageHasContent, null!)
			{
				PrecedingSpaceAfter = pendingAfter,
				SizeWhitespaceLineFromMark = true
			};
			FragmentResult fragmentResult = blockLayout.LayOut(new LayoutBand(x, 0d, width), double.PositiveInfinity, placement, ctx);
			members.Add(Member(block, fragmentResult, i == end, options));
			// Each block starts below the space-after of the one before, so blocks must be
			// measured in run order.
			pendingAfter = fragmentResult.TrailingSpaceAfter;
		}

		return new KeepGroupFit(members);
	}

	/// <summary>The height the block takes and the height that must fit for it to start on this page - one value for
	/// a block that does not split; the lines up to the first allowed break of a paragraph; for a table last in its
	/// run, the rows up to its first allowed break.</summary>
	private static KeepGroupMember Member(DocumentBlock block, FragmentResult result, bool lastInRun, LayoutOptions options)
	{
		// A frame that is not emitted takes no height, though its must-fit height can still come
		// from its lines.
		double emittedHeight = result.Frame == null || !BlockFrameEmission.ShouldEmit(block, result.Frame) ? 0d : result.Height;
		if (block is ParagraphModel p)
		{
			if (result.Frame is not { Lines: (var paragraphLines and not null) and { Count: > 0 } })
			{
				return new KeepGroupMember(emittedHeight, 0d, false, 0);
			}

			return Paragraph(p, paragraphLines, emittedHeight, options);
		}

		if (lastInRun && block is TableModel)
		{
			return new KeepGroupMember(emittedHeight, result.Frame is TableFrame tableFrame ? Table(tableFrame, result.Height, options) : result.Height, false);
		}

		return new KeepGroupMember(emittedHeight, emittedHeight, false);
	}

	/// <summary>A paragraph member: under keep-lines-together the whole paragraph must fit; otherwise the lines up to
	/// the first allowed break (two under widow control) must fit, and the paragraph is breakable when it holds at
	/// least twice that many lines.</summary>
	private static KeepGroupMember Paragraph(ParagraphModel p, IReadOnlyList<LineFrame> lines, double height, LayoutOptions options)
	{
		ParagraphProperties paragraphProperties = p.Properties;
		if (options.ApplyKeepRules && paragraphProperties.KeepLinesTogether)
		{
			LineFrame lastLine = lines[lines.Count - 1];
			// The bottom of the last line, measured from the top of the column, is taken rather
			// than the full height, so the paragraph's space-after need not fit.
			return new KeepGroupMember(height, lastLine.Bounds.Y + lastLine.Bounds.Height, false);
		}

		bool widowControl = options.ApplyKeepRules && paragraphProperties.WidowControl;
		int minLines = (widowControl ? 2 : 1);
		bool breakable = lines.Count >= 2 * minLines;
		// With widow control, two lines must fit before a break and two must follow it, so four
		// lines are the least that can break; a three-line paragraph must fit whole.
		LineFrame mustFitLine = (((breakable & widowControl) ? lines[1] : (breakable ? lines[0] : lines[lines.Count - 1])));
		return new KeepGroupMember(height, mustFitLine.Bounds.Y + mustFitLine.Bounds.Height, breakable, minLines);
	}

	/// <summary>A table member, last in its run: the height that must fit before the table can break - past its header
	/// rows and any rows kept with the next, the whole table where nothing is left to break before.</summary>
	private static double Table(TableFrame t, double height, LayoutOptions options)
	{
		IReadOnlyList<RowFrame> rows = t.Rows;
		if (rows.Count == 0)
		{
			return height;
		}

		int i = 0;
		// If every row is a header, i ends on the last row, and the check below treats that as no
		// break point.
		for (int k = 0; k < rows.Count; k++)
		{
			i = k;
			if (!rows[k].Source.Properties.IsHeader)
			{
				break;
			}
		}

		bool keptWithNext = false;
		if (options.ApplyKeepRules)
		{
			// A row kept with the next cannot end the page, so the break point moves down until a
			// row is free to be left behind.
			while (i < rows.Count - 1 && KeepWithNext(rows[i]))
			{
				i++;
				keptWithNext = true;
			}
		}

		// No row follows to break before: the whole table must fit unless the last row itself can
		// split.
		if (i >= rows.Count - 1)
		{
			// Even the last reached row is bound to the next one, so nothing in the table can be
			// left for the next page.
			if (keptWithNext && KeepWithNext(rows[i]))
			{
				return height;
			}

			return Unit(rows[i], options) ?? height;
		}

		RowFrame rowFrame = rows[i];
		// Bottom of the first row the table may break after, in column coordinates.
		double candidate = rowFrame.Bounds.Y + rowFrame.Bounds.Height;
		if (!keptWithNext)
		{
			return candidate;
		}

		// After keep-with-next rows, the bound row may still split inside itself, which needs less
		// room than its whole height.
		return Unit(rowFrame, options) ?? candidate;
	}

	/// <summary>Whether the first paragraph of a row's first cell is marked keep-with-next.</summary>
	private static bool KeepWithNext(RowFrame row)
	{
		if (row.Source.Cells is { Count: >= 1 } c && c[0] is { Blocks: { Count: >= 1 } b } && b[0] is ParagraphModel p)
		{
			return p.Properties.KeepWithNext;
		}

		return false;
	}

	/// <summary>The earliest point at which a splittable row can break: the smallest cell minimum; null when the row
	/// may not split or no cell can break.</summary>
	private static double? Unit(RowFrame row, LayoutOptions options)
	{
		if (row.Source.Properties.CantSplit || row.Source.Properties.HeightRule == TableRowHeightRule.Exact)
		{
			return null;
		}

		double? candidate = null;
		foreach (CellFrame cell in row.Cells)
		{
			// The smallest cell minimum wins, since a row split only needs one cell to reach its
			// first break.
			if (CellMinimum(cell, options) is { } value && (candidate is not { } current || value < current))
			{
				candidate = value;
			}
		}

		return candidate;
	}

	/// <summary>A cell's earliest break: the bottom of its first paragraph's first allowed break, or the bottom of
	/// that paragraph when it cannot break and more blocks follow; null otherwise.</summary>
	private static double? CellMinimum(CellFrame cell, LayoutOptions options)
	{
		if (cell.Blocks.Count == 0 || cell.Blocks[0] is not ParagraphFrame { ParagraphLines: (var lines and not null) and { Count: > 0 } } paragraphFrame)
		{
			return null;
		}

		// A lone paragraph that cannot break gives no break point, while one followed by more
		// blocks can break after its bottom.
		double? paragraphBottom = ((cell.Blocks.Count > 1) ? paragraphFrame.Bounds.Y + paragraphFrame.Bounds.Height : null);
		ParagraphProperties paragraphProperties = paragraphFrame.Paragraph.Properties;
		if (options.ApplyKeepRules && paragraphProperties.KeepLinesTogether)
		{
			return paragraphBottom;
		}

		int minLines = (options.ApplyKeepRules && paragraphProperties.WidowControl ? 2 : 1);
		if (lines.Count >= 2 * minLines)
		{
			// minLines 2 takes the second line, minLines 1 the first.
			LineFrame breakLine = lines[minLines - 1];
			return breakLine.Bounds.Y + breakLine.Bounds.Height;
		}

		return paragraphBottom;
	}
}
