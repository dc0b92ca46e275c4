/*
 * Marks each paragraph whose inlines are a page break followed by exactly one line break. When
 * AddLineBreakWithPageBreak is set, Apply copies each such paragraph with
 * InsertsBlankLineAfterPageBreak set; comment range marks around the line break are ignored.
 */
using System.Collections.Generic;
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

internal static class PageBreakThenLineBreak
{
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	internal static int LineBreakIndex(IReadOnlyList<Inline> inlines)
	{
		// Index 0 holds the page break. For example, [page, mark, line, mark] returns 4, while
		// [page, line, text] returns -1 because text follows the line break.
		var i = 1;
		i = SkipCommentAnchors(inlines, i);
		if (i < inlines.Count && inlines[i] is BreakInline { Role: BreakRole.Line })
		{
			i++;
			i = SkipCommentAnchors(inlines, i);
			return i == inlines.Count ? i : -1;
		}
		return -1;
	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	private static int SkipCommentAnchors(IReadOnlyList<Inline> inlines, int i)
	{
		while (i < inlines.Count && inlines[i] is CommentRangeMark)
		{
			i++;
		}
		return i;
	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	internal static IReadOnlyList<DocumentBlock> Apply(
		IReadOnlyList<DocumentBlock> blocks,
		LayoutCompatibility compatibility)
	{
		var changed = false;
		var result = new DocumentBlock[blocks.Count];
		for (var i = 0; i < blocks.Count; i++)
		{
			result[i] = blocks[i];
			if (compatibility.HasFlag(LayoutCompatibility.AddLineBreakWithPageBreak)
				&& blocks[i] is Paragraph { Inlines.Count: >= 2 } paragraph
				&& paragraph.Inlines[0] is BreakInline { Role: BreakRole.Page }
				&& LineBreakIndex(paragraph.Inlines) > 0)
			{
				result[i] = paragraph with { InsertsBlankLineAfterPageBreak = true };
				changed = true;
			}
		}
		// When no paragraph matched, the original list is returned and the copied array is
		// discarded.
		return changed ? result : blocks;
	}
}
