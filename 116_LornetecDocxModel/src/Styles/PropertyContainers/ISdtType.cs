/*
 * Contract for Sdt types that can serialize themselves to an XElement.
 */
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Styles.PropertyContainers
{
    public interface ISdtType
    {
        XElement ToXElement();
    }
}
