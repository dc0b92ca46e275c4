/*
 * Read-only view of style properties, serialisable back to XML.
 */
using Lornetec.Xml;

namespace Lornetec.Docx.Format.Styles;

public interface IReadOnlyStyleProperties
{
    IEnumerable<StyleProperty> Properties { get; }

    XElement ToXElement();
}
