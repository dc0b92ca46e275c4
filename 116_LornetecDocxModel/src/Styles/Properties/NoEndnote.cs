using System.Diagnostics.CodeAnalysis;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Styles.Properties;

/// <summary>
/// <c>w:noEndnote</c> specifies whether or not an endnote is allowed.
/// </summary>
/// <remarks>
/// Description of ECMA-376 5th Edition Part 1, 17.11.17
/// </remarks>
[SuppressMessage("ReSharper", "RedundantExtendsListEntry")]
public sealed record NoEndnote(bool Value) : OnOffReplacementProperty(XNames.W.noEndnote, Value)
{
	/// <summary>
	/// The on/off flag is read from the element. Writing back is left to the
	/// OnOffReplacementProperty base.
	/// </summary>
	public static NoEndnote From(IReadOnlyXElement element)
		=> new(element.CtOnOffToBool().Value);
}
