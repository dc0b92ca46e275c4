/*
 * Models the w:rsid element as a string property, read back from an element through FromCtString.
 */
using Lornetec.Xml;
using static Lornetec.Docx.Model.Parsers.Conversions;

namespace Lornetec.Docx.Model.Styles.Properties;

public sealed record Rsid(string Value) : CtString(XNames.W.rsid, Value)
{
    public static Rsid From(IReadOnlyXElement element) => new(element.FromCtString());
}
