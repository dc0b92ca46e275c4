/*
 * Lists every worksheet hyperlink in a spreadsheet, gives it a readable label, and then either
 * reports it or removes it according to the cleaning policy. EnumerateHyperlinks loads each
 * worksheet's XML once and yields one HyperlinkInfo per hyperlink element. All links on the same
 * sheet share that one XDocument. Scan only reports the labels. Clean asks the policy about each
 * link, and DeleteHyperlink edits and saves the shared document.
 */
using DocumentFormat.OpenXml.Packaging;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Xml;

namespace Lornetec.Sweeper.Engine.Cleaners.Xlsx;

internal sealed class Hyperlinks
	: IStep
{
	/// <summary>
	/// Matches the relationship-id attribute (r:id) that points an external hyperlink at a
	/// relationship of the worksheet part.
	/// </summary>
	private static readonly XName riAttr = XName.Get(
		"id",
		"http://schemas.openxmlformats.org/officeDocument/2006/relationships");

	public void Scan(
		SpreadsheetDocument doc,
		FileScanBuilder report)
	{
		foreach (var info in EnumerateHyperlinks(doc))
		{
			report.Add(new MetadataEntry.Hyperlink(info.Label));
		}
	}

	public void Clean(
		IPolicy policy,
		SpreadsheetDocument doc,
		FileCleaningBuilder report,
		XlsxCleaningContext ctx)
	{
		// Materialized first, because deleting elements while the lazy Descendants query is still
		// running would disturb it.
		foreach (var info in EnumerateHyperlinks(doc).ToList())
		{
			var entry = new MetadataEntry.Hyperlink(info.Label);
			var action = policy.GetAction(report.Path, entry);

			if (action is not CleaningAction.Preserve)
			{
				// Remove and StringReplace both delete the link outright, since a hyperlink has no
				// text that gets rewritten.
				if (!(action is CleaningAction.Remove || action is CleaningAction.StringReplace))
				{
					throw new InvalidOperationException(
						"Unexpected action for hyperlinks: "
							+ action.GetType().Name);
				}

				DeleteHyperlink(
					info.Part,
					info.Hyperlink,
					info.Xml);
			}

			report.Add(entry, action);
		}
	}

	private static IEnumerable<HyperlinkInfo> EnumerateHyperlinks(
		SpreadsheetDocument doc)
	{
		var workbookPart = doc.WorkbookPart;
		if (workbookPart?.Workbook?.Sheets == null)
		{
			return [];
		}

		var sheetsByRelationship =
			SheetRefs.BuildSheetNamesByRelId(workbookPart);

		return workbookPart.WorksheetParts
			.SelectMany(worksheetPart =>
			{
				var sheetName =
					SheetRefs.GetSheetName(
						workbookPart,
						sheetsByRelationship,
						worksheetPart,
						"Sheet");

				var xml = XmlHelpers.Load(worksheetPart);
				if (xml?.Root == null)
				{
					return Enumerable.Empty<HyperlinkInfo>();
				}

				// Maps each hyperlink relationship id to its target URI so that r:id attributes
				// can be resolved into labels.
				var relationships =
					worksheetPart
						.HyperlinkRelationships
						.ToDictionary(
							r => r.Id,
							r => r.Uri);

				return xml.Root.Descendants()
					.Where(e =>
						e.Name.LocalName == "hyperlink")
					.Select(link =>
						new HyperlinkInfo(
							worksheetPart,
							xml,
							link,
							BuildHyperlinkLabel(
								sheetName,
								link,
								relationships)));
			});
	}

	private static string BuildHyperlinkLabel(
		string sheetName,
		XElement hyperlink,
		IReadOnlyDictionary<string, System.Uri> relationships)
	{
		// A link with no ref attribute is still labelled, using an empty cell reference.
		var reference =
			hyperlink.Attribute("ref")?.Value
			?? string.Empty;

		var qualified =
			SheetRefs.QualifiedRef(
				sheetName,
				reference);

		var target =
			GetHyperlinkTarget(hyperlink, relationships);

		// A target made only of whitespace is treated as missing, so the label is just the
		// qualified cell reference with no " -> target" suffix.
		if (!string.IsNullOrWhiteSpace(target))
		{
			return qualified + " -> " + target;
		}

		return qualified;
	}

	private static string? GetHyperlinkTarget(
		XElement hyperlink,
		IReadOnlyDictionary<string, System.Uri> relationships)
	{
		var relId =
			hyperlink.Attribute(riAttr)?.Value;
		// An external relationship takes precedence. If r:id is missing or unknown, the
		// in-workbook location attribute is used instead, and that may be null.
		if (!string.IsNullOrWhiteSpace(relId)
			&& relationships.TryGetValue(
				relId,
				out var uri))
		{
			return RelationshipTarget.Describe(uri);
		}

		return hyperlink.Attribute("location")?.Value;
	}

	private static void DeleteHyperlink(
		WorksheetPart worksheetPart,
		XElement hyperlink,
		XDocument xml)
	{
		var relId =
			hyperlink.Attribute(riAttr)?.Value;

		// The relationship id is read before the element is removed, so the external target
		// relationship is dropped along with the link.
		XmlHelpers.TryDeleteReferenceRelationship(
			worksheetPart,
			relId);

		var parent = hyperlink.Parent;
		hyperlink.Remove();

		// A hyperlinks container left with no children is removed as well, so no empty wrapper
		// element stays behind.
		if (parent != null
			&& parent.Name.LocalName == "hyperlinks"
			&& !parent.HasElements)
		{
			parent.Remove();
		}

		// Saves the whole shared sheet document after each deletion, so earlier removals on the
		// same sheet are kept too.
		XmlHelpers.Save(worksheetPart, xml);
	}

	private record HyperlinkInfo(
		WorksheetPart Part,
		XDocument Xml,
		XElement Hyperlink,
		string Label);
}
