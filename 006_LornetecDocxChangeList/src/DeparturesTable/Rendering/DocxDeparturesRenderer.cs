using Lornetec.Culture;
using Lornetec.Docx.ChangeList.DeparturesTable.Models;
using Lornetec.Docx.Model;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Styles;
using Lornetec.Docx.Model.Styles.PropertyContainers;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.Utilities.NetStandard.Text;

namespace Lornetec.Docx.ChangeList.DeparturesTable.Rendering
{
	/// <summary>
	/// Opens the departures template, expands the header/title placeholders and replaces the
	/// template's <i>last</i> data row with one populated row per <see cref="DocxDeparture"/>,
	/// writing the result to the output path.
	/// </summary>
	internal class DocxDeparturesRenderer
	{
		private readonly string _templateFilePath;

		public DocxDeparturesRenderer(string templateFilePath)
		{
			_templateFilePath = templateFilePath;
		}

		public void RenderDepartures(
			IList<DocxDeparture> departures,
			FilePath outputPath,
			string exportTitle)
		{
			using var document = DocxModel.Open((FilePath)_templateFilePath);

			var body = document.MainDocumentPart.Root.Body;

			// The template's data rows live in its last table; the last row of that table is
			// the template row that is repeated once per departure.
			var table = body.Descendants<Table>().LastOrDefault();
			// The rows are taken from all descendants of the table, so a row in a nested table
			// could be the last one found.
			var templateRow = table?.Descendants<TableRow>().Last();

			// The header is expanded before the empty check, so the title and subtitle are filled
			// in on the "no changes" path as well.
			fillHeader(body, templateRow, headerValues(exportTitle));

			// If there is no table, or no departures, the template row is removed and a plain
			// fallback line is appended at the end of the body.
			if (departures.IsNullOrEmpty() || templateRow == null)
			{
				templateRow?.ReplaceWith(Array.Empty<TableRow>());
				body.Add(new Paragraph(new Text("No changes found.").ToEnumerable()));
				document.Save(outputPath);
				return;
			}

			// The row layout is compiled once from the untouched template row. Each departure then
			// fills its own clone, numbered from 1.
			var plan = DepartureRowPlan.Compile(DeparturesTemplateText.CellParagraphTexts(templateRow));
			var rows = departures
				.Select((departure, i) => filledRow((TableRow)templateRow.Clone(), plan, departure, i + 1))
				.ToList();

			templateRow.ReplaceWith(rows);
			document.Save(outputPath);
		}

		private static Dictionary<string, string> headerValues(string exportTitle)
		{
			return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
			{
				["Title"] = Shared.DeparturesTable,
				["Subtitle"] = exportTitle,
			};
		}

		private static void fillHeader(
			Body body,
			TableRow? rowTemplate,
			IReadOnlyDictionary<string, string> values)
		{
			// Paragraphs of the template row hold the per-departure placeholders, so they are
			// left untouched here.
			var protectedParagraphs = rowTemplate == null
				? new HashSet<Paragraph>()
				: new HashSet<Paragraph>(rowTemplate.Descendants<Paragraph>());

			// The paragraphs are copied to an array first, because ReplaceText swaps paragraphs in
			// the tree while this loop runs.
			foreach (var paragraph in body.Descendants<Paragraph>().ToArray())
			{
				if (protectedParagraphs.Contains(paragraph))
				{
					continue;
				}

				// Only paragraphs for which Expand returns a value are rewritten. A null result
				// leaves the paragraph as it is.
				if (DeparturesHeaderText.Expand(DeparturesTemplateText.TokenText(paragraph), values) is { } text)
				{
					ReplaceText(paragraph, new Paragraph(new Text(text)));
				}
			}
		}

		private static TableRow filledRow(TableRow row, DepartureRowPlan plan, DocxDeparture departure, int number)
		{
			var cells = row.Descendants<TableCell>().ToList();

			// Paragraphs are found by their cell and paragraph index before any replacement.
			// Replacing one paragraph with several would shift the indexes of later ones in the
			// same cell.
			foreach (var placement in plan.Placements.Select(p =>
					(Paragraph: cells[p.CellIndex].Elements<Paragraph>().ElementAt(p.ParagraphIndex), p.Segments))
				.ToList()) // materialise before mutating
			{
				var (paragraph, segments) = placement;

				var content = DeparturesCellComposer.Compose(segments, departure, number);

				// An empty result still writes one blank paragraph, so the placeholder text is
				// cleared rather than left in the cell.
				var paragraphs = content.Count > 0 ? content : new List<Paragraph> { new() };

				ReplaceText(paragraph, paragraphs);
			}

			return row;
		}

		/// <summary>
		/// Replaces the contents of <paramref name="styleDonor"/> with the contents of the 
		/// <paramref name="paragraph"/>.
		/// This will preserve the paragraph and run styling of the 
		/// <paramref name="styleDonor"/> paragraph whilst replacing the visible text with 
		/// the value of <paramref name="paragraph"/>.
		/// </summary>
		private static void ReplaceText(Paragraph styleDonor, Paragraph paragraph)
		{
			ReplaceText(styleDonor, new List<Paragraph> { paragraph });
		}

		/// <summary>
		/// Replaces the contents of <paramref name="styleDonor"/> by copying the contents of the
		/// <paramref name="paragraphs"/> into it.
		/// This will preserve the paragraph and run styling of the 
		/// <paramref name="styleDonor"/> paragraph whilst replacing the visible text with 
		/// the values of <paramref name="paragraphs"/>.
		/// </summary>
		private static void ReplaceText(Paragraph styleDonor, List<Paragraph> paragraphs)
		{
			// If there is nothing to insert, the donor paragraph and its placeholder text are left
			// in place.
			if (paragraphs.IsNullOrEmpty())
			{
				return;
			}

			var style = styleDonor.Style;
			// Only the first Text run of the donor supplies the run style. If it has none, the
			// runs keep their own styling.
			var runStyle = styleDonor.Elements<Text>().FirstOrDefault()?.Style;

			var replacementContent = paragraphs.Select(p => updateParagraphStyle(p, style, runStyle)).ToList();

			styleDonor.ReplaceWith(replacementContent);

			return;

			static Paragraph updateParagraphStyle(
				Paragraph p,
				Style<ParagraphProperties> style,
				Style<RunProperties>? runStyle)
			{
				// The donor's style serves as the base, and the incoming paragraph's own
				// properties are layered on top so they take precedence.
				p.SetStyle(style.WithProperties(p.Style.Properties));

				if (runStyle == null)
				{
					return p;
				}

				foreach (var textContent in p.Elements<IStyledRunContent>())
				{
					textContent.SetStyle(runStyle.WithProperties(textContent.Style.Properties));
				}

				return p;
			}
		}
	}
}
