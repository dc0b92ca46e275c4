/*
 * Reads a table style's row band size, the number of rows in each banding stripe, as a decimal
 * value.
 */
using Lornetec.Docx.Model.Parsers;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Styles.Properties;

public sealed record TblStyleRowBandSize(int Value) : DecimalReplacementProperty(XNames.W.tblStyleRowBandSize, Value)
{
    public static TblStyleRowBandSize From(IReadOnlyXElement element) =>
        new(Conversions.FromCtDecimal(element).Value);
}
