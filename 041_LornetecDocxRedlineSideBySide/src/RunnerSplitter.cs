using System;
using System.Collections.Generic;
using System.Linq;

using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.RedlineSideBySide;

/// <summary>
/// Builds the runner document: each copy in its own header/footer part with a private relationship table, and the stamp
/// references on every section, replacing the authored running content.
/// </summary>
internal static class RunnerSplitter
{
	public static void Write(string sourcePath, RunnerSplit split, string outputPath)
	{
		using var document = DocxDocument.Open(sourcePath);
		var body = document.MainDocxPart;
		var sections = RunnerRouting.BodySections(body).ToArray();
		
		// The copies: each in its own part, each with a private relationship table.
		var idByUri = sections
			.SelectMany(s => s.Elements())
			.Where(e => e.Name == XNames.W.headerReference || e.Name == XNames.W.footerReference)
			.Select(e => e.Attribute(XNames.R.id)?.Value)
			.OfType<string>()
			.Distinct()
			.Where(id => body.TryGetPartById(id, out _))
			.GroupBy(id => body.GetPartById(id).Uri.ToString())
			.ToDictionary(g => g.Key, g => g.First());
		var copyIds = new Dictionary<(string SourcePart, int Copy), string>();
		foreach (var copy in split.Copies)
		{
			var source = body.GetPartById(idByUri[copy.SourcePart]);
			var partId = copy.Kind == "header" ? body.AddDefaultHeaderPart() : body.AddDefaultFooterPart();
			var part = body.GetPartById(partId);
			// The source root is copied, so the authored part stays untouched and copy 0 can keep
			// using it.
			var root = new XElement(source.XRoot!);
			// Snapshot with ToArray so the walk is not disturbed; each relationship id is
			// re-pointed at a relationship copied into the new part, since the source ids mean
			// nothing there.
			foreach (var attribute in root.DescendantsAndSelf().Attributes().Where(a => a.Name.Namespace == XNames.R.id.Namespace).ToArray())
			{
				attribute.Value = part.CopyRelationshipAndAssociatedData(source, attribute.Value, failSilently: false);
			}
			// The copy's paragraphs take the identities the split assigned them.
			foreach (var paragraph in root.Descendants(XNames.W.p))
			{
				var paraId = paragraph.Attribute(XNames.W14.paraId)?.Value;
				if (paraId != null && copy.ParaIds.TryGetValue(paraId, out var paraId2))
				{
					paragraph.SetAttributeValue(XNames.W14.paraId, paraId2);
				}
			}
			part.XRoot = root;
			copyIds[(copy.SourcePart, copy.Copy)] = partId;
		}

		// The stamps replace the authored running content, so the split file has exactly one reference of each kind and type.
		foreach (var assignment in split.Assignments)
		{
			var section = sections[assignment.Section];
			var name = RunnerRouting.ReferenceName(assignment.Kind);
			// Removing the matching reference first keeps one reference per kind and type after
			// the stamp is added.
			section.Elements(name).Where(r => r.Attribute(XNames.W.type)?.Value == assignment.Type).Remove();
			// Copy 0 is the authored part itself; any other copy must already have been created by
			// the loop above.
			var owner = assignment.Copy == 0 ? idByUri[assignment.SourcePart] : copyIds[(assignment.SourcePart, assignment.Copy)];
			section.AddFirst(new XElement(name, new XAttribute(XNames.W.type, assignment.Type), new XAttribute(XNames.R.id, owner)));
		}
		// OOXML's reference sequence places the headers before the footers.
		foreach (var section in sections)
		{
			var references = section.Elements().Where(e => e.Name == XNames.W.headerReference || e.Name == XNames.W.footerReference)
				.OrderBy(e => e.Name == XNames.W.headerReference ? 0 : 1).ToArray();
			// Removing and re-adding puts every reference first in the section, headers before
			// footers.
			references.Remove();
			section.AddFirst(references);
		}
		document.SaveAs(outputPath);
	}
}
