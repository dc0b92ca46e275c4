/*
 * Two table style properties are read from XML elements: an on/off header-row flag through the
 * on/off conversion, and cell spacing through the table width parser.
 */
using Lornetec.Docx.Model.Parsers;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Styles.Properties;

public sealed record TblHeader(bool Value) : OnOffReplacementProperty(XNames.W.tblHeader, Value)
{
    public static TblHeader From(IReadOnlyXElement element) =>
        new(Conversions.CtOnOffToBool(element).Value);
}

public sealed record TblCellSpacing(TableWidth Width) : TableWidthReplacementProperty(XNames.W.tblCellSpacing, Width)
{
    public static TblCellSpacing From(IReadOnlyXElement element) =>
        new(TableWidth.From(element));
}
