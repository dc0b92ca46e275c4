using System.Diagnostics.CodeAnalysis;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Styles.Properties;

/// <summary>
/// <c>w:gridBefore</c> specifies number of unused grid columns before the start of this row.
/// </summary>
/// <remarks>
/// Description of ECMA-376 5th Edition Part 1, 17.4.14
/// </remarks>
[SuppressMessage("ReSharper", "RedundantExtendsListEntry")]
public sealed record GridBefore(int Value) : DecimalReplacementProperty(XNames.W.gridBefore, Value)
{
	/// <summary>
	/// The count of skipped grid columns is read as a decimal element. The value is taken without
	/// any range check here.
	/// </summary>
	public static GridBefore From(IReadOnlyXElement element)
		=> new(element.FromCtDecimal().Value);
}
