using Lornetec.Xml;

namespace Lornetec.Docx.Model.Styles.Properties;

/// <summary>Specifies the <see cref="TableWidth"/> preferred by the generating application for this table style.</summary>
/// <param name="Width">The preferred <see cref="TableWidth"/> for this table style.</param>
public sealed record TblW(TableWidth Width) : TableWidthReplacementProperty(XNames.W.tblW, Width)
{
	/// <summary>Creates a new instance of <see cref="TblW"/> from the XML element.</summary>
	/// <param name="element">The element representing the <see cref="TblW"/>.</param>
	/// <returns>A new instance of <see cref="TblW"/>.</returns>
	public static TblW From(IReadOnlyXElement element) => new(TableWidth.From(element));
}
