/*
 * Finds section breaks among the root's grandchildren: block elements and bare w:sectPr are paired
 * with the one before them, and each pair whose second member carries a w:sectPr, itself or under
 * w:pPr, becomes a SectInfo.
 */
using System.Collections.Generic;
using System.Linq;

using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Preprocessing.Steps;

internal static class BreakExtensions
{
	/// <summary>
	/// Candidates scanned for breaks: every block element plus a bare w:sectPr.
	/// </summary>
	private static readonly HashSet<XName> Border = [..MarkupClass.BlockElement, XNames.W.sectPr];

	public static IEnumerable<SectInfo> EnumerateSections(this XElement root)
	{
		return root
			.Elements()
			.SelectMany(e => e.Elements())
			.Where(e => e.Name.IsAnyOf(Border))
			.SelectPairwise()
			.Select(p => p.Item2.GetSectPr() is { } sectPr ? new SectInfo(p.Item1, p.Item2, sectPr) : null)
			.WhereNotNull();
	}

	private static XElement? GetSectPr(this XElement gSectBase) =>
		gSectBase.Name == XNames.W.sectPr
			? gSectBase
			: (gSectBase.Element(XNames.W.pPr))?.Element(XNames.W.sectPr);
}
