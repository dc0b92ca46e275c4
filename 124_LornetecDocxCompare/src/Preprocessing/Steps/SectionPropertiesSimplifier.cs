using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Preprocessing.Steps;

/// <summary>
/// Normalises w:sectPr for comparison purposes:
/// 	- column settings (w:cols) are dropped
/// 	- page size (w:pgSz) and page margins (w:pgMar) are reset to their defaults
/// </summary>
internal static class SectionPropertiesSimplifier
{
	public static void SimplifySections(DocxDocument document)
	{
		foreach (var p in document.MainDocxPart.XRoot.Descendants(XNames.W.sectPr))
		{
			// Column settings are removed here, so PropagateColsIntoDeletedSections has no effect
			// if it runs after this step.
			p.Element(XNames.W.cols)?.Remove();
			// Only elements that already exist are replaced; a missing w:pgSz or w:pgMar is not
			// added.
			p.Element(XNames.W.pgSz)?.ReplaceWith(DocxUtils.GetSectPrDefault(XNames.W.pgSz));
			p.Element(XNames.W.pgMar)?.ReplaceWith(DocxUtils.GetSectPrDefault(XNames.W.pgMar));
		}
	}
}
