/*
 * Models the w:tag element as a string property, read back from an element through FromCtString.
 */
using Lornetec.Xml;
using static Lornetec.Docx.Model.Parsers.Conversions;

namespace Lornetec.Docx.Model.Styles.Properties;

public sealed record SdtTag(string Value) : CtString(XNames.W.tag, Value)
{
    public static SdtTag From(IReadOnlyXElement element) => new(element.FromCtString());
}
