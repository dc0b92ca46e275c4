using Lornetec.Xml;

namespace Lornetec.Docx.Model.Styles.Properties;

/// <summary>
///   Specifies the preferred amount to indent this table style from the preceding text margins when determining the
///   location of table edges.
/// </summary>
/// <param name="Width">The <see cref="TableWidth"/> preferred by the generating application for this table style.</param>
public sealed record TblInd(TableWidth Width) : TableWidthReplacementProperty(XNames.W.tblInd, Width)
{
	/// <summary>Creates a new instance of <see cref="TblInd"/> from the XML element.</summary>
	/// <param name="element">The element representing the <see cref="TblInd"/>.</param>
	/// <returns>A new instance of <see cref="TblInd"/>.</returns>
	public static TblInd From(IReadOnlyXElement element) => new(TableWidth.From(element));
}
