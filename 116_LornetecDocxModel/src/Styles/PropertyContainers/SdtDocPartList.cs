/*
 * Holds a content control's document-part list settings: two strings and an on/off flag. From
 * reads them from child elements, and ToXElement writes them back under W.docPartList.
 */
#nullable enable 
namespace Lornetec.Docx.Model.Styles.PropertyContainers;

using Lornetec.Xml;
using W = Lornetec.Docx.Schema.XNames.W;


public sealed record class SdtDocPartList(
	string? DocPartGallery,
	string? DocPartCategory,
	bool? DocPartUnique) : ISdtType
{
	/// <summary>
	/// docPartUnique is an on/off element, so it goes through CtOnOffToBool instead of the string
	/// reader and stays null when absent.
	/// </summary>
	public static SdtDocPartList From(IReadOnlyXElement element) => new(
		DocPartGallery: Docx.Model.Parsers.Conversions.FromCtString(element.Element(W.docPartGallery)),
		DocPartCategory: Docx.Model.Parsers.Conversions.FromCtString(element.Element(W.docPartCategory)),
		DocPartUnique: Docx.Model.Parsers.Conversions.CtOnOffToBool(element.Element(W.docPartUnique)));

	/// <summary>
	/// The flag is written with ToCtOnOff, matching how it was read.
	/// </summary>
	public XElement ToXElement() => new(
		W.docPartList,
		Parsers.Conversions.ToValElementIfNotNull(W.docPartGallery, this.DocPartGallery),
		Parsers.Conversions.ToValElementIfNotNull(W.docPartCategory, this.DocPartCategory),
		Parsers.Conversions.ToCtOnOff(W.docPartUnique, this.DocPartUnique));
}
