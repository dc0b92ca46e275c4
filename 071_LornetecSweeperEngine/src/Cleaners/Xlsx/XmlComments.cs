/*
 * Finds XML comment nodes in every XML part reachable from a spreadsheet package and either
 * reports them or removes them. Parts are walked breadth-first from the package root, and each
 * eligible part is parsed once; every comment found is paired with its part and parsed document.
 * Scan only records comment text, while Clean asks the policy per comment and writes each changed
 * part back.
 */
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Xml;

using P = Lornetec.Sweeper.Engine.Reports.MetadataEntry;

namespace Lornetec.Sweeper.Engine.Cleaners.Xlsx
{
	// This step reports XML comment nodes found in any XML part of the package, and removes them according to the policy.
	internal sealed class XmlComments : IStep
	{
		public void Scan(SpreadsheetDocument doc, FileScanBuilder report)
		{
			var items = EnumerateXmlComments(doc);
			foreach (var comment in items)
			{
				var xmlComment = new P.XmlComment(comment.Value);
				report.Add(xmlComment);
			}
		}

		public void Clean(IPolicy policy, SpreadsheetDocument doc, FileCleaningBuilder report, XlsxCleaningContext ctx)
		{
			// ToList runs the whole walk before any Remove, so comments are not detached from a
			// tree that is still being enumerated.
			var items = EnumerateXmlComments2(doc).ToList();
			// Each part is parsed once and all its comments share that one document, so a group
			// holds a single part and document.
			var groups = items.GroupBy(x => x.part);
			foreach (var group in groups)
			{
				var dirty = false;
				foreach (var item in group)
				{
					var comment = item.comment;
					var xmlComment = new P.XmlComment(comment.Value);
					var action = policy.GetAction(report.Path, xmlComment);
					report.Add(xmlComment, action);
					if (action is CleaningAction.Preserve)
						continue;
					// StringReplace is handled like Remove: the whole comment node is dropped
					// rather than rewritten.
					if (action is CleaningAction.Remove or CleaningAction.StringReplace)
					{
						comment.Remove();
						dirty = true;
						continue;
					}
					throw new System.InvalidOperationException("Unexpected clean action: " + action.GetType().Name);
				}
				// A part is saved only if at least one of its comments was removed, so untouched
				// parts keep their original content.
				if (dirty)
				{
					var doc2 = group.First().document;
					XmlHelpers.Save(group.Key, doc2);
				}
			}
		}

		private static IEnumerable<XComment> EnumerateXmlComments(SpreadsheetDocument doc)
		{
			return EnumerateXmlComments2(doc).Select(x => x.comment);
		}

		private static IEnumerable<(OpenXmlPart part, XDocument document, XComment comment)> EnumerateXmlComments2(SpreadsheetDocument doc)
		{
			foreach (var part in EnumerateParts(doc))
			{
				// Examine XML content for comments
				if (EligibleXmlContentType(part))
				{
					var document = XmlHelpers.Load(part);
					if (document is not null)
					{
						foreach (var comment in XmlHelpers.EnumerateXmlComments(document))
						{
							yield return (part, document, comment);
						}
					}
				}
			}
		}

		private static IEnumerable<OpenXmlPart> EnumerateParts(SpreadsheetDocument doc)
		{
			// WARN: Assumes the relationship graph in workbooks is small and OpenXmlPart nodes are cached.

			var seen = new HashSet<OpenXmlPart>();
			var queue = new Queue<OpenXmlPart>();

			// Enqueue parts at workbook level
			foreach (var p in doc.Parts.Select(p => p.OpenXmlPart))
				if (seen.Add(p))
					queue.Enqueue(p);

			while (queue.Count > 0)
			{
				var part = queue.Dequeue();
				yield return part;

				// Enqueue deeper parts
				if (part is not null)
				{
					foreach (var p2 in part.Parts.Select(p => p.OpenXmlPart))
						if (seen.Add(p2))
							queue.Enqueue(p2);
				}
			}
		}

		private static bool EligibleXmlContentType(OpenXmlPart part)
		{
			// A null content type becomes empty, which matches neither test, so that part is
			// skipped.
			var type = part.ContentType ?? string.Empty;
			return type.Equals("application/xml", System.StringComparison.OrdinalIgnoreCase)
				|| type.EndsWith("+xml", System.StringComparison.OrdinalIgnoreCase);
		}
	}
}
