using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Format.Styles;

/// <summary>
/// A style-level setting (basedOn, next, link, uiPriority, ...): a later style's value replaces an
/// earlier one's.
/// </summary>
public abstract class StyleDefinitionProperties : StyleProperty
{
    protected StyleDefinitionProperties(IReadOnlyXElement element)
        : base(element.Name, element.Attributes(), element.Elements())
    {
    }

    internal override StyleProperty Merge(StyleProperty other) => other;
}
