/*
 * Models the w:id element as an integer property, read back by taking Value from FromCtDecimal's
 * result.
 */
using Lornetec.Xml;
using static Lornetec.Docx.Model.Parsers.Conversions;

namespace Lornetec.Docx.Model.Styles.Properties;

public sealed record SdtId(int Value) : CtDecimal(XNames.W.id, Value)
{
    public static SdtId From(IReadOnlyXElement element) => new(element.FromCtDecimal().Value);
}
