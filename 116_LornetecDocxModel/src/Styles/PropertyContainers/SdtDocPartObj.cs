/*
 * Holds a content control's document-part object settings. Its fields and parsing match
 * SdtDocPartList, but it writes under W.docPartObj.
 */
#nullable enable 
namespace Lornetec.Docx.Model.Styles.PropertyContainers;

using Lornetec.Xml;
using W = Lornetec.Docx.Schema.XNames.W;


/// <summary>
/// As a record it compares by type as well as values, so it never equals an SdtDocPartList holding
/// the same data.
/// </summary>
public sealed record class SdtDocPartObj(
	string? DocPartGallery,
	string? DocPartCategory,
	bool? DocPartUnique) : ISdtType
{
	public static SdtDocPartObj From(IReadOnlyXElement element) => new(
		DocPartGallery: Docx.Model.Parsers.Conversions.FromCtString(element.Element(W.docPartGallery)),
		DocPartCategory: Docx.Model.Parsers.Conversions.FromCtString(element.Element(W.docPartCategory)),
		DocPartUnique: Docx.Model.Parsers.Conversions.CtOnOffToBool(element.Element(W.docPartUnique)));

	public XElement ToXElement() => new(
		W.docPartObj,
		Parsers.Conversions.ToValElementIfNotNull(W.docPartGallery, this.DocPartGallery),
		Parsers.Conversions.ToValElementIfNotNull(W.docPartCategory, this.DocPartCategory),
		Parsers.Conversions.ToCtOnOff(W.docPartUnique, this.DocPartUnique));
}
