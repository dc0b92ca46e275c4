using System.Linq;

using Lornetec.Docx.Compare.DiffElements;
using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Preprocessing.Steps;

internal static class SectionBreakCleanup
{
	public static void TrimFalsePositivePageBreaks(DocxDocument document)
	{
		// Pairs each section-ending paragraph with the section after it; the break is trimmed only
		// when the next section starts on a new flow, this paragraph carries a non-match change,
		// and the surrounding text is mostly matched.
		foreach ((SectInfo breakPara, SectInfo next) in document.MainDocxPart.XRoot.AssertNotNull()
			.EnumerateSections()
			.SelectPairwise()
			.Where(p => SectionBreakSemantics.IsFlowBreak(p.Item2.SectPr))
			.Where(p => IsDeletedParagraph(p.Item1.Para))
			.Where(p => IsPaginationFalsePositive(p.Item1)))
		{
			SectionBreakSemantics.TrimBreak(breakPara.SectPr, next.SectPr);
		}
	}

	/// <summary>
	/// For section breaks inside deleted paragraphs, replace a multi-column declaration
	/// with the column declaration of the following surviving section.
	/// </summary>
	internal static void PropagateColsIntoDeletedSections(DocxDocument document)
	{
		var root = document.MainDocxPart.XRoot;
		XElement? pending = null;
		// Walks the section properties from last to first, so each deleted section sees the column
		// settings of the surviving section that follows it.
		var sectPrs = root.Descendants(XNames.W.sectPr).Reverse().ToList();
		foreach (var p in sectPrs)
		{
			if (IsInDeletedParagraph(p))
			{
				if (p.Element(XNames.W.cols) is { } deleted && SectionBreakSemantics.IsMultiColumn(deleted))
				{
					// Single-column declarations in deleted sections are left as they are; only
					// multi-column ones are replaced.
					deleted.Remove();
					// With no surviving section after it, the multi-column declaration is dropped
					// and nothing is inserted.
					if (pending is not null)
					{
						p.InsertInWmlOrder(pending, XNames.W.CT_SectPr);
					}
				}
			}
			else
			{
				// Kept as a clone so each insertion adds a separate copy and the surviving section
				// keeps its own element.
				pending = p.Element(XNames.W.cols)?.Clone();
			}
		}
	}

	// True when the candidate break paragraph carries a page-marker change other than a match.
	private static bool IsDeletedParagraph(IReadOnlyXElement para) =>
		para.Attribute(DR.pgMarkerChangeType)?.Value is { } changeType
		&& changeType != ChangeType.Match.ToString();

	// True when the text before the break and the text after it both look mostly unchanged.
	private static bool IsPaginationFalsePositive(SectInfo suspect)
	{
		// With no following block there is nothing after the break to judge, so the break is kept.
		XElement? next = suspect.Para.ElementsAfterSelf().FirstOrDefault(e => e.Name.IsAnyOf(MarkupClass.BlockElement));
		if (next is null)
		{
			return false;
		}

		// The paragraph holding the break counts toward the "before" side, together with the block
		// before it.
		IReadOnlyXElement[] before = suspect.PrevBlock is { } prev
			? new IReadOnlyXElement[] { prev, suspect.Para }
			: new IReadOnlyXElement[] { suspect.Para };
		bool enoughBefore = IsLikelyPageFalsePositive(before) || EndsWithMatchedText(before);
		bool enoughAfter = IsLikelyPageFalsePositive(next) || StartsWithMatchedText(next);
		return enoughBefore && enoughAfter;
	}

	// The last non-blank text of the blocks is unchanged.
	private static bool EndsWithMatchedText(params IReadOnlyXElement[] blocks) =>
		blocks.Reverse().SelectMany(b => b.ParagraphText().Reverse()).FirstOrDefault(HasText).IsMatchedElement();

	// The first non-blank text of the block is unchanged.
	private static bool StartsWithMatchedText(IReadOnlyXElement block) =>
		block.ParagraphText().FirstOrDefault(HasText).IsMatchedElement();

	private static bool HasText(IReadOnlyXElement leaf) =>
		leaf.Value.Any(c => !char.IsWhiteSpace(c));

	// If at most 30% of the text in the blocks is changed, it's likely a page-break false positive.
	private static bool IsLikelyPageFalsePositive(params IReadOnlyXElement[] blocks)
	{
		int total = blocks.Sum(b => b.ParagraphText().Sum(t => t.Value.Length));
		// An empty block counts as unchanged, so a break between empty paragraphs can still be
		// trimmed.
		if (total == 0)
		{
			return true;
		}

		var nonMatchedBeforeTotal = blocks.Sum(b =>
			b.ParagraphText()
				.Where(t => !t.IsMatchedElement())
				.Sum(t => t.Value.Length));
		// For example, 30 changed characters out of 100 gives 0.3, which still passes.
		return (float)nonMatchedBeforeTotal / total <= 0.3f;
	}

	/// <summary>
	/// Only a w:sectPr inside a paragraph's w:pPr counts; the body-level w:sectPr is never treated
	/// as deleted.
	/// </summary>
	internal static bool IsInDeletedParagraph(IReadOnlyXElement sectPr) =>
		(sectPr.Parent?.Name == XNames.W.pPr
			?   sectPr.Parent.Parent
			:   null) is { } deletedPara
		&& deletedPara.Attribute(DR.pgMarkerChangeType)?.Value == ChangeType.Delete.ToString();
}
