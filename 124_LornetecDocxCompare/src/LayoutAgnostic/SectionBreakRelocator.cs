using System.Linq;

using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.LayoutAgnostic
{
	/// <summary>
	/// Handles trailing section breaks on the section-agnostic surface: a break moves past
	/// an inserted paragraph, and break properties can be cloned or made continuous.
	/// </summary>
	internal static class SectionBreakRelocator
	{
		/// <summary>
		/// Moves a trailing break's <c>w:sectPr</c> from an anchor paragraph onto an
		/// inserted paragraph.
		/// </summary>
		public static void MoveBreakPast(XElement anchorParagraph, XElement insertedParagraph)
		{
			// Removing before attaching leaves exactly one copy of the break; when the anchor has
			// none, the inserted paragraph is left untouched.
			var sectPr = TakeBreak(anchorParagraph);
			if (sectPr is not null)
				AttachBreak(insertedParagraph, sectPr);
		}

		/// <summary>
		/// Removes a paragraph-level <c>w:sectPr</c> from a non-cell paragraph and returns
		/// it. Null when the paragraph has none, sits in a cell, or lacks properties.
		/// </summary>
		public static XElement TakeBreak(XElement anchorParagraph)
		{
			if (anchorParagraph is null || anchorParagraph.Name != XNames.W.p)
				return null;
			// Paragraph-level breaks inside table cells are not moved, so cell paragraphs return
			// null.
			if (anchorParagraph.Ancestors().Any(a => a.Name == XNames.W.tc))
				return null;

			var sectPr = anchorParagraph.Element(XNames.W.pPr)?.Element(XNames.W.sectPr);
			// Detaching here lets the caller reattach the same element elsewhere.
			sectPr?.Remove();
			return sectPr;
		}

		/// <summary>
		/// Places <paramref name="sectPr"/> in schema order among the paragraph properties of
		/// <paramref name="target"/>, or of a new paragraph after it when it is no paragraph.
		/// </summary>
		public static void AttachBreak(XElement target, XElement sectPr)
		{
			// A non-paragraph target, such as a table, cannot hold a break, so a new empty
			// paragraph after it carries one.
			var paragraph = target.Name == XNames.W.p
				? target
				: AddParagraphAfter(target);

			var pPr = paragraph.Element(XNames.W.pPr);
			if (pPr == null)
				paragraph.AddFirst(pPr = new XElement(XNames.W.pPr));

			// Any existing break on the target is dropped so the paragraph ends up with at most
			// one sectPr.
			pPr.Element(XNames.W.sectPr)?.Remove();
			pPr.InsertInWmlOrder(sectPr, XNames.W.CT_PPr);
		}

		private static XElement AddParagraphAfter(XElement element)
		{
			var paragraph = new XElement(XNames.W.p);
			element.AddAfterSelf(paragraph);
			return paragraph;
		}

		/// <summary>
		/// A fresh copy of <paramref name="sectPr"/> with its <c>DR.uuid</c> attributes
		/// stripped, so the copy shares no entity IDs with the original.
		/// </summary>
		public static XElement CloneSectPr(XElement sectPr)
		{
			var clone = new XElement(sectPr);
			// ToArray snapshots the attributes before removal, since removing while enumerating
			// would alter the sequence.
			clone.DescendantsAndSelf()
				.Attributes(DR.uuid)
				.ToArray()
				.Remove();
			return clone;
		}

		/// <summary>
		/// Rewrites <paramref name="sectPr"/> with a continuous section break, inserted in
		/// schema order among its settings (<c>w:type</c> precedes <c>w:pgSz</c>).
		/// </summary>
		public static void SetContinuous(XElement sectPr)
		{
			// Replaces an existing w:type rather than adding a second one.
			sectPr.InsertOrReplaceInWmlOrder(
				new XElement(XNames.W.type, new XAttribute(XNames.W.val, "continuous")),
				XNames.W.CT_SectPr);
		}
	}
}
