using System.Linq;
using Lornetec.Docx.Model;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Styles.Properties;
using Lornetec.Docx.Model.Styles.PropertyContainers;

namespace Lornetec.Docx.Redline.Pdf;

/// <summary>
/// Removes the Vanish (hide text) formatting property from all document content so that
/// formerly-hidden text becomes visible in the converted PDF.
/// </summary>
public static class HiddenTextCleaner
{
	public static void RemoveHiddenTextStyling(DocxModel document)
	{
		// Content passes go first; the style-definition pass also covers text that inherits Vanish
		// from a named style rather than carrying it directly.
		RemoveVanishFromStyledRuns(document);
		RemoveVanishFromComplexFields(document);
		RemoveVanishFromParagraphMarkers(document);
		RemoveVanishFromNamedStyleDefinitions(document);
	}

	private static void RemoveVanishFromStyledRuns(DocxModel document)
	{
		var runs = document.ContentPartRoots
			.SelectMany(root => root.Descendants<IStyledRunContent>())
			.ToList();

		// [1] Remove Vanish from the current style properties of runs.
		foreach (var run in runs.Where(c => c.Style.Properties.Contains<Vanish>()))
		{
			// Each With/Without call returns a new style that is assigned back; the result is not
			// applied in place.
			run.Style = run.Style.WithoutProperty<Vanish>();
		}

		// [2] Remove Vanish from the previous (revision) style properties of runs.
		foreach (var run in runs.Where(c => c.Style.Revision?.PreviousProperties.Contains<Vanish>() == true))
		{
			run.Style = run.Style.WithoutPreviousProperty<Vanish>();
		}
	}

	// Complex fields carry their own run style that vanish styling also affects
	private static void RemoveVanishFromComplexFields(DocxModel document)
	{
		var fields = document.ContentPartRoots
			.SelectMany(root => root.Descendants<ComplexField>())
			.ToList();

		foreach (var field in fields.Where(f => f.RunStyle.Properties.Contains<Vanish>()))
		{
			field.RunStyle = field.RunStyle.WithoutProperty<Vanish>();
		}
	}

	private static void RemoveVanishFromParagraphMarkers(DocxModel document)
	{
		var paragraphs = document.ContentPartRoots
			.SelectMany(root => root.Descendants<Paragraph>())
			.ToList();

		// [1] Remove vanish from current marker state, changing those markers to appear visible.
		foreach (var para in paragraphs.Where(p => IsHiddenRunMarker(p.ParagraphMarkerStyle.Properties)))
		{
			para.ParagraphMarkerStyle = para.ParagraphMarkerStyle.WithoutProperty<Vanish>();
		}

		// [2] Remove vanish from the previous (revision) marker state.
		foreach (var para in paragraphs)
		{
			// A property pattern is used because Revision may be null, and then there is nothing
			// to clear.
			if (para.ParagraphMarkerStyle.Revision?.PreviousProperties is { } prev && IsHiddenRunMarker(prev))
			{
				para.ParagraphMarkerStyle = para.ParagraphMarkerStyle.WithoutPreviousProperty<Vanish>();
			}
		}
	}

	/// <summary>
	/// A marker with SpecVanish set is skipped, so its Vanish is kept and the marker stays hidden
	/// in the PDF.
	/// </summary>
	private static bool IsHiddenRunMarker(RunProperties props)
		=> props.GetValueOrDefault<Vanish>() is { IsActive: true } &&
		   props.GetValueOrDefault<SpecVanish>() is not { Value: true };

	// Some style definitions (defined in styles.xml) have explicit Vanish formatting
	private static void RemoveVanishFromNamedStyleDefinitions(DocxModel document)
	{
		var styles = document.MainDocumentPart.StylesPart.StyleDefinitions;

		// Materialised first so the dictionary is not modified while being enumerated.
		var stylesToFix = styles.Where(s => s.Value.RunStyle.Properties.Contains<Vanish>()).ToList();

		foreach (var (key, style) in stylesToFix)
		{
			// Styles are replaced through a with-expression, which copies the style with only
			// RunStyle changed.
			styles[key] = style with { RunStyle = style.RunStyle.WithoutProperty<Vanish>() };
		}
	}
}
