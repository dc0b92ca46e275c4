using System.Diagnostics.CodeAnalysis;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Styles.Properties;

/// <summary>
/// <c>w:rtlGutter</c> specifies whether the gutter appears at the right for bidirectional language.
/// </summary>
/// <remarks>
/// Description of ECMA-376 5th Edition Part 1, 17.6.20
/// </remarks>
[SuppressMessage("ReSharper", "RedundantExtendsListEntry")]
public sealed record RtlGutter(bool Value) : OnOffReplacementProperty(XNames.W.rtlGutter, Value)
{
	/// <summary>
	/// The value is read as an on/off element. True places the gutter on the right side.
	/// </summary>
	public static RtlGutter From(IReadOnlyXElement element)
		=> new(element.CtOnOffToBool().Value);
}
