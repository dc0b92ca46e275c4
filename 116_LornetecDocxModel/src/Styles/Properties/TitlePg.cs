using System.Diagnostics.CodeAnalysis;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Styles.Properties;

/// <summary>
/// <c>w:titlePg</c> specifies whether to use a different set of headers and footers on the first page of a section.
/// </summary>
/// <remarks>
/// Description of ECMA-376 5th Edition Part 1, 17.10.6
/// </remarks>
[SuppressMessage("ReSharper", "RedundantExtendsListEntry")]
public sealed record TitlePg(bool Value) : OnOffReplacementProperty(XNames.W.titlePg, Value)
{
	/// <summary>
	/// The value is read as an on/off element. True selects the separate first-page header and
	/// footer set for the section.
	/// </summary>
	public static TitlePg From(IReadOnlyXElement element)
		=> new(element.CtOnOffToBool().Value);
}
