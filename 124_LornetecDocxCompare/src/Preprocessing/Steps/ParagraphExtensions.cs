/*
 * Helpers for reading paragraph text: one yields a paragraph's w:t and w:delText leaves, leaving
 * out text boxes and paragraph properties, and the other tells whether a leaf sits outside any
 * w:ins or w:del.
 */
using System.Collections.Generic;
using System.Linq;

using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Preprocessing.Steps;

internal static class ParagraphExtensions
{
	public static IEnumerable<IReadOnlyXElement> ParagraphText(this IReadOnlyXElement para)
	{
		return para.Descendants(
			null,
			e => !e.Name.IsAnyOf(XNames.W.txbxContent, XNames.W.pPr)
		).Where(e => e.Name.IsAnyOf(XNames.W.t, XNames.W.delText));
	}

	public static bool IsMatchedElement(this IReadOnlyXElement? leaf)
	{
		// A null leaf counts as not matched.
		return leaf is not null && !leaf.Ancestors().Any(a => a.Name.IsAnyOf(XNames.W.del, XNames.W.ins));
	}
}
