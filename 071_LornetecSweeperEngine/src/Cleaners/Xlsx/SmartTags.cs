/*
 * Finds <smartTags> elements in each worksheet part's XML. Scan adds one report entry per child of
 * each such element. Clean handles each element as a whole: it asks the policy once per element,
 * removes the element unless it is preserved, and saves the part's document after each removal.
 * Both go through AllSmartTagsWithParts, which loads every worksheet part once and yields each
 * match together with its part and document.
 */
namespace Lornetec.Sweeper.Engine.Cleaners.Xlsx;

using System;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using XElement = Lornetec.Xml.XElement;
using XDocument = Lornetec.Xml.XDocument;

internal sealed class SmartTags : IStep
{
	public void Scan(SpreadsheetDocument doc, FileScanBuilder report)
	{
		foreach (XElement st in AllSmartTags(doc))
		{
			foreach (XElement _ in st.Elements())
			{
				report.Add(new MetadataEntry.SmartTag());
			}
		}
	}

	public void Clean(IPolicy policy, SpreadsheetDocument doc, FileCleaningBuilder report, XlsxCleaningContext ctx)
	{
		foreach ((OpenXmlPart part, XDocument xdoc, XElement st) in AllSmartTagsWithParts(doc))
		{
			var entry = new MetadataEntry.SmartTag();
			CleaningAction a = policy.GetAction(report.Path, entry);
			switch (a)
			{
				case CleaningAction.Preserve: break;
				case CleaningAction.Remove or CleaningAction.StringReplace:
					st.Remove();
					break;
				default: throw new InvalidOperationException(
					"Unexpected action for smart tags: " + a.GetType().Name);
			}
			report.Add(entry, a);
			// Preserved elements leave the XML unchanged, so only removals write the part back.
			if (a is not CleaningAction.Preserve)
				XmlHelpers.Save(part, xdoc);
		}
	}

	// Every <smartTags/> element in every worksheet part. Used by Scan.
	private static IEnumerable<XElement> AllSmartTags(SpreadsheetDocument doc) =>
		AllSmartTagsWithParts(doc).Select(t => t.Item3);

	// Parallel form for Clean, which needs to Save the XDoc after mutating it.
	private static IEnumerable<(OpenXmlPart Part, XDocument XDoc, XElement SmartTagsEl)> AllSmartTagsWithParts(SpreadsheetDocument doc)
	{
		IEnumerable<WorksheetPart> worksheetParts = doc.WorkbookPart?.WorksheetParts
			?? Enumerable.Empty<WorksheetPart>();
		foreach (WorksheetPart wp in worksheetParts)
		{
			XDocument? xdoc = XmlHelpers.Load(wp);
			if (xdoc?.Root is null) continue;
			// The matches are collected into a list before yielding, so the caller's removals do
			// not alter the sequence still being walked.
			List<XElement> matches = xdoc.Root.Descendants()
				.Where(e => e.Name.LocalName == "smartTags")
				.ToList();
			foreach (XElement st in matches)
			{
				yield return (wp, xdoc, st);
			}
		}
	}
}
