/*
 * Step that, after comparison, turns each cell revision marker under a w:tcPr into a cellRevision
 * attribute on that w:tcPr, in every content part. It does this only when table comparison and
 * cell revision suppression are both switched on. Preprocessing does nothing.
 */
using System.Linq;

using Lornetec.Docx.Compare.Config;
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Preprocessing.Steps;

internal class SuppressCellRevisions : IProcessingStep
{
	private readonly DocxCompareConfig config;

	public SuppressCellRevisions(PreprocessingContext context)
	{
		config = context.DocxCompareConfig;
	}

	public void Preprocess(DocxDocument document) {}

	public void Postprocess(DocxDocument document)
	{
		if (!config.CompareTables
			|| !config.SuppressCellRevisionMarkers
		)
		{
			return;
		}

		Convert(document);
	}

	public static void Convert(DocxDocument document)
	{
		foreach (var change in document.ContentParts
			.Select(p => p.XRoot)
			.WhereNotNull()
			.SelectMany(r => r.Descendants(XNames.W.tc))
			.Select(c => c.Element(XNames.W.tcPr))
			.WhereNotNull()
			.SelectMany(e => e.Elements().Where(e => MarkupClass.CellRevisionElements.Contains(e.Name)))
		)
		{
			// The marker's local name is stored on w:tcPr so the kind of cell revision is kept
			// after the marker is removed.
			change.Parent.AssertNotNull().Add(new XAttribute(DR.cellRevision, change.Name.LocalName));
			change.Remove();
		}
	}
}
