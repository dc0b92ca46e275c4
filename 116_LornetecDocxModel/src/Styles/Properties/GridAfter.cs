using System.Diagnostics.CodeAnalysis;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Styles.Properties;

/// <summary>
/// <c>w:gridAfter</c> specifies number of unused grid columns after the end of this row.
/// </summary>
/// <remarks>
/// Description of ECMA-376 5th Edition Part 1, 17.4.13
/// </remarks>
[SuppressMessage("ReSharper", "RedundantExtendsListEntry")]
public sealed record GridAfter(int Value) : DecimalReplacementProperty(XNames.W.gridAfter, Value)
{
	/// <summary>
	/// The count of trailing unused grid columns is read as a decimal element. The value is taken
	/// without any range check here.
	/// </summary>
	public static GridAfter From(IReadOnlyXElement element)
		=> new(element.FromCtDecimal().Value);
}
