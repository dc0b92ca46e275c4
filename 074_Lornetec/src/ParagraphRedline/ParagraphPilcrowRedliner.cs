/*
 * Appends a redline pilcrow to a paragraph whose paragraph mark carries a revision, formatting it
 * with a content formatter built from the same settings. Nothing is added when markers are set to
 * no markup or the mark has no revision. Nothing is added either for the first paragraph inside a
 * complex field, or for an empty paragraph that holds a section style.
 */
using System.Linq;
using Lornetec.Docx.Common.Settings;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Content.Custom;
using Lornetec.Docx.Redline;

namespace ParagraphRedline
{
	internal sealed class ParagraphPilcrowRedliner
	{
		private readonly RedlineSettings _settings;
		private readonly StyledRunContentFormatter _contentFormatter;

		public ParagraphPilcrowRedliner(RedlineSettings settings)
		{
			_settings = settings;
			_contentFormatter = new StyledRunContentFormatter(settings);
		}

		public void ApplyParagraphPilcrow(Paragraph paragraph)
		{
			if (_settings.ParagraphMarkerOptions == ParagraphMarkerRevisionOptions.NoMarkup)
				return;
			
			var revision = paragraph.ParagraphMarkerRevision;
			if (revision == null)
				return;

			if (IsComplexFieldFirstParagraph(paragraph))
				return;
			
			if (IsComplexFieldEmptyParagraph(paragraph))
				return;

			// The pilcrow gets the mark's revision before it is formatted, then it is added to the
			// paragraph.
			var pilcrow = new RedlinePilcrow().SetRevision(revision);
			_contentFormatter.Format(pilcrow);
			
			paragraph.Add(pilcrow);
		}

		static bool IsComplexFieldFirstParagraph(Paragraph paragraph)
		{
			// True only when the parent is a complex field and this paragraph is that field's
			// first element.
			return paragraph.Parent is ComplexField field
			       && paragraph == field.Elements().First();
		}

		static bool IsComplexFieldEmptyParagraph(Paragraph paragraph)
		{
			// True for a paragraph with no content that still has a section style.
			return paragraph.Content.Any() == false && paragraph.SectionStyle != null;
		}
	}
}
