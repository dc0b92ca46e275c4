/*
 * Finds ink annotation parts anywhere in the spreadsheet package and reports or deletes them.
 * EnumerateParts walks the whole part tree recursively and records each part together with its
 * parent and the relationship id that reaches it. Any part whose content type mentions inkml
 * counts as an ink annotation. Clean deletes such a part through its parent's relationship when
 * the policy says Remove or StringReplace.
 */
using DocumentFormat.OpenXml.Packaging;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;

namespace Lornetec.Sweeper.Engine.Cleaners.Xlsx;

internal sealed class InkAnnotations
	: IStep
{
	public void Scan(
		SpreadsheetDocument doc,
		FileScanBuilder report)
	{
		// Adds one identical entry for every ink part it finds, so the report shows how many there
		// are.
		foreach (var (_, part, _) in EnumerateParts(doc))
		{
			if (IsInkAnnotation(part))
			{
				report.Add(
					new MetadataEntry.InkAnnotation(
						"Ink annotation present"));
			}
		}
	}

	public void Clean(
		IPolicy policy,
		SpreadsheetDocument doc,
		FileCleaningBuilder report,
		XlsxCleaningContext ctx)
	{
		foreach (var (parent, part, relId) in EnumerateParts(doc))
		{
			if (!IsInkAnnotation(part))
			{
				continue;
			}

			var entry =
				new MetadataEntry.InkAnnotation(
					"Ink annotation present");
			var action = policy.GetAction(report.Path, entry);

			switch (action)
			{
				case CleaningAction.Preserve:
					report.Add(entry, action);
					break;

				case CleaningAction.Remove:
				case CleaningAction.StringReplace:
					// The parent and relationship id that reached the part during the walk are
					// what identify it for deletion.
					XmlHelpers.TryDeletePart(parent, relId!);
					report.Add(entry, action);
					break;

				default:
					throw new InvalidOperationException(
						"Unexpected clean action: "
							+ action.GetType().Name);
			}
		}
	}

	private static bool IsInkAnnotation(
		OpenXmlPart part)
	{
		// Any content type containing "inkml", in any letter case, counts as an ink annotation.
		return part.ContentType.Contains(
			"inkml",
			StringComparison.OrdinalIgnoreCase);
	}

	/// <summary>
	/// Builds the complete list before returning, so deletions made during Clean cannot change what
	/// is being iterated.
	/// </summary>
	private static List<(
		OpenXmlPartContainer Parent,
		OpenXmlPart Part,
		string RelId)>
	EnumerateParts(
		OpenXmlPartContainer root)
	{
		var result =
			new List<(
				OpenXmlPartContainer,
				OpenXmlPart,
				string)>();

		// Depth-first walk. If reaching a child throws, only that child and its subtree are
		// skipped. If listing a container's parts throws, that container's remaining parts are
		// skipped.
		void Walk(
			OpenXmlPartContainer container)
		{
			try
			{
				foreach (var pair in container.Parts)
				{
					try
					{
						var child = pair.OpenXmlPart;
						result.Add((container, child, pair.RelationshipId));
						Walk(child);
					}
					catch (InvalidOperationException)
					{
					}
				}
			}
			catch (InvalidOperationException)
			{
			}
		}

		Walk(root);
		return result;
	}
}
