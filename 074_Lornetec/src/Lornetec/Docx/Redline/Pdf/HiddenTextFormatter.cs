using System.Linq;
using Lornetec.Docx.Model;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Content.Custom;
using Lornetec.Docx.Model.Styles.Properties;
using Lornetec.Docx.Model.Styles.PropertyContainers;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.Redline.Pdf;

/// <summary>
/// Converts hidden text (marked by RedlineHidden in the redline output) into a
/// grey-background form suitable for displaying in PDF.
/// Handles paragraph marker hidden text, run-level styling and complex fields.
/// </summary>
public static class HiddenTextFormatter
{
	/// <summary>
	/// Must run before the cleaner: the shading step keys off RedlineHidden and the marker's
	/// Vanish, and the marker test is false once Vanish is removed.
	/// </summary>
	public static void FormatHiddenText(DocxModel document)
	{
		// Run-level [RedlineHidden] hidden text
		document.ContentPartRoots
			.SelectMany(r => r.Descendants<IStyledRunContent>())
			.Where(r => r.RedlineHidden)
			.ForEach(GreyStyledRun);

		// Complex field [RedlineHidden] hidden text
		document.ContentPartRoots
			.SelectMany(r => r.Descendants<ComplexField>())
			.Where(f => f.RedlineHidden)
			.ForEach(GreyComplexField);

		// Paragraph markers with hidden text
		document.ContentPartRoots
			.SelectMany(r => r.Descendants<Paragraph>().Where(ParagraphMarkerIsHidden))
			.ForEach(GreyParagraph);

		// Remove the Vanish (hide text) formatting property from all document content
		// so the now-marked hidden text is visible in the converted PDF output.
		HiddenTextCleaner.RemoveHiddenTextStyling(document);
	}

	// A paragraph counts as hidden when its marker is vanished and it either
	// has no elements or all of its runs are [RedlineHidden].
	private static bool ParagraphMarkerIsHidden(Paragraph paragraph)
	{
		// An empty paragraph has no runs, so All would return true anyway; hasElements also
		// catches paragraphs holding non-run elements such as fields.
		bool hasElements = paragraph.Elements().Any();
		bool runEmpty = paragraph.Descendants<IStyledRunContent>().All(c => c.RedlineHidden);

		var paraMarkProps = paragraph.ParagraphMarkerStyle.Properties;

		// Paragraph marker hidden text
		bool hidden = paraMarkProps.GetValueOrDefault<Vanish>() is { IsActive: true } &&
					  paraMarkProps.GetValueOrDefault<SpecVanish>() is not { Value: true };

		// A vanished marker after visible runs is left unshaded; shading the whole paragraph would
		// grey visible text too.
		return hidden && (!hasElements || runEmpty);
	}

	private static void GreyStyledRun(IStyledRunContent run)
		=> run.Style = run.Style.WithProperty(GreyShadingProperty());

	private static void GreyComplexField(ComplexField field)
		=> field.RunStyle = field.RunStyle.WithProperty(GreyShadingProperty());

	private static void GreyParagraph(Paragraph paragraph)
		=> paragraph.Style = paragraph.Style.WithProperty(GreyShadingProperty());

	/// <summary>
	/// A new instance is built per call, so styles never share one Shd object.
	/// </summary>
	private static Shd GreyShadingProperty()
		=> new(ShadingValue.Solid, "auto", null, null, null, "#E3E3E1", null, null, null);
}
