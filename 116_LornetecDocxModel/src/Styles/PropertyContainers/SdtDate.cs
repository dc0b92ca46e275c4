/*
 * Holds a content control's date settings as an immutable record. From reads four optional child
 * elements of a given XML element, and ToXElement writes the same four values back under a W.date
 * element.
 */
#nullable enable 
namespace Lornetec.Docx.Model.Styles.PropertyContainers;

using Lornetec.Xml;
using System;
using W = Lornetec.Docx.Schema.XNames.W;


public sealed record class SdtDate(
	string? DateFormat,
	string? LanguageId,
	SdtDateMappingType? StoreMappedDataAs,
	CalendarType? Calendar) : ISdtType
{
	/// <summary>
	/// For the two enum values, the ?. yields null when the child or its val attribute is absent,
	/// so ParseEnumOrNull receives null rather than throwing.
	/// </summary>
	public static SdtDate From(IReadOnlyXElement element) => new(
		DateFormat: Docx.Model.Parsers.Conversions.FromCtString(element.Element(W.dateFormat)),
		LanguageId: Docx.Model.Parsers.Conversions.FromCtString(element.Element(W.lid)),
		StoreMappedDataAs: Parsers.Conversions.ParseEnumOrNull<SdtDateMappingType>(
			element.Element(W.storeMappedDataAs)?.Attribute(W.val)),
		Calendar: Parsers.Conversions.ParseEnumOrNull<CalendarType>(
			element.Element(W.calendar)?.Attribute(W.val)));

	/// <summary>
	/// Children are produced in the order the properties are declared.
	/// </summary>
	public XElement ToXElement() => new(
		W.date,
		Parsers.Conversions.ToValElementIfNotNull(W.dateFormat, this.DateFormat),
		Parsers.Conversions.ToValElementIfNotNull(W.lid, this.LanguageId),
		Parsers.Conversions.ToValElementIfNotNull(W.storeMappedDataAs, this.StoreMappedDataAs),
		Parsers.Conversions.ToValElementIfNotNull(W.calendar, this.Calendar));
}
