using System.Diagnostics.CodeAnalysis;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Styles.Properties;

/// <summary>
/// <c>w:wBefore</c> specifies preferred width of unused area before the start of this row.
/// </summary>
/// <remarks>
/// Description of ECMA-376 5th Edition Part 1, 17.4.87
/// </remarks>
[SuppressMessage("ReSharper", "RedundantExtendsListEntry")]
public sealed record WBefore(TableWidth Width) : TableWidthReplacementProperty(XNames.W.wBefore, Width)
{
	/// <summary>
	/// The whole element is parsed as a table width. Its type and value attributes together give
	/// the width of the leading gap.
	/// </summary>
	public static WBefore From(IReadOnlyXElement element)
		=> new(TableWidth.From(element));
}
