/*
 * Zeroes paragraph spacing between neighbouring blocks and returns the resulting block list. A
 * quick first scan returns the input list itself when no paragraph could be affected. Otherwise a
 * second pass builds a new array of the same length. For each paragraph, it compares the block
 * just before and the block just after, and clears spacing when they share a style (contextual
 * spacing) or belong to the same list (autospacing). Changed paragraphs are copied with `with`, so
 * the input blocks stay untouched.
 */
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

internal static class ContextualSpacingCollapser
{
	public static IReadOnlyList<DocumentBlock> Collapse(IReadOnlyList<DocumentBlock> blocks, NumberingDefinitions? numbering = null, bool htmlParagraphAutoSpacing = true)
	{
		// A paragraph counts as collapsible if it has contextual spacing. When
		// htmlParagraphAutoSpacing is on, it also counts if it has numbering plus before- or
		// after-autospacing. If no paragraph qualifies, the caller gets back the same list
		// instance with no copy.
		bool anyCollapsible = false;
		for (int i = 0; i < blocks.Count; i++)
		{
			ParagraphModel paragraphModel = blocks[i] as ParagraphModel;
			if (paragraphModel == null)
			{
				continue;
			}
			ParagraphProperties properties = paragraphModel.Properties;
			if (properties == null)
			{
				continue;
			}
			if (!properties.ContextualSpacing)
			{
				if (!htmlParagraphAutoSpacing)
				{
					continue;
				}
				if (!properties.Numbering.HasValue || (!properties.BeforeAutospacing && !properties.AfterAutospacing))
				{
					continue;
				}
			}
			anyCollapsible = true;
			break;
		}
		if (!anyCollapsible)
		{
			return blocks;
		}
		// Non-paragraphs and paragraphs without properties are placed in the same slot unchanged.
		DocumentBlock[] collapsed = new DocumentBlock[blocks.Count];
		for (int j = 0; j < blocks.Count; j++)
		{
			if (!(blocks[j] is ParagraphModel paragraph))
			{
				collapsed[j] = blocks[j];
				continue;
			}
			ParagraphProperties properties = paragraph.Properties;
			if (properties == null)
			{
				collapsed[j] = paragraph;
				continue;
			}
			if (properties.ContextualSpacing)
			{
				// The previous block only matches if it is a paragraph, so a preceding table never
				// clears SpacingBefore.
				if (j > 0 && SameStyle(blocks[j - 1], paragraph))
				{
					properties = properties with { SpacingBefore = 0.0, BeforeAutospacing = false };
				}
				// A following table is compared through the first paragraph of its first cell.
				if (j + 1 < blocks.Count && SameStyleAsNext(blocks[j + 1], paragraph))
				{
					properties = properties with { SpacingAfter = 0.0, AfterAutospacing = false };
				}
			}
			// This rule runs on the properties already updated by the contextual rule. If that
			// rule cleared an autospacing flag, this side is skipped.
			if (htmlParagraphAutoSpacing && properties.Numbering.HasValue)
			{
				if (properties.BeforeAutospacing && j > 0 && SameNumbering(blocks[j - 1], paragraph, numbering))
				{
					properties = properties with { SpacingBefore = 0.0, BeforeAutospacing = false };
				}
				if (properties.AfterAutospacing && j + 1 < blocks.Count && SameNumbering(blocks[j + 1], paragraph, numbering))
				{
					properties = properties with { SpacingAfter = 0.0, AfterAutospacing = false };
				}
			}
			// This is a reference comparison. A new paragraph is created only when a `with`
			// produced new properties, so untouched paragraphs keep their identity.
			collapsed[j] = ((properties != paragraph.Properties) ? (paragraph with
			{
				Properties = properties
			}) : paragraph);
		}
		return collapsed;
	}

	private static bool SameStyle(DocumentBlock neighbour, ParagraphModel paragraph)
	{
		ParagraphModel paragraphModel = neighbour as ParagraphModel;
		// The styles are compared ordinally. Two null StyleIds count as equal.
		return paragraphModel != null && paragraphModel.Properties != null && string.Equals(paragraphModel.Properties.StyleId, paragraph.Properties.StyleId, StringComparison.Ordinal);
	}

	private static bool SameStyleAsNext(DocumentBlock next, ParagraphModel paragraph)
	{
		if (!(next is TableModel tableModel))
		{
			return SameStyle(next, paragraph);
		}
		ParagraphModel leadingParagraph = LeadingParagraph(tableModel);
		return leadingParagraph != null && SameStyle(leadingParagraph, paragraph);
	}

	private static ParagraphModel? LeadingParagraph(TableModel table)
	{
		// A null or empty list at any level makes the lifted comparison false and returns null.
		if (!(table.Rows?.Count >= 1))
		{
			return null;
		}
		TableRow firstRow = table.Rows[0];
		if (!(firstRow?.Cells?.Count >= 1))
		{
			return null;
		}
		TableCell firstCell = firstRow.Cells[0];
		if (!(firstCell?.Blocks?.Count >= 1))
		{
			return null;
		}
		if (!(firstCell.Blocks[0] is ParagraphModel result))
		{
			return null;
		}
		return result;
	}

	private static bool SameNumbering(DocumentBlock sibling, ParagraphModel paragraph, NumberingDefinitions? numbering)
	{
		NumberingReference? reference = paragraph.Properties.Numbering;
		if (reference.HasValue)
		{
			NumberingReference ownReference = reference.GetValueOrDefault();
			if (sibling is ParagraphModel paragraphModel && paragraphModel.Properties != null)
			{
				reference = paragraphModel.Properties.Numbering;
				if (reference.HasValue)
				{
					NumberingReference siblingReference = reference.GetValueOrDefault();
					// Lists match by abstract definition when one resolves. For example, numIds 3
					// and 5 that both map to abstract id 1 give equal keys.
					return KeyFor(ownReference.NumId, numbering) == KeyFor(siblingReference.NumId, numbering);
				}
			}
		}
		return false;
	}

	private static ListIdentityKey KeyFor(int numId, NumberingDefinitions? numbering)
	{
		// An unresolved numId, or any numId when no definitions are passed, is keyed by the raw
		// numId with Dangling set. So a dangling id 2 never equals a resolved abstract id 2.
		int? abstractNumId = numbering?.GetAbstractNumId(numId);
		if (!abstractNumId.HasValue)
		{
			return new ListIdentityKey(Dangling: true, numId);
		}
		return new ListIdentityKey(Dangling: false, abstractNumId.Value);
	}

	/// <summary>
	/// Being a record struct gives value equality over both fields, which the == comparison in
	/// SameNumbering relies on.
	/// </summary>
	private readonly record struct ListIdentityKey(bool Dangling, int Id);
}
