/*
 * Removes page breaks that end a section's content before layout, so they do not add an empty
 * page. StripSectionFinal works through each section's block list and picks one paragraph per
 * section by three checks in turn, stopping at the first that applies. TrailingPageBreakIndex
 * finds where a paragraph's trailing page-break tail begins. StripTrailingBreak then removes one
 * break run and writes a modified copy of the paragraph back into the caller's array slot.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

internal static class DocumentFinalPageBreak
{
	/// <summary>
	/// Rewrites sectionBlocks in place, one slot per section, with at most one strip per section.
	/// </summary>
	internal static void StripSectionFinal(IReadOnlyList<DocumentBlock>[] sectionBlocks, IReadOnlyList<SectionModel> sections, LayoutCompatibility compatibility, DocumentBlock finalBodyBlock)
	{
		for ( var i = 0; i < sectionBlocks.Length; i++ )
		{
			// A break-only paragraph followed by a paragraph whose trailing break is not at run 0
			// gets its own break removed first.
			var index = BreakBeforeBareMark(sectionBlocks[i]);
			if ( index >= 0 )
			{
				StripTrailingBreak(sectionBlocks, i, index, (ParagraphModel)sectionBlocks[i][index]);
				continue;
			}

			var stripped = false;
			// Only the first block, or the second in later sections, is examined, since a
			// non-qualifying block breaks the loop.
			for ( var j = i == 0 ? 0 : 1; j < sectionBlocks[i].Count && !stripped; j++ )
			{
				var blocks = sectionBlocks[i][j];
				if ( blocks is not ParagraphModel p || p.Runs.Count == 0 || TrailingPageBreakIndex(p) != p.Runs.Count - 1 )
				{
					break;
				}

				StripTrailingBreak(sectionBlocks, i, j, p);
				stripped = true;
			}

			if ( stripped )
			{
				continue;
			}

			var allBlocks = sectionBlocks[i];
			if ( allBlocks.Count == 0 || allBlocks[allBlocks.Count - 1] is not ParagraphModel paragraph || TrailingPageBreakIndex(paragraph) < 0 )
			{
				continue;
			}

			// Math.Min makes the last section check its own break type.
			var next = sections[Math.Min(i + 1, sections.Count - 1)];
			if ( i != 0 && !next.BreakBefore.SolelyAdvancesPage() )
			{
				continue;
			}

			// Word strips section-final page breaks before layout.
			var trailingBreak = TrailingPageBreakIndex(paragraph);
			// With the break at run 0, the whole paragraph is dropped when every other run in the
			// filter is empty. Without tracked runs or hyperlinks the filter is empty, so All is
			// true.
			if ( trailingBreak == 0 && paragraph.Runs.Where(( _, j ) => j != trailingBreak && ( paragraph.HasTrackedRun || paragraph.Runs[j] is Hyperlink )).All(r => r.Fragments.Count == 0) )
			{
				sectionBlocks[i] = allBlocks.Take(allBlocks.Count - 1).ToArray();
			}
			else
			{
				StripTrailingBreak(sectionBlocks, i, allBlocks.Count - 1, paragraph);
			}
		}
	}

	/// <summary>
	/// Returns the index of a break-only paragraph, or one with a deleted mark, when a later
	/// paragraph has a trailing break past run 0. Paragraphs with a break at run 0 are skipped; any
	/// non-paragraph gives -1.
	/// </summary>
	private static int BreakBeforeBareMark(IReadOnlyList<DocumentBlock> blocks)
	{
		for ( var i = 0; i < blocks.Count; i++ )
		{
			if ( blocks[i] is not ParagraphModel paragraph || paragraph.Runs.Count == 0 || TrailingPageBreakIndex(paragraph) != paragraph.Runs.Count - 1
				|| ( paragraph.Runs.Take(paragraph.Runs.Count - 1).Any(r => r.Fragments.Count != 0) && !paragraph.MarkParagraph.Deleted ) )
			{
				continue;
			}

			for ( var j = i + 1; j < blocks.Count; j++ )
			{
				if ( blocks[j] is not ParagraphModel following )
				{
					return -1;
				}

				var breakIndex = TrailingPageBreakIndex(following);
				if ( breakIndex == 0 )
				{
					continue;
				}

				return breakIndex > 0 ? i : -1;
			}

			return -1;
		}

		return -1;
	}

	/// <summary>
	/// Walks back from the last run; each run in the tail overwrites the result. For runs [text,
	/// break, empty text], index 2 sets 2, index 1 sets 1, and text stops the walk, giving 1.
	/// </summary>
	internal static int TrailingPageBreakIndex(ParagraphModel paragraph)
	{
		var breakIndex = -1;
		for ( var i = paragraph.Runs.Count - 1; i >= 0; i-- )
		{
			var run = paragraph.Runs[i];
			if ( run is Hyperlink or PageNumber or PageLinkField ? run.Fragments.Count != 0 : run.Fragments.Any(f => f is not PageBreakFragment) )
			{
				break;
			}

			breakIndex = run switch
			{
				TextRun textRun when textRun.Fragments.All(f => f is PageBreakFragment) => i,
				Hyperlink hyperlink when hyperlink.Runs.OfType<TextRun>().All(r => r.Fragments.All(f => f is PageBreakFragment)) => i,
				_ => -1
			};
		}

		return breakIndex;
	}

	/// <summary>
	/// Finds the first block equal to paragraph in any section and strips it there.
	/// </summary>
	private static ParagraphModel StripTrailingBreak(IReadOnlyList<DocumentBlock>[] sectionBlocks, int index, ParagraphModel paragraph)
	{
		for ( var i = 0; i < sectionBlocks.Length; i++ )
		{
			for ( var j = 0; j < sectionBlocks[i].Count; j++ )
			{
				if ( sectionBlocks[i][j] == paragraph )
				{
					return StripTrailingBreak(sectionBlocks, i, j, paragraph);
				}
			}
		}

		return paragraph;
	}

	private static ParagraphModel StripTrailingBreak(IReadOnlyList<DocumentBlock>[] sectionBlocks, int index, int blockIndex, ParagraphModel paragraph)
	{
		var trailingBreak = TrailingPageBreakIndex(paragraph);
		// A result of -1 skips the loop, returning the paragraph unchanged.
		for ( var k = trailingBreak; k >= 0 && k < paragraph.Runs.Count; k++ )
		{
			if ( paragraph.Runs[k] is not ILineBreakRun breakRun || breakRun.Fragments.Any(f => f is not PageBreakFragment) )
			{
				continue;
			}

			var breakIndex = k;
			var strippedRuns = paragraph.Runs.Where(( a, i ) => i != breakIndex).ToArray();
			var stripped = paragraph with { Runs = strippedRuns };
			// Builds a new array for the section rather than mutating the existing list.
			sectionBlocks[index] = sectionBlocks[index].Select(( b, i ) => i == blockIndex ? stripped : b).ToArray();
			return stripped;
		}

		return paragraph;
	}
}
