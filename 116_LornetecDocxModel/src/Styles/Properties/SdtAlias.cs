/*
 * Models the w:alias element as a string property, read back from an element through FromCtString.
 */
using Lornetec.Xml;
using static Lornetec.Docx.Model.Parsers.Conversions;

namespace Lornetec.Docx.Model.Styles.Properties;

public sealed record SdtAlias(string Value) : CtString(XNames.W.alias, Value)
{
    public static SdtAlias From(IReadOnlyXElement element) => new(element.FromCtString());
}
