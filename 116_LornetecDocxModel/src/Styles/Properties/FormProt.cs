using System.Diagnostics.CodeAnalysis;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Styles.Properties;

/// <summary>
/// <c>w:formProt</c> specifies form paragraph / section mode.
/// </summary>
/// <remarks>This is used for section only; appears in styles for legacy compatibility.</remarks>
/// <remarks>
/// Description of ECMA-376 5th Edition Part 1, 17.15.2.15
/// </remarks>
[SuppressMessage("ReSharper", "RedundantExtendsListEntry")]
public sealed record FormProt(bool Value) : OnOffReplacementProperty(XNames.W.formProt, Value)
{
	/// <summary>
	/// The on/off value is taken from the element itself. Any absent-value default is whatever
	/// CtOnOffToBool yields, and this method adds none of its own.
	/// </summary>
	public static FormProt From(IReadOnlyXElement element)
		=> new(element.CtOnOffToBool().Value);
}
