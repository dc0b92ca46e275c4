using System.Diagnostics.CodeAnalysis;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Styles.Properties;

/// <summary>
/// <c>w:wAfter</c> specifies preferred width of unused area after the end of this row.
/// </summary>
/// <remarks>
/// Description of ECMA-376 5th Edition Part 1, 17.4.86
/// </remarks>
[SuppressMessage("ReSharper", "RedundantExtendsListEntry")]
public sealed record WAfter(TableWidth Width) : TableWidthReplacementProperty(XNames.W.wAfter, Width)
{
	/// <summary>
	/// The whole element is parsed as a table width. Its type and value attributes together give
	/// the width of the trailing gap.
	/// </summary>
	public static WAfter From(IReadOnlyXElement element)
		=> new(TableWidth.From(element));
}
