using System;
using System.Diagnostics.CodeAnalysis;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Parsers;

/// <summary>
///     Parse information about <see cref="Content.Revision"/>s
/// </summary>
internal static class StyleRevisionFactory
{
	/// <summary>
	///     Parse a W.pPrChange, W.rPrChange or W.sectPrChange element.
	///     Revision information is stored on those elements.
	/// </summary>
	[return: NotNullIfNotNull(nameof(element))]
	public static Content.Revision? ParseRevision(IReadOnlyXElement? element) {
		// A null element yields null, which the NotNullIfNotNull attribute reflects for callers.
		if (element is null) {
			return null;
		}

		// always required
		var authorString = element.Attribute(XNames.W.author)?.Value ?? "unknown";
		// The date is optional and stays null when the attribute is absent.
		var dateString = element.Attribute(XNames.W.date)?.Value;

		// the name is w:(X)PrChange, where X is the revision type
		Content.Revision result = element.Name.LocalName switch {
			"pPrChange" => new Content.Revision.ParagraphPropertiesChange(authorString, dateString),
			"rPrChange" => new Content.Revision.RunPropertiesChange(authorString, dateString),
			"sectPrChange" => new Content.Revision.SectionPropertiesChange(authorString, dateString),
			"tblPrChange" => new Content.Revision.TablePropertiesChange(authorString, dateString),
			"trPrChange" => new Content.Revision.TableRowPropertiesChange(authorString, dateString),
			"tblPrExChange" => new Content.Revision.TablePropertiesExclusionChange(authorString, dateString),
			"tcPrChange" => new Content.Revision.TableCellPropertiesChange(authorString, dateString),
			_ => throw new ArgumentNullException(nameof(element)),
		};
		return result;
	}
}
