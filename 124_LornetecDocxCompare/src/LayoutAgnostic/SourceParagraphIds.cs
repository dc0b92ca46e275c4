using System;
using System.Collections.Generic;
using System.Linq;

using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.LayoutAgnostic
{
	/// <summary>
	/// Comparison-run bookkeeping kept in private (DR) attributes: the source paragraph
	/// IDs each compared side links back to.
	/// </summary>
	internal static class SourceParagraphIds
	{
		/// <summary>The attribute that carries a side's unsplit-group source paragraph IDs.</summary>
		public static XName IdName(Side side) =>
			side == Side.Left ? DR.leftParaId : DR.rightParaId;

		/// <summary>
		/// Holds the space-separated list when a paragraph links to more than one source ID.
		/// </summary>
		private static XName IdsName(Side side) =>
			side == Side.Left ? DR.leftParaIds : DR.rightParaIds;

		/// <summary>
		/// Stamps every real paragraph of <paramref name="document"/> with its source
		/// <c>w14:paraId</c> under <paramref name="side"/>'s attribute, so linkage
		/// survives layout normalization even for paragraphs no unit ever covered.
		/// </summary>
		public static void Stamp(DocxDocument document, Side side)
		{
			var name = IdName(side);
			foreach (var part in document.ContentParts)
				foreach (var paragraph in part.XRoot?.Descendants(XNames.W.p) ?? Enumerable.Empty<XElement>())
				{
					// w14:paraId is preferred; DR.sourceParaId covers paragraphs without one.
					var paraId = paragraph.Attribute(XNames.W14.paraId)
						?? paragraph.Attribute(DR.sourceParaId);
					if (paraId?.Value is { } id)
						paragraph.SetAttributeValue(name, id);
				}
		}

		public static void Link(
			IEnumerable<ParagraphUnit> structure, IEnumerable<ParagraphUnit> content, Side contentSide)
		{
			// IDs come from the content side's origin paragraphs, deduplicated in first-seen
			// order.
			var ids = Distinct(content.SelectMany(unit => unit.OriginParagraphs), contentSide);
			// Units with no source paragraph are skipped.
			foreach (var paragraph in structure.Select(unit => unit.SourceParagraph).OfType<XElement>())
				Stamp(paragraph, ids, contentSide);
		}

		/// <summary>Copies the origin linkage every source paragraph of <paramref name="unit"/> carries onto <paramref name="paragraph"/>.</summary>
		public static void CopyFrom(ParagraphUnit unit, XElement paragraph)
		{
			foreach (var side in new[] { Side.Left, Side.Right })
				Stamp(paragraph, Distinct(unit.OriginParagraphs, side), side);
		}

		/// <summary>
		/// Paragraphs never stamped for this side contribute nothing.
		/// </summary>
		private static string[] Distinct(IEnumerable<XElement> paragraphs, Side side) =>
			paragraphs
				.Select(paragraph => paragraph.Attribute(IdName(side))?.Value)
				.OfType<string>()
				.Distinct()
				.ToArray();

		private static void Stamp(XElement paragraph, string[] ids, Side contentSide)
		{
			// With no IDs, existing linkage is left as it is rather than cleared.
			if (ids.Length == 0)
				return;

			// The single attribute always holds the first ID, so readers needing one ID need not
			// split the list.
			paragraph.SetAttributeValue(IdName(contentSide), ids[0]);
			// Setting null removes a stale list when only one ID remains.
			paragraph.SetAttributeValue(IdsName(contentSide), ids.Length > 1 ? string.Join(" ", ids) : null);
		}
	}
}
