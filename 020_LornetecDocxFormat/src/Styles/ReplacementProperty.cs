/*
 * Style property whose merge discards its own value: merging it with another property simply
 * yields that other property, so the later value wins.
 */
using Lornetec.Docx.Format.Elements;
using Lornetec.Xml;

namespace Lornetec.Docx.Format.Styles;

public abstract class ReplacementProperty : StyleProperty
{
    protected ReplacementProperty(IReadOnlyXElement element)
        : base(element.Name, element.Attributes(), element.Elements())
    {
    }

    internal override StyleProperty Merge(StyleProperty other)
    {
        return other;
    }
}
