using Lornetec.Docx.ChangeList.DeparturesTable.Models;
using Lornetec.Docx.Model.Content;
using Lornetec.Utilities.NetStandard.ExceptionHandling;

namespace Lornetec.Docx.ChangeList.DeparturesTable.Rendering
{
	/// <summary>
	/// Renderer-side value resolution for the departures model. Keeps i18n label resources
	/// and column expansion out of the locale-neutral <see cref="DepartureSchema"/>.
	/// </summary>
	internal static class DocxDepartureValues
	{
		/// <summary>
		/// The number is the 1-based row position given by the renderer, not an ID stored on the
		/// departure.
		/// </summary>
		public static DepartureSummary Summary(DocxDeparture departure, int number) => new(number, departure.Page);

		/// <summary>
		/// Only the three paragraph-valued fields have rich content. Asking for Page, DepartureId
		/// or CommercialImpact throws, so callers must resolve those fields another way.
		/// </summary>
		public static IReadOnlyList<Paragraph> Rich(DepartureFieldId field, DocxDeparture departure) =>
			field switch
			{
				DepartureFieldId.Reference => departure.SectionReference,
				DepartureFieldId.Departure => departure.Paragraphs,
				DepartureFieldId.ReviewNotes => departure.Comments,
				DepartureFieldId.Page or DepartureFieldId.DepartureId or DepartureFieldId.CommercialImpact =>
					throw new InvalidCaseException($"Departures field '{field}' has no rich value"),
			};
	}
}
