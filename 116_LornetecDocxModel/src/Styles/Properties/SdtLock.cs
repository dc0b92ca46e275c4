/*
 * Models the w:lock element as an SdtLockType enum property; From reads the element's w:val
 * attribute and converts it with ParseEnum.
 */
using Lornetec.Xml;
using static Lornetec.Docx.Model.Parsers.Conversions;
using Lornetec.Docx.Schema.XNames;

namespace Lornetec.Docx.Model.Styles.Properties;

public sealed record SdtLock(SdtLockType Value) : EnumValueProperty<SdtLockType>(XNames.W.@lock, Value)
{
    public static SdtLock From(IReadOnlyXElement element) => new(element.Attribute(W.val).ParseEnum<SdtLockType>());
}
