using Lornetec.Docx.Model.Parsers;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Styles.Properties;

/// <summary>
///   Specifies the number of adjacent table columns over which to apply conditional formatting for first/last column
///   bands.
/// </summary>
/// <param name="Value">The number of adjacent table columns over which to apply conditional formatting for first/last column bands.</param>
public sealed record TblStyleColBandSize(int Value) : DecimalReplacementProperty(XNames.W.tblStyleColBandSize, Value)
{
	/// <summary>Creates a new instance of <see cref="TblStyleColBandSize"/> from the XML element.</summary>
	/// <param name="element">The element representing the <see cref="TblStyleColBandSize"/>.</param>
	/// <returns>A new instance of <see cref="TblStyleColBandSize"/>.</returns>
	public static TblStyleColBandSize From(IReadOnlyXElement element) => new(Conversions.FromCtDecimal(element)!.Value);
}
