/*
 * Finds the text of header placeholders in a presentation and either reports it or rewrites it
 * according to a policy. GetCandidateParts yields the slide, slide master, notes master and
 * handout master parts. GetHeaderOccurrences loads each part's XML once, and FindPlaceholderTexts
 * yields one TextInfo for each header placeholder shape that has text. Scan only reports these
 * entries. Clean asks the policy for an action per entry, edits the text elements in place,
 * records the entry and writes the part's XML back.
 */
using DocumentFormat.OpenXml.Packaging;

using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Xml;

namespace Lornetec.Sweeper.Engine.Cleaners.Pptx;

internal sealed class Headers: IStep
{
	public void Scan(PresentationDocument doc, FileScanBuilder report)
	{
		foreach (var info in GetHeaderTexts(doc))
		{
			report.Add(new MetadataEntry.Header(info.Key, info.Value));
		}
	}

	public void Clean(IPolicy policy, PresentationDocument doc, FileCleaningBuilder report)
	{
		foreach (var (part, root, textInfo) in GetHeaderOccurrences(doc))
		{
			var entry = new
						MetadataEntry.
						Header(textInfo.Key, textInfo.Value);
			// The action is chosen per occurrence, so two header placeholders in the same part can
			// be handled differently.
			var action   = policy.GetAction(report.Path, entry);

			switch (action)
			{
				case CleaningAction.Preserve:
					break;
				case CleaningAction.Remove:
					ClearText(textInfo.Elements);
					break;
				case CleaningAction.StringReplace replace:
					ReplaceText(textInfo.Elements, replace.Value);
					break;
				default:
					// An unrecognised action throws before report.Add, so that occurrence is
					// neither recorded nor saved.
					throw new InvalidOperationException("Unexpected action for headers: " + action.GetType().Name);
			}

			report.Add(entry, action);

			// Occurrences from one part share the same loaded XDocument, so a later save also
			// writes edits made for earlier occurrences of that part.
			if (action is not CleaningAction.Preserve)
			{
				XmlHelpers.Save(part, root);
			}
		}
	}

	private static IEnumerable<TextInfo> GetHeaderTexts(PresentationDocument doc)
	{
		return GetHeaderOccurrences(doc).Select(item => item.Item3);
	}

	private static IEnumerable<(OpenXmlPart, XDocument, TextInfo)> GetHeaderOccurrences(PresentationDocument doc)
	{
		foreach (var part in GetCandidateParts(doc))
		{
			var root = XmlHelpers.Load(part);

			if (root?.Root == null)
			{
				continue;
			}

			foreach (var info in FindPlaceholderTexts(root.Root, "hdr", part.Uri.ToString()))
			{
				yield return (part, root, info);
			}
		}
	}

	private static IEnumerable<OpenXmlPart> GetCandidateParts(PresentationDocument doc)
	{
		foreach (var part in doc.PresentationPart?.SlideParts ?? Enumerable.Empty<SlidePart>())
		{
			yield return part;
		}

		foreach (var part in doc.PresentationPart?.SlideMasterParts ?? Enumerable.Empty<SlideMasterPart>())
		{
			yield return part;
		}

		if (doc.PresentationPart?.NotesMasterPart != null)
		{
			yield return doc.PresentationPart.NotesMasterPart;
		}

		if (doc.PresentationPart?.HandoutMasterPart != null)
		{
			yield return doc.PresentationPart.HandoutMasterPart;
		}
	}

	private static IEnumerable<TextInfo> FindPlaceholderTexts(XElement root, string placeholderType, string partLabel)
	{
		// The matches are copied to a list before yielding, because callers change text element
		// values during enumeration, which alters the tree being walked.
		foreach (var phElement in (from e in root.Descendants()
		                           where e.Name.LocalName == "ph"
		                           let typeAttr = e.Attribute("type")?.Value
		                           where string.Equals(typeAttr, placeholderType, StringComparison.OrdinalIgnoreCase)
		                           select e).ToList())
		{
			var shape = phElement.Ancestors().FirstOrDefault(e => e.Name.LocalName == "sp");
			if (shape is null)
			{
				continue;
			}

			// Whitespace-only runs are left out, so they are neither part of the reported value
			// nor cleared or replaced.
			var textElements = (from e in shape.Descendants()
			                    where e.Name.LocalName == "t"
			                    where !string.IsNullOrWhiteSpace(e.Value)
			                    select e).ToList();

			if (textElements.Count == 0)
			{
				continue;
			}

			var value = string.Concat(textElements.Select(e => e.Value));
			// The key is the part's Uri followed by ":hdr", for example
			// "/ppt/slides/slide1.xml:hdr".
			var key = partLabel + ":" + placeholderType;

			yield return new TextInfo(textElements, key, value);
		}
	}

	private static void ClearText(IReadOnlyList<XElement> elements)
	{
		foreach (var element in elements)
		{
			element.Value = string.Empty;
		}
	}

	private static void ReplaceText(IReadOnlyList<XElement> elements, string replacement)
	{
		// The early return keeps elements[0] from throwing on an empty list.
		if (elements.Count == 0)
		{
			return;
		}

		// Replace text in the first element with the specified value and then
		// blank all remaining text elements in this logical text block.
		elements[0].Value = replacement;

		// For example, runs "Acme" and " Corp" with replacement "X" end as "X" and "", so the
		// block reads "X".
		for (var i = 1; i < elements.Count; i++)
		{
			elements[i].Value = string.Empty;
		}
	}
	private sealed record TextInfo(IReadOnlyList<XElement> Elements, string Key, string Value);
}
